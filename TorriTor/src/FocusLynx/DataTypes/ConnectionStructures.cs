namespace FocusLynx.DataTypes
{
    /// <summary>
    /// used to indicate that the connection has timedout when trying to connect
    /// </summary>
    internal delegate void ConnectionTimeoutHandler();

    /// <summary>
    /// Command Responses indicating either SET, HALTED, M, H, or END,
    /// </summary>
    internal enum CmdResponseOptions
    {
        /// <summary>
        /// The member names match the hub's reply words as written, so renaming one breaks matching
        /// on ToString or Enum.Parse.
        /// </summary>
        SET,
        M,
        HALTED,
        H,
        END
    }
}

namespace TorriTor
{
    /// <summary>
    /// Used to indicate what state the hub is in during a wifi network parse
    /// run.
    /// </summary>
    internal enum NetworkLoadStates
    {
        /// <summary>
        /// The members are listed in the order of a scan run, from the scan through loading each
        /// network to the end.
        /// </summary>
        Scanning,
        Started,
        ScanLocked,
        LoadNext,
        Finished
    }
}
