using System;
using System.Collections.Generic;

namespace TorriTor
{
    /// <summary>
    /// This object stores the temp comp target coefficents.
    /// It also stores the current temperature to position
    /// un-filtered/un-curved focuser position that is, in theory,
    /// what should the focuser move to for the current temp.
    /// This object also recieves data that helps with the temp comp
    /// correction stepsize.
    /// </summary>
    internal class FocuserTempComp
    {
        #region Data

        /// <summary>
        /// This is the Y Intercept for the temperature to position formula.
        /// The output value of this is the position in steps that the
        /// focuser would be at if this were the current temperature.
        /// </summary>
        internal int TempIntA { get; private set; } = 0;

        /// <summary>
        /// This is the 1x Coefficent for the temperature to position formula.
        /// The output value of this is the position in steps that the
        /// focuser would be at if this were the current temperature.
        /// </summary>
        internal int TempIntB { get; private set; } = 0;

        /// <summary>
        /// This is the 2x Coefficent for the temperature to position formula.
        /// The output value of this is the position in steps that the
        /// focuser would be at if this were the current temperature.
        /// </summary>
        internal int TempIntC { get; private set; } = 0;

        /// <summary>
        /// This is the 3x Coefficent for the temperature to position formula.
        /// The output value of this is the position in steps that the
        /// focuser would be at if this were the current temperature.
        /// </summary>
        internal int TempIntD { get; private set; } = 0;

        /// <summary>
        /// This is the 4x Coefficent for the temperature to position formula.
        /// The output value of this is the position in steps that the
        /// focuser would be at if this were the current temperature.
        /// </summary>
        internal int TempIntE { get; private set; } = 0;

        /// <summary>
        /// This is the current stepsize of the focuser used to properly 
        /// set the amount of correction needed.
        /// </summary>
        internal double Stepsize { get; private set; } = 1.0;

        /// <summary>
        /// This is the date and time that this data was recieved from the
        /// focuser.  This is used to gauge stale data.
        /// </summary>
        internal DateTime DataRevievedTime { get; set; } = DateTime.Now;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the coefficients at 0 and Stepsize at 1.0.
        /// </summary>
        internal FocuserTempComp() { }

        /// <summary>
        /// Creates a new object based on the data returned from the device.
        /// </summary>
        /// <param name="data">This data is returned from the Focuser 2.</param>
        internal FocuserTempComp(List<string> data)
        {
            DataParser dp = new DataParser(data, " = ");

            System.Globalization.NumberFormatInfo ni =
                new System.Globalization.NumberFormatInfo();
            ni.NegativeSign = "-";
            ni.PositiveSign = "+";
            ni.NumberDecimalSeparator = ".";
            ni.NumberGroupSeparator = ",";

            // These keys are "TempIn", distinct from the "TempCo" coefficients read in
            // FocuserConfig. An empty or non-numeric value throws.
            TempIntA = int.Parse(dp.GetDataFromKey("TempIn A"), ni);
            TempIntB = int.Parse(dp.GetDataFromKey("TempIn B"), ni);
            TempIntC = int.Parse(dp.GetDataFromKey("TempIn C"), ni);
            TempIntD = int.Parse(dp.GetDataFromKey("TempIn D"), ni);
            TempIntE = int.Parse(dp.GetDataFromKey("TempIn E"), ni);
            // The device reports the step size scaled by 1000. For example, "2159" gives 2.159,
            // the same value as the TCF-Lynx 2" entry in FocuserProfiles.
            Stepsize = double.Parse(dp.GetDataFromKey("StepSize"), ni) / 1000.0;
            // Local time, set only after every field has parsed.
            DataRevievedTime = DateTime.Now;
        }
        #endregion
    }
}
