/*
 * Talks to a hub over a serial port at 115200 baud. CreateAndConnect and DisconnectAndNullify both
 * take _lockObj, so a connect and a disconnect never interleave. Connecting reuses or replaces the
 * SerialPort, opens it, clears both buffers and subscribes to line errors, then hands over to the
 * base class. Each receive waits briefly and returns whatever text has arrived, as ASCII bytes.
 * The link counts as connected only while the port is open and the receive thread is running.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.Text;
using CrossCOM.Utilities;
using FocusLynx.DataTypes;

namespace TorriTor
{
    internal class SerialCommunicatorAsync : HubCommunicatorAsync, ICommunicatorAsync
    {
        /// <summary>
        /// Replaced or nulled only under _lockObj; sends, reads and the error handler use it
        /// without taking the lock.
        /// </summary>
        SerialPort myPort;

        private readonly object _lockObj = new object();

        public SerialCommunicatorAsync(string comPortName, ILoggingProvider logger = null ) : base(logger)
        {
            Logger.LogMessage("Creating SerialCommunicatorAsync instance using port " + comPortName, 
                LogEventLevel.Debug);

            ComPortName = comPortName;
        }

        public override void DisconnectAndNullify()
        {
            lock (_lockObj)
            {
                AutoRefreshDeviceInfo = false;
                // Auto-refresh and the receive thread are stopped before the port is closed.
                StopReceiveThread();

                try
                {
                    if (myPort != null)
                    {
                        if ( myPort.IsOpen )
                        {
                            Logger.LogMessage("Closing Serial port: " + myPort.PortName, 
                                LogEventLevel.Verbose);   
                            myPort.Close();
                        }
                        // Disposed after closing, with any error ignored. The finally block nulls
                        // the field, so the next connect always builds a fresh port.
                        myPort.Dispose();
                    }
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    myPort = null;
                }
            }
        }

        public override void CreateAndConnect()
        {
            lock (_lockObj)
            {
                // A new SerialPort is created only when none exists or the port name changed, and
                // the one it replaces is closed; an already open port returns early without
                // reconnecting.
                if (myPort == null || myPort.PortName != ComPortName)
                {
                    Logger.LogMessage("Creating new SerialPort object", 
                        LogEventLevel.Verbose);
                    myPort?.Dispose();
                    // Only the baud rate is set; data bits, parity and stop bits keep the
                    // SerialPort defaults of 8, none and one.
                    myPort = new SerialPort(ComPortName) {BaudRate = 115200};
                }

                if ( myPort.IsOpen )
                {
                    return;
                }
                Logger.LogMessage("Opening serial port " + myPort.PortName, LogEventLevel.Verbose);
                myPort.Open();
                // Clearing both buffers right after opening drops stale bytes before the base
                // class starts reading.
                myPort.DiscardInBuffer();
                myPort.DiscardOutBuffer();
                myPort.ErrorReceived += MyPort_ErrorReceived;

                base.CreateAndConnect();
            }
        }

        /// <summary>
        /// On a line error both buffers are dropped, losing any partial reply in flight. This runs
        /// on the port's event thread, so a port that a disconnect has closed or nulled meanwhile
        /// is left alone.
        /// </summary>
        private void MyPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            try
            {
                // Exceptions are swallowed so that an error on a port already closed cannot escape
                // the event thread.
                myPort.DiscardInBuffer();
                myPort.DiscardOutBuffer();  
            }
            catch
            {
                // ignored
            }
            Logger.LogMessage("Serial Error Received. Discarding both buffers", 
                LogEventLevel.Critical);
        }

        public override bool IsConnected{
            get {
                if (myPort == null) return false;
                return myPort.IsOpen && this.receiveThreadRunning; }
        }

        /// <summary>
        /// Bytes waiting in the driver's receive buffer.
        /// </summary>
        protected override int IncomingDataAvailable => myPort.BytesToRead;

        public override void SendCmdString(string s)
        {
            // Write(string) encodes with the port's Encoding, which is ASCII unless it is changed.
            myPort.Write(s);
            Logger.LogMessage("Sent serial command: " + s, LogEventLevel.Debug);
        }
        
        protected override int ReceiveIncomingData( ref byte[] bytes ){
            System.Threading.Thread.Sleep(10);                  // unfortunate, but needed. Stops overlow buffer issues with command ='>',
            // ReadExisting returns only what has arrived so far, which can be part of a reply. The
            // caller's array is replaced by a new one, so the count returned always equals its
            // length.
            var line =  myPort.ReadExisting();
            bytes = Encoding.ASCII.GetBytes(line);
            return bytes.Length;
        }

        public static string[] AvailibleConnectionStrings {
            get{
                var ports = new System.Collections.Generic.List<string>(SerialPort.GetPortNames());
                // Any port whose name contains "ttyAMA0" is left out of the list.
                ports.RemoveAll(s => s.Contains("ttyAMA0"));
                return ports.ToArray();
            }
        }
    }
}
