/*
 * Holds the server's configurable options and their defaults. The web port defaults to 4147 and
 * the discovery port to 32227. Remote access, discovery, browser auto-start, disconnect prevention
 * and dispose prevention are all on by default. Authentication is off, with empty username and
 * password.
 */
using System;

namespace FocusLynx.Alpaca
{
    public class Settings 
    {
        


        #region UpgradeRequired

 


        public bool UpgradeRequired
        {
            get;
            set;
        } = true;
        #endregion
        #region AllowRemoteAccess

        public bool AllowRemoteAccess
        { get; set; } = true;
        #endregion

        #region Port

        public ushort Port
        { get; set; } = 4147;
        #endregion

        #region RequireAuth

        public bool RequireAuth
        { get; set; } = false;
        #endregion

        #region Username

        public string Username
        { get; set; } = String.Empty;
        #endregion

        #region Password



        public string Password
        {
            get; set;
        } = string.Empty;
        #endregion

        #region Location
        /// <summary>
        /// Default display name for the server; differs from the "Computer Server" fallback that
        /// DeviceManager returns.
        /// </summary>
        public string Location
        {
            get; set; 
        } = "Radian Server";
        #endregion

        #region PreventDisconnects

        public bool PreventDisconnects
        {
            get; set;
        } = true;
        #endregion

        #region PreventDispose

        public bool PreventDispose

        { get; set; }
        = true;


        #endregion


        public bool AllowDiscovery { get; set; } = true;

       

        public bool AutoStartBrowser { get; set; } = true;


        public bool LocalRespondOnlyToLocalHost { get; set; } = true;

        /// <summary>
        /// UDP discovery listens on this port, separate from the web Port above.
        /// </summary>
        public ushort DiscoveryPort { get; set; } = 32227;

    }
}
