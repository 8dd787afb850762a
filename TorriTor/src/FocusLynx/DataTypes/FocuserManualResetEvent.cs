/*
 * A manual-reset wait handle that starts unsignaled and is tagged with the acknowledgement a sent
 * command expects. Its timeout flag lets the ack matcher pass over waiters that have already given
 * up.
 */
using System.Threading;

namespace FocusLynx.DataTypes
{
    internal class FocuserManualResetEvent : EventWaitHandle
    {
        internal bool TimeoutOccurred { get; private set; } = false;

        internal FocuserManualResetEvent(CmdResponseOptions cmd) : base(false, EventResetMode.ManualReset)
        {
            Command =cmd;
        }
       
        internal void SetTimeoutOccurred()
        {
            TimeoutOccurred = true;
        }

        internal CmdResponseOptions Command { get; private set; }
    }
}
