/*
 * Talks to a hub over TCP. CreateAndConnect starts an asynchronous connect and blocks for up to
 * five seconds on connectResetEvent, which ConnectCallback sets. It then checks whether the socket
 * is connected and, only if so, hands over to the base class. Sending, the byte count available
 * and the receive call are the overrides the shared base class uses for traffic. The link counts
 * as connected only while the socket is connected and the receive thread is running.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using CrossCOM.Utilities;
using FocusLynx.DataTypes;

namespace TorriTor
{
    internal class EthernetCommunicatorAsync : HubCommunicatorAsync, ICommunicatorAsync
    {
        private Socket mySocket;

        public EthernetCommunicatorAsync( string ipAddress, string portNum, ILoggingProvider logger = null ) : base(logger)
        {
            Logger.LogMessage("Creating EthernetCommunicatorAsync instance using IP Address: " + ipAddress
                                     + " and port: " + portNum, LogEventLevel.Debug);

            // IPAddress.Parse and int.Parse throw on bad text, so invalid settings fail here
            // rather than at connect time.
            EthernetEndPoint = new IPEndPoint( IPAddress.Parse(ipAddress), int.Parse(portNum));
        }

        public override void CreateAndConnect()
        {
            Logger.LogMessage("Attempting to CreateAndConnect Ethernet socket", 
                LogEventLevel.Verbose);
            // Resetting first stops a signal left over from an earlier attempt from ending this
            // wait early.
            connectResetEvent.Reset();
            mySocket = null;

            Logger.LogMessage("Creating New TCP socket object", LogEventLevel.Verbose);
            // A ReceiveTimeout of 0 means a blocking Receive waits with no time limit.
            mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) 
            { ReceiveTimeout = 0 };

            Logger.LogMessage("Attempting to endpoint: IP Address: "  + EthernetEndPoint.Address + " and port: " + EthernetEndPoint.Port, LogEventLevel.Verbose);

            mySocket.BeginConnect(EthernetEndPoint, ConnectCallback, new object());

            Logger.LogMessage("Attempting to connect from IP Address: " 
                              + ((IPEndPoint)mySocket.LocalEndPoint)?.Address 
                              + " and port: " + ((IPEndPoint)mySocket.LocalEndPoint)?.Port, LogEventLevel.Verbose);

            // The WaitOne result is ignored. Success is judged only by Connected, so a connect the
            // callback saw fail also goes down the timeout path.
            connectResetEvent.WaitOne(5000);

            if ( mySocket.Connected == false )
            {
                Logger.LogMessage("Ethernet connection attempt timed out", LogEventLevel.Critical);

                mySocket.Close();
                mySocket = null;
                throw new TimeoutException("Connection attempt timed out.");
            }

            base.CreateAndConnect();
        }

        private void ConnectCallback( IAsyncResult res ){
            Logger.LogMessage("connectCallback method entered", 
                LogEventLevel.Verbose);
            // EndConnect runs only for a socket that reports connected; an unconnected one is left
            // for the Connected check after the wait.
            if ( mySocket != null && mySocket.Connected )
                mySocket.EndConnect(res);
            connectResetEvent.Set();
        }

        public override void DisconnectAndNullify()
        {
            // Auto-refresh and the receive thread are stopped before the socket is closed.
            AutoRefreshDeviceInfo = false;
            StopReceiveThread();
            Logger.LogMessage("Disconnecting and Nulling tcp socket object", LogEventLevel.Verbose);

            if ( mySocket == null ) return;
            // Closed whether or not it still reports connected, so a dropped link's socket is
            // released too.
            mySocket.Close();
            mySocket = null;
        }

        public override bool IsConnected
        {
            get
            {
                if ( mySocket == null ) return false;
                return mySocket.Connected && this.receiveThreadRunning;
            }
        }

        public override void SendCmdString( string s )
        {
            // ASCII encoding turns any non-ASCII character into '?'.
            var bytes = Encoding.ASCII.GetBytes(s);
            mySocket.Send(bytes);
            Logger.LogMessage("Sent Ethernet command: " + s, LogEventLevel.Debug);
        }

        /// <summary>
        /// Bytes already buffered that can be read without blocking.
        /// </summary>
        protected override int IncomingDataAvailable => mySocket.Available;

        protected override int ReceiveIncomingData(ref byte[] bytes) {
            // Fills the caller's buffer in place and returns the count read; the array reference
            // is not replaced, unlike the serial version.
            return mySocket.Receive(bytes);
        }
    }
}
