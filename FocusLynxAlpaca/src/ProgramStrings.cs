/*
 * Supplies the fixed display title used for the program.
 */
namespace FocusLynx.Alpaca
{
    public static class ProgramStrings
    {
        public static string Title
        {
            get { return "Radian Focus"; }
        }

    }
}
