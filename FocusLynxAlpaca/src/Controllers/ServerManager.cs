namespace FocusLynx.Alpaca.Controllers
{
    internal static class ServerManager
    {
        /// <summary>
        /// Separate from ManagementController's counter. IDs start at 0.
        /// </summary>
        static uint transactionID = 0;
        /// <summary>
        /// Returns the next server transaction ID
        /// </summary>
        internal static uint ServerTransactionID { get { return System.Threading.Interlocked.Increment(ref transactionID) - 1; } }
    }
}
