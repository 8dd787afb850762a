using Blazored.Toast.Services;

namespace FocusLynx.Alpaca
{
    /// <summary>
    /// Keeps the pages' two-string toast calls, <c>ShowError(message, heading)</c>, working with
    /// Blazored.Toast 4, which has no heading: the message alone is shown.
    /// </summary>
    public static class ToastServiceExtensions
    {
        public static void ShowError(this IToastService toastService, string message, string heading)
        {
            toastService.ShowError(message);
        }

        public static void ShowWarning(this IToastService toastService, string message, string heading)
        {
            toastService.ShowWarning(message);
        }

        public static void ShowSuccess(this IToastService toastService, string message, string heading)
        {
            toastService.ShowSuccess(message);
        }
    }
}
