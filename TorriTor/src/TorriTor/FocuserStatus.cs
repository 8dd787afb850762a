using System;
using System.Collections.Generic;

namespace TorriTor
{
    /// <summary>
    /// This describes the status of the motorized Jalrobex focuser.
    /// This does not include Temp Comp, backlash comp, ect.
    /// This only has information that will change on the focuser and might
    /// be queried often on a polling basis.
    /// </summary>
    internal class FocuserStatus
    {
        #region Environmental

        /// <summary>
        /// This is the current temperature that the focuser attached probe
        /// is measuring.  There is one probe on the focuser that is located
        /// in the intake air stream (when fans are on).
        /// Gets set to about -273 when nothing is attached.
        /// </summary>
        internal double CurrentTempC { get; set; } = 0;

        #endregion

        #region Focuser State

        /// <summary>
        /// The current step position of the focuser.
        /// </summary>
        internal int CurrentPosSteps { get; set; } = 0;

        /// <summary>
        /// The position that the focuser is trying to move to.
        /// This is usually only used internally, anmd is the same as the
        /// the CurrentPosSteps when the focuser is not moving.
        /// </summary>
        internal int TargetPosSteps { get; set; } = 0;
        
        /// <summary>
        /// When true the focuser is moving.
        /// </summary>
        internal bool IsMoving { get; set; } = false;

        /// <summary>
        /// When true the focuser is in the process of finding its home position.
        /// Most focusers do not home.
        /// </summary>
        internal bool IsHoming { get; set; } = false;

        /// <summary>
        /// Set after the focuser has found its homed position.
        /// Most focusers do not home.
        /// </summary>
        internal bool IsHomed { get; set; } = false;

        /// <summary>
        /// This is set after the focuser has detected a Fast Focus motor
        /// is attached to the controller.
        /// </summary>
        internal bool FfDetected { get; set; } = false;

        /// <summary>
        /// Is the temp probe attached to the controller.
        /// </summary>
        internal bool TempProbeAttached { get; set; } = false;
        
        /// <summary>
        /// Is there a remote in out device (hand controller with one knob)
        /// attached to the controller.
        /// </summary>
        internal bool RemoteInOutAttached { get; set; } = false;
        
        /// <summary>
        /// Is there a 3 knob (also called remote dial) hand control attached.
        /// </summary>
        internal bool HandControlAttached { get; set; } = false;
        
        /// <summary>
        /// Is the focuser rotated to the reverse setting.
        /// </summary>
        internal bool ReverseOn { get; set; } = false;
        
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
        internal FocuserStatus() { }

        /// <summary>
        /// This creates the object with the string data passed in from the
        /// Focuser 2 device.
        /// </summary>
        /// <param name="data">Data resived from the focuser.</param>
        internal FocuserStatus(List<string> data)
        {
            DataParser dp = new DataParser(data, " = ");
            System.Globalization.NumberFormatInfo ni =
                new System.Globalization.NumberFormatInfo();
            ni.NegativeSign = "-";
            ni.PositiveSign = "+";
            ni.NumberDecimalSeparator = ".";
            ni.NumberGroupSeparator = ",";
            // The key keeps its trailing space.
            string temp = dp.GetDataFromKey("Temp(C) ");
            // "NP" anywhere in the reading means no probe reading. The value -274.0 is below
            // absolute zero, so it cannot be mistaken for a real temperature. Even then, the probe
            // flag is still taken from the device.
            if(temp.Contains("NP"))
            {
                CurrentTempC = -274.0;
                TempProbeAttached = dp.GetDataFromKey("TmpProbe") == "1";
            }
            else
            {
                // If the text cannot be parsed, the temperature falls back to the same -274.0, but
                // here the probe is forced to not attached instead of being read. An exception
                // from reading the TmpProbe key lands here as well.
                try
                {
                    CurrentTempC = double.Parse(temp,ni);
                    TempProbeAttached = dp.GetDataFromKey("TmpProbe") == "1";
                }
                catch
                {
                    CurrentTempC = -274.0;
                    TempProbeAttached = false;
                }
            }
            // Unlike temperature, the positions are not guarded: a bad value throws out of the
            // constructor.
            CurrentPosSteps = int.Parse(dp.GetDataFromKey("Curr Pos"), ni);
            TargetPosSteps = int.Parse(dp.GetDataFromKey("Targ Pos"), ni);
            // Contains("1") treats any value containing a 1 as true, so "10" or " 1" both count.
            // FocuserConfig requires the exact text "1".
            IsMoving = dp.GetDataFromKey("IsMoving").Contains("1");
            IsHoming = dp.GetDataFromKey("IsHoming").Contains("1");
            IsHomed = dp.GetDataFromKey("IsHomed ").Contains("1");
            FfDetected = dp.GetDataFromKey("FFDetect").Contains("1");
            RemoteInOutAttached = dp.GetDataFromKey("RemoteIO").Contains("1");
            HandControlAttached = dp.GetDataFromKey("Hnd Ctlr").Contains("1");
            // Any exception while reading the reverse flag falls back to false instead of failing
            // the whole status.
            try
            {
                ReverseOn = dp.GetDataFromKey("Reverse ").Contains("1");
            }
            catch
            {
                ReverseOn = false;
            }
            // Local time, set only after every field above has been read.
            DataRevievedTime = DateTime.Now;
        }

        #endregion
    }
}
