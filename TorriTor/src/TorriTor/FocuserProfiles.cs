/*
 * Builds and holds a catalog of focuser types and the groupings offered for selection. Each
 * FocuserType pairs a two-letter designator with a name, a step size, a long description, a maker
 * and a drive mode. Each SelectableFocuser bundles one or two of those same type objects under a
 * display name. The static constructor creates FocuserTypes and then calls InitLists, which clears
 * and refills both lists. GetStepSizeForType searches FocuserTypes by designator.
 */
using System.Collections.Generic;

namespace TorriTor
{
    /// <summary>
    /// This static class stores all focuser types and makes them available
    /// for use with the Focuser 2.
    /// </summary>
    public static class FocuserProfiles
    {
        #region Constants

        /// <summary>
        /// Designator of the "No Device" profile. FocuserConfig substitutes it when the device
        /// reports an empty device type, so such a device maps to the zero step-size entry below.
        /// </summary>
        internal const string NoDeviceType = "ZZ";
        
        #endregion

        #region Profile List

        /// <summary>
        /// This list contains all possible focusers that this application
        /// can suport.  These are the devices shown in the firmware
        /// update utility.
        /// </summary>

        public static List<SelectableFocuser> Focusers { get; internal set; }
            = new List<SelectableFocuser>();

        /// <summary>
        /// Static initializers run before this body, so Focusers already holds an empty list when
        /// InitLists clears it.
        /// </summary>
        static FocuserProfiles()
        {
            // FocuserTypes has only a getter, so this is the only place it can be assigned. It
            // must exist before InitLists runs, because InitLists calls Clear on it first.
            FocuserTypes = new List<FocuserType>();
            InitLists();
        }

        #endregion

        #region InitLists

        /// <summary>
        /// Clearing both lists first lets this be called again without duplicating entries. Each
        /// call builds new FocuserType and SelectableFocuser objects, so references taken before a
        /// rebuild point to objects that are no longer in either list.
        /// </summary>
        internal static void InitLists()
        {
            FocuserTypes.Clear();
            Focusers.Clear();
            //Profile 0
            FocuserType noDevice =
                new FocuserType(
                    NoDeviceType,
                    "No Device",
                    0.0,
                    "No Device",
                    MadeBy.None,
                    Mode.None);
            // The No Device entry has step size 0.0, the same value GetStepSizeForType returns for
            // an unknown designator.
            FocuserTypes.Add(noDevice);

            //Profile 1
            FocuserType tcfLynx2 =
                new FocuserType(
                    "OA",
                    "TCF-Lynx 2\"",
                    2.159,
                    "Jalrobex TCF-Lynx 2\"",
                    MadeBy.Jalrobex,
                    Mode.None);
            FocuserTypes.Add(tcfLynx2);

            //Profile 2
            FocuserType tcfLynx3 =
                new FocuserType(
                    "OB",
                    "TCF-Lynx 3\"",
                    2.454656,
                    "Jalrobex TCF-Lynx 3\"",
                    MadeBy.Jalrobex,
                    Mode.None);
            FocuserTypes.Add(tcfLynx3);

            //Profile 3
            FocuserType tcfLynxLongTravel =
                new FocuserType(
                    "OC",
                    "TCF-Lynx LT",
                    2.454656,
                    "Jalrobex TCF-Lynx Long Travel",
                    MadeBy.Jalrobex,
                    Mode.None);
            FocuserTypes.Add(tcfLynxLongTravel);

            //Profile 4
            FocuserType fastFocus =
                new FocuserType(
                    "OD",
                    "Fast Focus",
                    0.1984375,
                    "Jalrobex Fast Focus (SMFS)",
                    MadeBy.Jalrobex,
                    Mode.None);
            FocuserTypes.Add(fastFocus);

            //Profile 5
            FocuserType leoHiSpeed =
                new FocuserType(
                    "OI",
                    "TCF-LEO Hi-Speed",
                    0.079375,
                    "Jalrobex low profile LEO focuser in Hi-Speed mode",
                    MadeBy.Jalrobex,
                    Mode.HiSpeed);
            // The Hi-Torque variant is declared after Hi-Speed but added to the list before it.
            FocuserType leoHiTorque =
                new FocuserType(
                    "OJ",
                    "TCF-LEO Hi-Torque",
                    0.079375,
                    "Jalrobex low profile LEO focuser in Hi-Torque mode",
                    MadeBy.Jalrobex,
                    Mode.HiTorque);
            FocuserTypes.Add(leoHiTorque);
            // All designators added here are distinct, so lookups do not depend on the order of
            // adds. The order only decides the sequence in which FocuserTypes is enumerated.
            FocuserTypes.Add(leoHiSpeed);

            //Profile 6
            FocuserType sagittaOag =
                new FocuserType(
                    "OK",
                    "Sagitta OAG",
                    1.06,
                    "Jalrobex Sagitta OAG and Focuser",
                    MadeBy.Jalrobex,
                    Mode.None);
            FocuserTypes.Add(sagittaOag);

            //Profile 7
            FocuserType quickSyncHiTorque =
                new FocuserType(
                    "FA",
                    "QuickSync Hi-Torque",
                    1.06985,
                    "Jalrobex QuickSync FT motor in High Torque mode",
                    MadeBy.Jalrobex,
                    Mode.HiTorque);
            FocuserType quickSyncHiSpeed =
                new FocuserType(
                    "FB",
                    "QuickSync Hi-Speed",
                    1.06985,
                    "Jalrobex QuickSync FT motor in High Speed mode",
                    MadeBy.Jalrobex,
                    Mode.HiSpeed);
            // Added in torque-then-speed order, which matches declaration order for this pair.
            FocuserTypes.Add(quickSyncHiTorque);
            FocuserTypes.Add(quickSyncHiSpeed);

            //Profile 8
            FocuserTypes.Add(
                new FocuserType("FC", "StellarVue Focuser", 1.138,
                "Jalrobex DirectSync motor for StellarVue Focuser", MadeBy.Jalrobex, Mode.None));

            //Profile 9
            FocuserType directSyncHiTorque =
                new FocuserType(
                    "FD",
                    "DirectSync Hi-Torque",
                    1.0,
                    "Jalrobex DirectSync motor in High Torque mode",
                    MadeBy.Jalrobex,
                    Mode.HiTorque);
            FocuserType directSyncHiSpeed =
                new FocuserType(
                    "FF",
                    "DirectSync Hi-Speed",
                    1.0,
                    "Jalrobex DirectSync motor in High Speed mode",
                    MadeBy.Jalrobex,
                    Mode.HiSpeed);
            // FD and FF share step size 1.0 and differ only in name, description and mode.
            FocuserTypes.Add(directSyncHiTorque);
            FocuserTypes.Add(directSyncHiSpeed);

            //Profile 10
            FocuserType microTouchHiSpeed =
                new FocuserType(
                    "SO",
                    "Microtouch MSM Hi-Speed",
                    3.5052,
                    "Starlight Instruments MicroTouch MSM unipolar motor in High Speed mode",
                    MadeBy.Starlight,
                    Mode.HiSpeed);
            FocuserType microTouchHiTorque =
                new FocuserType(
                    "SP",
                    "Microtouch MSM Hi-Torque",
                    3.5052,
                    "Starlight Instruments MicroTouch MSM unipolar motor in High Torque mode",
                    MadeBy.Starlight,
                    Mode.HiTorque);
            // Unlike the QuickSync and DirectSync pairs, the Hi-Speed motor is declared first but
            // added second.
            FocuserTypes.Add(microTouchHiTorque);
            FocuserTypes.Add(microTouchHiSpeed);

            //Profile 11
            FocuserTypes.Add(
                new FocuserType("SQ", "FeatherTouch Micro for SCT", 0.24,
                "Starlight Instruments FeatherTouch Micro for SCT with MicroTouch unipolar motor", MadeBy.Starlight, Mode.None));

            //Profile 12
            FocuserTypes.Add(
                new FocuserType("FE", "FocusBoss II PDMS", 1.06985,
                "Starlight Instruments Posi-Drive Motor System", MadeBy.Starlight, Mode.None));

            //Profile 13
            FocuserType unipolar =
                new FocuserType(
                    "RA",
                    "Unipolar Focuser Motor",
                    10.0,
                    "Unipolar motor, requires converter.",
                    MadeBy.HubOnly,
                    Mode.None);

            //Profile 14&15
            FocuserType radianHiSpeed =
                new FocuserType(
                    "RS",
                    "Radian Hi-Speed",
                    1.3,
                    "Radian Telescopes Focuser in High Speed mode",
                    MadeBy.Radian,
                    Mode.HiSpeed);
            // For the Radian pair the order is reversed from the other pairs: Hi-Speed is added
            // before Hi-Torque.
            FocuserType radianHiTorque =
                new FocuserType(
                    "RT",
                    "Radian Hi-Torque",
                    1.3,
                    "Radian Telescopes Focuser in High Torque mode",
                    MadeBy.Radian,
                    Mode.HiTorque);
            FocuserTypes.Add(radianHiSpeed);
            FocuserTypes.Add(radianHiTorque);
            // The unipolar type is declared under Profile 13 but added after the Radian pair, so
            // it follows RS and RT in the list.
            FocuserTypes.Add(unipolar);

            //Profile 16
            FocuserTypes.Add(
                new FocuserType(
                    "TA",
                    "Televue Focuser",
                    1.2000156,
                    "Televue Focuser with TVR retrofit and Micro-Touch unipolar motor",
                    MadeBy.HubOnly,
                    Mode.None));


            // In every entry below, the second argument is also the first member of the list
            // passed third. FocuserTypes entries OC, FC, SQ, FE and TA appear in none of these
            // entries.
            Focusers.Add(
                new SelectableFocuser(
                    noDevice.LongDescription,
                    noDevice,
                    new List<FocuserType>() { noDevice },
                    "No motor configuration, the controller will not allow this device to move."));

            // Groups the two DirectSync modes, FD and FF, which share one step size.
            Focusers.Add(
                new SelectableFocuser(
                    "DirectSync / Posi-Drive motor.",
                    directSyncHiTorque,
                    new List<FocuserType>() { directSyncHiTorque, directSyncHiSpeed },
                    "Works with Jalrobex DirecSync and Starlight PDMS motors."));
            Focusers.Add(
                new SelectableFocuser(
                    "QuickSync / HSM motor.",
                    quickSyncHiTorque,
                    new List<FocuserType>() { quickSyncHiTorque, quickSyncHiSpeed },
                    "Works with Jalrobex QuickSync and Starlight motors."));
            // Single-type entry with an empty fourth argument, like every entry after this one.
            Focusers.Add(
                new SelectableFocuser(
                    "Fast Focus for C11 / C14",
                    fastFocus,
                    new List<FocuserType>() { fastFocus },
                    ""));
            // Pairs LEO Hi-Torque (OJ) with Hi-Speed (OI), both with step size 0.079375.
            Focusers.Add(
                new SelectableFocuser(
                    "TCF-Leo low profile focuser.",
                    leoHiTorque,
                    new List<FocuserType>() { leoHiTorque, leoHiSpeed },
                    ""));
            Focusers.Add(
                new SelectableFocuser(
                    "Sagitta OAG focuser motor",
                    sagittaOag,
                    new List<FocuserType>() { sagittaOag },
                    ""));
            // Takes its display name from the type's own Description, so the text here follows
            // whatever that FocuserType was built with.
            Focusers.Add(
                new SelectableFocuser(
                    tcfLynx2.Description,
                    tcfLynx2,
                    new List<FocuserType>() { tcfLynx2 },
                    ""));
            Focusers.Add(
                new SelectableFocuser(
                    tcfLynx3.Description,
                    tcfLynx3,
                    new List<FocuserType>() { tcfLynx3 },
                    ""));
            // Groups SP and SO, the two MicroTouch MSM modes with step size 3.5052.
            Focusers.Add(
                new SelectableFocuser(
                    "FeatherTouch Microtouch MSM",
                    microTouchHiTorque,
                    new List<FocuserType>() { microTouchHiTorque, microTouchHiSpeed },
                    ""));            
            // Uses the unipolar type's LongDescription as the display name, the same way the No
            // Device entry does.
            Focusers.Add(
                new SelectableFocuser(
                    unipolar.LongDescription,
                    unipolar,
                    new List<FocuserType>() { unipolar },
                    ""));
            // Lists the Radian types torque-first here, even though they were added to
            // FocuserTypes speed-first.
            Focusers.Add(
                new SelectableFocuser(
                    "Radian Telescopes Focuser",
                    radianHiTorque,
                    new List<FocuserType>() { radianHiTorque, radianHiSpeed },
                    ""));
        }

        #endregion

        #region FocuserTypes

        /// <summary>
        /// This is an internal list of focuser types that match the firmware
        /// of the focuser available and what it does with them.  Some focuser
        /// controllers can choose a number of different types.  This is that
        /// info.
        /// </summary>
        public static List<FocuserType> FocuserTypes { get; }

        #endregion

        /// <summary>
        /// Returns the step size of the first type whose designator exactly matches. For example,
        /// "OB" returns 2.454656. An unknown designator such as "XY" returns 0.0, the same value as
        /// "ZZ", so a caller cannot tell the two apart by the result.
        /// </summary>
        public static double GetStepSizeForType(string type)
        {
            foreach(FocuserType ft in FocuserTypes)
            {
                // Uses ordinal, case-sensitive string equality, so "ob" does not match "OB". A
                // null argument matches no entry unless an entry's Designator is also null.
                if(ft.Designator == type)
                {
                    return ft.StepSize;
                }
            }
            // Reached when no designator matched, including when the list is empty.
            return 0.0;
        }
    }
}
