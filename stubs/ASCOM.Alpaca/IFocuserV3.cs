// Stand-in for the ASCOM library's focuser interface, which no package registry here serves.
// The program only names the type, so it declares no members.
namespace ASCOM.Standard.Interfaces
{
    public interface IFocuserV3
    {
    }
}
