namespace Jalrobex.FocusLynx
{
    /// <summary>
    /// Represents a FocusLynx SV3 controller.
    /// </summary>
    public class FocusLynxClassic : IHubFeatures
    {
        /// <summary>
        /// FocusLynx SV3 has 2 focusers.
        /// </summary>
        public bool SupportsFocuser2 => true;

        /// <summary>
        /// SV3 UID value.
        /// </summary>
        public Controllers Controller { get; } = Controllers.FocusLynx;

        /// <summary>
        /// SV3 Has Wifi.
        /// </summary>
        public bool SupportsWiFi { get; } = true;

        /// <summary>
        /// SV3 Has ethernet
        /// </summary>
        public bool SupportsEthernet { get; } = true;

        /// <summary>
        /// SV3 has a microstep hand controller
        /// </summary>
        public bool HandController { get; } = true;
    }

    /// <summary>
    /// Represents a FocusLynx (LSI) serial IO controller.
    /// </summary>
    public class LSI : IHubFeatures
    {
        /// <summary>
        /// LSI has one focuser.
        /// </summary>
        public bool SupportsFocuser2 => false;

        /// <summary>
        /// LSI UID value.
        /// </summary>
        public Controllers Controller { get; } = Controllers.LSI;

        /// <summary>
        /// LSI Has no Wifi.
        /// </summary>
        public bool SupportsWiFi { get; } = false;

        /// <summary>
        /// LSI Has no ethernet
        /// </summary>
        public bool SupportsEthernet { get; } = false;

        /// <summary>
        /// LSI has no handcontroller outputs
        /// </summary>
        public bool HandController { get; } = false;
    }

    /// <summary>
    /// Represents a FocusLynx FL3(thirdlynx) serial IO controller.
    /// </summary>
    public class ThirdLynx : IHubFeatures
    {
        /// <summary>
        /// FL3 has one focuser
        /// </summary>
        public bool SupportsFocuser2 => false;

        /// <summary>
        /// FL3 UID value.
        /// </summary>
        public Controllers Controller { get; } = Controllers.ThirdLynx;

        /// <summary>
        /// Fl3 Has no Wifi.
        /// </summary>
        public bool SupportsWiFi { get; } = false;

        /// <summary>
        /// Fl3 Has no ethernet
        /// </summary>
        public bool SupportsEthernet { get; } = false;

        /// <summary>
        /// FL3 reports no hand controller support
        /// </summary>
        public bool HandController { get; } = false;
    }
}
