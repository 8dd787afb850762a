/*
 * A flag that reads complete once it is set, or once its timeout (2000 ms by default) has passed
 * since construction or the last Reset.
 */
using System.Diagnostics;

namespace FocusLynx.DataTypes
{
    internal class TransactionTimeoutLock
    {
        private bool complete = false;
        private readonly Stopwatch stopwatch = new Stopwatch();

        internal TransactionTimeoutLock(uint milliseconds = 2000)
        {
            Timeout = milliseconds;
            stopwatch.Start();
        }

        internal uint Timeout { get; set; }

        internal bool Complete
        {
            // Example: after Reset with no reply, this turns true at 2001 ms. A new lock reads not
            // complete until its first timeout, since the stopwatch starts in the constructor.
            get { return stopwatch.ElapsedMilliseconds > Timeout || complete; }
            set { complete = value; }
        }

        internal void Reset()
        {
            stopwatch.Reset();
            stopwatch.Start();
            complete = false;
        }
    }
}
