/*
 * Event arguments that carry the text lines of one hub reply; the given list is stored as is, not
 * copied.
 */
using System;
using System.Collections.Generic;

namespace FocusLynx.DataTypes
{
    internal class FocuserDataReceivedEventArgs : EventArgs
    {
        internal FocuserDataReceivedEventArgs(List<string> data)
        {
            ReceivedLines = data;
        }

        internal List<string> ReceivedLines { get; private set; }
    }
}
