/*
 * Holds the version details a hub reports, parsed from "key = value" lines through DataParser. The
 * parameterless constructor keeps the defaults: board "FocusLynx", every version 0.0.0 and the
 * creation time.
 */
using System;
using System.Collections.Generic;
using TorriTor;

namespace Jalrobex.FocusLynx.Hub.HubDataTypes{
    internal class HubVersions{
        internal HubVersions(){ }

        internal HubVersions(List<string> data){
            // Keys must match exactly, trailing spaces included ("OneLynx ", "Web FWV "); each key
            // is eight characters wide.
            DataParser parser = new DataParser(data);
            BoardID = parser.GetDataFromKey("Board ID");
            // A missing key gives null, and new Version(null) throws, as does badly formed text,
            // so a reply lacking any of these entries makes the constructor fail.
            HubFirmwareVersion = new Version(parser.GetDataFromKey("Main FWV"));
            OneLynxVersion = new Version(parser.GetDataFromKey("OneLynx "));
            WiFiVersion = new Version(parser.GetDataFromKey("WiFi FWV"));
            HandVersion = new Version(parser.GetDataFromKey("Hand FWV"));
            WebVersion = new Version(parser.GetDataFromKey("Web FWV "));
            AlpacaVersion = new Version(parser.GetDataFromKey("Alpaca V"));

            // The time of parsing, not the time the hub sent the data.
            DataRevievedTime = DateTime.Now;
        }

        internal string BoardID { get; private set; }= "FocusLynx";

        internal Version HubFirmwareVersion { get; set; }= new Version("0.0.0");

        internal Version OneLynxVersion { get; set; }= new Version("0.0.0");

        internal Version WiFiVersion { get; set; }= new Version("0.0.0");

        internal Version HandVersion { get; set; }= new Version("0.0.0");

        internal Version WebVersion { get; set; }= new Version("0.0.0");

        internal Version AlpacaVersion { get; set; }= new Version("0.0.0");

        internal DateTime DataRevievedTime { get; set; }= DateTime.Now;
    }
}
