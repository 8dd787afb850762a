using System;
using System.Collections.Generic;

namespace TorriTor
{
    /// <summary>
    /// This describes the status of the motorized Jalrobex focuser.
    /// There are many configuration settings, including temp comp, ect.
    /// Position is not included in this information.
    /// </summary>
    internal class FocuserConfig
    {
        #region Overall Configuration

        /// <summary>
        /// This is the user entered nickname of the focuser.
        /// </summary>
        internal string Nickname { get; set; } = "Unknown";

        /// <summary>
        /// This is the type of controller that can operate properly with 
        /// this object.
        /// </summary>
        internal string DeviceType { get; set; } = "OA";

        /// <summary>
        /// This holds the maximum "allowed" position that the clients are 
        /// allowed to move the focuser.
        /// </summary>
        internal int MaxPosition { get; set; } = 0;

        #endregion

        #region Temp Comp

        /// <summary>
        /// When true temp comp is enalbed.
        /// </summary>
        internal bool TempCompEnabled { get; set; } = false;

        /// <summary>
        /// Converts temp to position.
        /// This is the Y-Intercept.
        /// </summary>
        internal int TempCompA { get; set; } = 0;

        /// <summary>
        /// Converts temp to position.
        /// This is the 1x Coefficent.
        /// </summary>
        internal int TempCompB { get; set; } = 0;

        /// <summary>
        /// Converts temp to position.
        /// This is the 2x Coefficent.
        /// </summary>
        internal int TempCompC { get; set; } = 0;

        /// <summary>
        /// Converts temp to position.
        /// This is the 3x Coefficent.
        /// </summary>
        internal int TempCompD { get; set; } = 0;

        /// <summary>
        /// Converts temp to position.
        /// This is the 4x Coefficent.
        /// </summary>
        internal int TempCompE { get; set; } = 0;

        /// <summary>
        /// This indicates which type of temp comp is in use.
        /// 'A' is automatic.
        /// 'M' is manual.
        /// </summary>
        internal char TempCompMode { get; set; } = 'A';

        #endregion

        #region Backlash Comp

        /// <summary>
        /// When true backlash comp is on.
        /// </summary>
        internal bool BacklashCompEnabled { get; set; } = false;

        /// <summary>
        /// This is the number of extra steps to move when backlash comp
        /// is engaged.
        /// </summary>
        internal uint BacklashCompSteps { get; set; } = 0;

        #endregion

        #region LED Brightness

        internal int LedBrightness { get; set; } = 0;

        #endregion

        #region Temp Comp At Start

        /// <summary>
        /// When true temp comp should be turned on when this controller
        /// is powered on at startup.
        /// </summary>
        internal bool TempCompAtStart { get; set; } = false;

        #endregion

        #region Other Non Status Properties

        /// <summary>
        /// This is the date and time that this data was recieved from the
        /// focuser.  This is used to gauge stale data.
        /// </summary>
        internal DateTime DataRevievedTime { get; set; } = DateTime.Now;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every property at its declared default.
        /// </summary>
        internal FocuserConfig() { }

        /// <summary>
        /// This creates the object with the string data passed in from the
        /// Focuser 2 device.
        /// </summary>
        /// <param name="data">Data resived from the focuser.</param>
        internal FocuserConfig(List<string> data)
        {
            // Keys are matched as written, including the trailing spaces that pad names such as
            // "Max Pos " and "Dev Typ " to eight characters, so dropping a space breaks the
            // lookup.
            DataParser dp = new DataParser(data, " = ");
            // An explicit number format keeps parsing the same on every machine: the decimal point
            // is always "." and minus is "-", whatever the current culture.
            System.Globalization.NumberFormatInfo ni =
                new System.Globalization.NumberFormatInfo();
            ni.NegativeSign = "-";
            ni.PositiveSign = "+";
            ni.NumberDecimalSeparator = ".";
            ni.NumberGroupSeparator = ",";

            Nickname = dp.GetDataFromKey("Nickname");
            // int.Parse throws on an empty or non-numeric value and nothing here catches it, so
            // one bad numeric field stops the whole object from being built.
            MaxPosition = int.Parse(dp.GetDataFromKey("Max Pos "), ni);
            DeviceType = dp.GetDataFromKey("Dev Typ ");
            // An empty device type becomes "ZZ", the same designator as
            // FocuserProfiles.NoDeviceType, so it maps to the "No Device" profile.
            if(DeviceType == String.Empty)
            {
                DeviceType = FocuserProfiles.NoDeviceType;
            }
            // Only the exact text "1" counts as enabled. FocuserStatus uses Contains("1") instead,
            // so the two classes read flags differently.
            TempCompEnabled = dp.GetDataFromKey("TComp ON") == "1";
            TempCompA = int.Parse(dp.GetDataFromKey("TempCo A"), ni);
            TempCompB = int.Parse(dp.GetDataFromKey("TempCo B"), ni);
            TempCompC = int.Parse(dp.GetDataFromKey("TempCo C"), ni);
            TempCompD = int.Parse(dp.GetDataFromKey("TempCo D"), ni);
            TempCompE = int.Parse(dp.GetDataFromKey("TempCo E"), ni);
            // An empty mode falls back to 'A'. Otherwise only the first character is kept, so
            // "Manual" would become 'M'.
            string tcm = dp.GetDataFromKey("TC Mode ");
            if(tcm == String.Empty)
            {
                TempCompMode = 'A';
            }
            else
            {
                TempCompMode = tcm[0];
            }
            BacklashCompEnabled = dp.GetDataFromKey("BLC En  ") == "1";
            // uint.Parse rejects a negative step count with an exception rather than clamping it.
            BacklashCompSteps = uint.Parse(dp.GetDataFromKey("BLC Stps"), ni);
            // The value is stored as received, with no range check here.
            LedBrightness = int.Parse(dp.GetDataFromKey("LED Brt "), ni);
            TempCompAtStart = dp.GetDataFromKey("TC@Start") == "1";
            // Local time, set after every field has parsed successfully.
            DataRevievedTime = DateTime.Now;
        }

        #endregion
    }
}
