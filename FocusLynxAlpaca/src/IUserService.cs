using System.Threading.Tasks;

namespace FocusLynx.Alpaca
{
    /// <summary>
    /// Checks a user name and password against the server settings.
    /// </summary>
    public interface IUserService
    {
        Task<bool> Authenticate(string username, string password);
    }
}
