/*
 * Holds process-wide static hooks for the Alpaca server. A version checker's new-version event
 * asks the menu refresh service, when one is set, to redraw. Delegates look up focusers, and
 * replaceable delegates supply the location name and the disconnect and dispose policies. These
 * return fixed defaults until a host passes its own function to the matching Set method.
 */
using ASCOM.Standard.Interfaces;
using CrossCOM.Utilities;
using Jalrobex.FocusLynx;
using Jalrobex.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;

using FocusLynx.Alpaca.Data;

using Serilog;

namespace FocusLynx.Alpaca
{
    public class DeviceManager
    {
        internal static MenuRefreshService menuRefresh { get; set; }

        internal static UpdateChecker UpdateStatus { get;  } 

        /// <summary>
        /// Runs once before the class is first used, so the checker exists and is subscribed before
        /// anything reads UpdateStatus.
        /// </summary>
        static DeviceManager()
        {
            UpdateStatus = new UpdateChecker(Assembly.GetExecutingAssembly().GetName().Version, "RadianFocusAlpaca");
            UpdateStatus.NewVersionDetected += UpdateStatus_NewVersionDetected;
        }

        private static void UpdateStatus_NewVersionDetected(object sender, EventArgs e)
        {
            // If no refresh service has been assigned yet, the notification is simply dropped.
            menuRefresh?.Changed();
        }

        /// <summary>
        /// Single-focuser lookup is wired to HubStorage by default; the list lookup below has no
        /// default and must be assigned.
        /// </summary>
        internal static Func<int, IFocuser> GetFocuser = HubStorage.GetFocuser;
        internal static Func<IList<IFocuserV3>> GetFocusers;

        internal static Func<string> GetLocation = () => { return "Computer Server"; };

        public static void SetLocation(Func<string> getLocation)
        {
            GetLocation = getLocation;
        }

        internal static Func<bool> PreventDisconnects = () => { return false; };

        public static void SetPreventDisconnects(Func<bool> preventDisconnects)
        {
            PreventDisconnects = preventDisconnects;
        }

        internal static Func<bool> PreventDispose = () => { return false; };

        public static void SetPreventDispose(Func<bool> preventDispose)
        {
            PreventDispose = preventDispose;
        }



    }
}
