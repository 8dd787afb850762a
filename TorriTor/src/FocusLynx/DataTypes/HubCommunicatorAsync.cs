/*
 * Drives one hub connection from a background worker that sends queued commands, polls status when
 * the queue is empty, and splits incoming bytes into lines for a small state machine. A timer
 * ticking every MIN_MS_BETWEEN_CMDS milliseconds gives the worker one send slot per tick and
 * counts silent ticks. When the hub stays quiet it drops the connection and raises
 * ConnectionTimeout. Multi-line replies open with a header, collect body lines until END, then go
 * out through the matching event, while short acknowledgement lines release waiters filed by
 * SendString. Derived classes supply the transport, and CreateAndConnect must run before anything
 * is sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using CrossCOM.Utilities;

namespace FocusLynx.DataTypes
{
    internal abstract class HubCommunicatorAsync : ICommunicatorAsync
    {
        /// <summary>
        /// Upper bound on the body lines of one block; see the WaitingForEnd branch for what
        /// happens past it.
        /// </summary>
        private const int MAX_RESPONSE_LINE_COUNT = 25;
        /// <summary>
        /// Pause in milliseconds at the end of each worker pass, which bounds how soon a stop
        /// request or new bytes are noticed.
        /// </summary>
        private const int RECEIVE_THREAD_SLEEP_TIME = 25;

        private Thread receiveThread;
        /// <summary>
        /// One FIFO queue per acknowledgement kind, filled by SendString and drained by
        /// ProcessReceivedData, so each ack line goes to the oldest waiter of that kind.
        /// </summary>
        private readonly ConcurrentQueue<FocuserManualResetEvent> pendingMoveAcks = new ConcurrentQueue<FocuserManualResetEvent>();
        private readonly ConcurrentQueue<FocuserManualResetEvent> pendingSetAcks = new ConcurrentQueue<FocuserManualResetEvent>();
        private readonly ConcurrentQueue<FocuserManualResetEvent> pendingHomeAcks = new ConcurrentQueue<FocuserManualResetEvent>();
        private readonly ConcurrentQueue<FocuserManualResetEvent> pendingHaltAcks = new ConcurrentQueue<FocuserManualResetEvent>();
        /// <summary>
        /// Command strings waiting for a send slot; the worker checks this queue before it
        /// considers an auto-refresh poll.
        /// </summary>
        private readonly ConcurrentQueue<string> pendingCommands = new ConcurrentQueue<string>();
        /// <summary>
        /// These gate the status polls. A new STATUS1 or STATUS2 request goes out only when both
        /// locks have seen their header or timed out, so status requests do not pile up faster than
        /// the hub answers or the 2 s lock timeout passes.
        /// </summary>
        private readonly TransactionTimeoutLock statusLock1 = new TransactionTimeoutLock();
        private readonly TransactionTimeoutLock statusLock2 = new TransactionTimeoutLock();
        /// <summary>
        /// Paces the worker's sends and runs the silence check; see CheckForDisconnect.
        /// </summary>
        private readonly System.Timers.Timer refreshTimer = new System.Timers.Timer();
        /// <summary>
        /// Parser state kept between lines: whether a block is open, which event its END raises,
        /// and the body lines gathered so far.
        /// </summary>
        private InterpreterState interpreterState = InterpreterState.Idle;
        private InterpreterResponseType responseType = InterpreterResponseType.NONE;
        private readonly List<string> responseData = new List<string>();
        /// <summary>
        /// Set by each timer tick and cleared by the worker once it uses the slot, which limits
        /// sends to about one per tick.
        /// </summary>
        private volatile bool timeToSendNextCommand = true;
        private volatile AutoRefreshState autoRefreshState = AutoRefreshState.STATUS1;
        /// <summary>
        /// Counts STATUS2 polls to schedule the slower info requests; see the STATUS2 case.
        /// </summary>
        private volatile short statusUpdateCount = 0;
        /// <summary>
        /// Timer ticks since the last received byte or completed block: the worker resets it, the
        /// timer increments it.
        /// </summary>
        private volatile int disconnectWatchdog = 0;

        protected ManualResetEvent connectResetEvent;

        /// <summary>
        /// Read only when CreateAndConnect starts the timer, so a later change takes effect at the
        /// next call.
        /// </summary>
        internal int MIN_MS_BETWEEN_CMDS { get; set; } = 100;

        /// <summary>
        /// When false, the worker sends only queued commands and the silence check does not count.
        /// </summary>
        private volatile bool autoRefreshDeviceInfo = false;
        private volatile bool exitReceiveThread = false;
        protected volatile bool receiveThreadRunning = false;

        public int TimeoutCounter { get; set; } = 0;

        protected ILoggingProvider Logger { get; private set; } = new ConsoleLoggingProvider();

        public string ComPortName { get; set; } = "COM1";

        public IPEndPoint EthernetEndPoint { get; set; } = new IPEndPoint(IPAddress.Parse("169.254.1.1"), 9760);

        public abstract bool IsConnected { get; }

        protected abstract int IncomingDataAvailable { get; }

        protected HubCommunicatorAsync()
        {
            connectResetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// A null logger keeps the console logger from the property initialiser.
        /// </summary>
        protected HubCommunicatorAsync(ILoggingProvider logger) : this()
        {
            if (logger != null)
                Logger = logger;
        }

        public abstract void DisconnectAndNullify();

        /// <summary>
        /// Resets the parser, so a half-read block from an earlier connection is dropped. Removing
        /// the timer handler before adding it keeps it attached exactly once across repeated calls.
        /// </summary>
        public virtual void CreateAndConnect()
        {
            interpreterState = InterpreterState.Idle;
            responseType = InterpreterResponseType.NONE;
            responseData.Clear();

            // A worker that is still alive is reused, and only a stopped timer is restarted.
            if (receiveThread != null && receiveThread.IsAlive)
            {
                if(!refreshTimer.Enabled)
                {
                    refreshTimer.Interval = MIN_MS_BETWEEN_CMDS;
                    refreshTimer.Elapsed -= RefreshTimer_Elapsed;
                    refreshTimer.Elapsed += RefreshTimer_Elapsed;
                    refreshTimer.Enabled = true;
                }
                return;
            }

            var receiveThreadState = new ThreadStart(DeviceCommunicationThreadWorker);
            // As a background thread, the worker does not keep the process alive at exit.
            receiveThread = new Thread(receiveThreadState) { IsBackground = true };
            receiveThread.Start();

            refreshTimer.Interval = MIN_MS_BETWEEN_CMDS;
            refreshTimer.Elapsed -= RefreshTimer_Elapsed;
            refreshTimer.Elapsed += RefreshTimer_Elapsed;
            refreshTimer.Enabled = true;
        }

        /// <summary>
        /// Runs on a timer thread each tick. When the silence check throws, the timer is detached
        /// and stopped before ConnectionTimeout is raised, so later ticks do not raise it again.
        /// </summary>
        private void RefreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                CheckForDisconnect();
            }
            catch
            {
                refreshTimer.Elapsed -= RefreshTimer_Elapsed;
                refreshTimer.Enabled = false;

                ConnectionTimeout?.Invoke();
            }
        }

        private void CheckForDisconnect()
        {
            // This is set before the auto-refresh test, so queued commands still get send slots
            // when polling is off.
            timeToSendNextCommand = true;
            if (!autoRefreshDeviceInfo)
                return;

            // Only counts while auto refresh is on, because without polling the hub may
            // legitimately stay silent. With the default 100 ms interval, 21 silent ticks is about
            // 2.1 s. Only the tick that reaches 21 gives up, so a tick that fires while that one
            // still joins and disconnects does not do it again.
            if (Interlocked.Increment(ref disconnectWatchdog) == 21)
            {
                Logger.LogMessage("Receive thread detected communication timeout. Setting Hub as Disconnected...", LogEventLevel.Error);
                exitReceiveThread = true;
                // Join waits for the worker to leave its loop, so the worker is not reading while
                // the transport is torn down; the exception that follows is how
                // RefreshTimer_Elapsed learns of the loss.
                receiveThread.Join();
                DisconnectAndNullify();
                throw new TimeoutException("Connection Lost");
            }
        }

        /// <summary>
        /// Loops until exitReceiveThread is set or an exception escapes, and clears
        /// receiveThreadRunning in finally either way. Each pass sends at most one command or poll
        /// when a slot is open, then scans the waiting bytes, then sleeps 25 ms.
        /// </summary>
        private void DeviceCommunicationThreadWorker()
        {
            receiveThreadRunning = true;
            exitReceiveThread = false;
            Logger.LogMessage("Entering async device communication thread", LogEventLevel.Information);

            var readBuffer = new byte[512];
            // responseLine lives across passes, so a line split over two reads is joined before it
            // is parsed.
            var responseLine = new StringBuilder();
            var bytesRead = 0;

            try
            {
                while (!exitReceiveThread)
                {
                    //command to be sent
                    if (timeToSendNextCommand)
                    {
                        //command sitting in the queue
                        if (pendingCommands.TryDequeue(out var sendString))
                        {
                            // The slot is closed only when something is actually sent. With an
                            // empty queue and polling off it stays open, so a command queued later
                            // goes out on the next 25 ms pass instead of waiting for a tick.
                            Logger.LogMessage("Now sending command: " + sendString, LogEventLevel.Verbose);
                            SendCmdString(sendString);
                            timeToSendNextCommand = false;
                        }
                        else if (autoRefreshDeviceInfo)
                        {
                            //Auto refresh status string to poll, nothiung in the queue to send yet
                            
                            switch (autoRefreshState)
                            {
                                // STATUS1 and STATUS2 alternate. Each one waits until both locks
                                // are complete, which means the previous status header arrived or
                                // 2 s passed since that request.
                                case AutoRefreshState.STATUS1:
                                    
                                    if (statusLock1.Complete && statusLock2.Complete)
                                    {
                                        // Reset restarts this lock's 2 s window and marks the
                                        // request as outstanding until its STATUS1 header arrives.
                                        statusLock1.Reset();
                                        SendCmdString("<F1GETSTATUS>");
                                        autoRefreshState = AutoRefreshState.STATUS2;
                                    }
                                    break;
                                case AutoRefreshState.STATUS2:
                                    if (statusLock1.Complete && statusLock2.Complete)
                                    {
                                        statusLock2.Reset();
                                        SendCmdString("<F2GETSTATUS>");
                                        // On every sixth STATUS2, one info request is slipped in
                                        // before the next STATUS1: count 6 gives CONFIG1, 12
                                        // CONFIG2, 18 HUBINFO, 24 TEMPCOMP1, 30 TEMPCOMP2, 36
                                        // WIFIIP, and 42 gives WIREDIP and restarts the count.
                                        // With 100 ms ticks and prompt replies, one full cycle is
                                        // 84 status ticks plus 7 info ticks, about 9.1 s.
                                        statusUpdateCount++;
                                        if (statusUpdateCount == 6)
                                            autoRefreshState = AutoRefreshState.CONFIG1;
                                        else if (statusUpdateCount == 12)
                                            autoRefreshState = AutoRefreshState.CONFIG2;
                                        else if (statusUpdateCount == 18)
                                            autoRefreshState = AutoRefreshState.HUBINFO;
                                        else if (statusUpdateCount == 24)
                                            autoRefreshState = AutoRefreshState.TEMPCOMP1;
                                        else if (statusUpdateCount == 30)
                                            autoRefreshState = AutoRefreshState.TEMPCOMP2;
                                        else if (statusUpdateCount == 36)
                                            autoRefreshState = AutoRefreshState.WIFIIP;
                                        else if (statusUpdateCount == 42)
                                        {
                                            statusUpdateCount = 0;
                                            autoRefreshState = AutoRefreshState.WIREDIP;
                                        }
                                        else
                                            autoRefreshState = AutoRefreshState.STATUS1;
                                    }
                                    break;

                                // Info requests do not wait on the status locks, and each one
                                // returns the cycle to STATUS1.
                                case AutoRefreshState.CONFIG1:
                                    SendCmdString("<F1GETCONFIG>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;

                                case AutoRefreshState.CONFIG2:
                                    SendCmdString("<F2GETCONFIG>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;

                                case AutoRefreshState.HUBINFO:
                                    SendCmdString("<FHGETHUBINFO>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;
                                case AutoRefreshState.WIFIIP:
                                    SendCmdString("<FHGETWIP>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;
                                case AutoRefreshState.WIREDIP:
                                    SendCmdString("<FHGETHIP>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;
                                case AutoRefreshState.TEMPCOMP1:
                                    SendCmdString("<F1GETTCI>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;
                                case AutoRefreshState.TEMPCOMP2:
                                    SendCmdString("<F2GETTCI>");
                                    autoRefreshState = AutoRefreshState.STATUS1;
                                    break;
                            }
                            // The slot is closed even when the locks held the poll back, so a
                            // blocked poll is retried on the next timer tick instead of on every
                            // 25 ms pass.
                            timeToSendNextCommand = false;
                        }
                    }

                    //bytes read
                    if (IncomingDataAvailable != 0)
                    {
                        bytesRead = ReceiveIncomingData(ref readBuffer);

                        for (var i = 0; i < bytesRead; i++)
                        {
                            // Any byte, even part of a line, counts as a sign of life and clears
                            // the silence count.
                            disconnectWatchdog = 0;
                            // Each byte becomes one char, so the text is handled as single-byte.
                            // Only \n ends a line, and every other byte, including any \r, stays
                            // in the line text.
                            if (readBuffer[i] == '\n') // terminated
                            {
                                ProcessReceivedData(responseLine.ToString());
                                responseLine.Clear();
                            }
                            else
                                responseLine.Append((char)readBuffer[i]);
                        }
                    }

                    Thread.Sleep(RECEIVE_THREAD_SLEEP_TIME);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the transport or a handler end the worker; they are logged, not
                // rethrown.
                Logger.LogMessage("An Exception was thrown in async receive thread worker. Ex: " + ex.Message + " Stack Trace: " + ex.StackTrace, LogEventLevel.Error);
            }
            finally
            {
                Logger.LogMessage("Exiting async device communication thread", LogEventLevel.Information);
                receiveThreadRunning = false;
            }
        }

        /// <summary>
        /// Signals the worker to leave its loop and waits for it. Returns at once when no worker
        /// was ever created or it has already exited.
        /// </summary>
        protected void StopReceiveThread()
        {
            Logger.LogMessage("Stopping Receive thread", LogEventLevel.Information);
            if (receiveThread == null)
                return;

            if (receiveThreadRunning)
            {
                exitReceiveThread = true;
                receiveThread.Join();
            }
            Logger.LogMessage("Receive thread stopped", LogEventLevel.Information);
        }

        /// <summary>
        /// Line parser run on the worker thread. In Idle, each line is tested against headers, acks
        /// and error markers in this order, and the first match wins; lines that match nothing are
        /// dropped. A header moves the parser to WaitingForEnd, where lines are gathered until END.
        /// </summary>
        protected void ProcessReceivedData(string incomingLine)
        {
            switch (interpreterState)
            {
                case InterpreterState.Idle:
                    if(incomingLine == "!")
                    {
                        return;
                    }

                    string statusToken = "STATUS";
                    // Only STATUS followed by one digit is accepted. For STATUS1 the length is 7
                    // and index 6 holds '1'. Any other line containing STATUS is dropped without
                    // trying the later tests, and a digit other than 1 or 2 leaves the parser
                    // idle.
                    if (incomingLine.Contains(statusToken))
                    {
                        if (incomingLine.Length != statusToken.Length+1)
                            return;

                        char ch = incomingLine[statusToken.Length];
                        if (!int.TryParse(ch.ToString(), out int statusNumber))
                            return;

                        if (statusNumber == 1)
                        {
                            // The lock is completed on the header, not on END, so the next status
                            // poll can go out while this block's body is still arriving.
                            statusLock1.Complete = true;
                            responseType = InterpreterResponseType.STATUS1;
                        }
                        else if (statusNumber == 2)
                        {
                            statusLock2.Complete = true;
                            responseType = InterpreterResponseType.STATUS2;
                        }
                        else
                            break;

                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }

                    string configToken = "CONFIG";
                    // Same one-digit check as for STATUS, for CONFIG1 and CONFIG2.
                    if (incomingLine.Contains(configToken))
                    {
                        if (incomingLine.Length != configToken.Length + 1)
                            return;

                        char ch = incomingLine[configToken.Length];
                        if (!int.TryParse(ch.ToString(), out int configNumber))
                            return;

                        if (configNumber == 1)
                        {
                            responseType = InterpreterResponseType.CONFIG1;
                            interpreterState = InterpreterState.WaitingForEnd;
                        }
                        else if (configNumber == 2)
                        {
                            responseType = InterpreterResponseType.CONFIG2;
                            interpreterState = InterpreterState.WaitingForEnd;
                        }
                        else
                            break;

                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }

                    // These headers are matched by substring, so any line containing the text
                    // opens a block, whatever else it holds.
                    if (incomingLine.Contains("HUB INFO"))
                    {
                        responseType = InterpreterResponseType.HUBINFO;
                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    else if (incomingLine.Contains("WIFI IP INFO"))
                    {
                        responseType = InterpreterResponseType.WIFIIP;
                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    else if (incomingLine.Contains("HUB IP INFO"))
                    {
                        responseType = InterpreterResponseType.WIREDIP;
                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    else if (incomingLine.Contains("SCAN INFO"))
                    {
                        responseType = InterpreterResponseType.SCANINFO;
                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    else if (incomingLine == "M")
                    {
                        // Waiters already marked as timed out are dequeued and discarded, so the
                        // ack goes to the oldest one still waiting. A null entry stops the search,
                        // and an ack with an empty queue is ignored.
                        while (pendingMoveAcks.TryDequeue(out var e))
                        {
                            if (e == null)
                                break;

                            if (e.TimeoutOccurred)
                                continue;

                            e.Set();
                            break;
                        }
                    }
                    else if (incomingLine == "SET")
                    {
                        while (pendingSetAcks.TryDequeue(out var e))
                        {
                            if (e == null)
                                break;

                            if (e.TimeoutOccurred)
                                continue;

                            e.Set();
                            break;
                        }
                    }
                    else if (incomingLine == "HALTED")
                    {
                        while (pendingHaltAcks.TryDequeue(out var e))
                        {
                            if (e == null)
                                break;

                            if (e.TimeoutOccurred)
                                continue;

                            e.Set();
                            break;
                        }
                    }
                    else if (incomingLine == "H")
                    {
                        while (pendingHomeAcks.TryDequeue(out var e))
                        {
                            if (e == null)
                                break;

                            if (e.TimeoutOccurred)
                                continue;

                            e.Set();
                            break;
                        }
                    }
                    else if (incomingLine.Contains("ER="))
                    {                      
                        // Tell the client something went wrong
                        Logger.LogMessage("Firmware error code received: " + incomingLine, LogEventLevel.Error);
                        // The handler gets a one-element list holding the whole error line. Any
                        // exception from invoking the event is swallowed, so the worker keeps
                        // running.
                        try
                        {
                            FirmwareErrorOccurred.Invoke(this, new FocuserDataReceivedEventArgs(new List<string>() { incomingLine }));
                        }
                        catch { }
                        break;
                    }
                    else if(incomingLine.Contains("ERROR ID ="))
                    {
                        Logger.LogMessage("Gemini error code received: " + incomingLine, LogEventLevel.Error);
                        try
                        {
                            FirmwareErrorOccurred.Invoke(this, new FocuserDataReceivedEventArgs(new List<string> { incomingLine }));
                        }
                        catch { }
                        break;
                    }
                    string tempCompToken = "TEMP COMP";
                    // One-digit check as for STATUS: "TEMP COMP1" and "TEMP COMP2" are 10
                    // characters, the digit sits at index 9.
                    if (incomingLine.Contains(tempCompToken))
                    {
                        if (incomingLine.Length != tempCompToken.Length + 1)
                            return;

                        char ch = incomingLine[tempCompToken.Length];
                        if (!int.TryParse(ch.ToString(), out int configNumber))
                            return;

                        if (configNumber == 1)
                        {
                            responseType = InterpreterResponseType.TEMPCOMP1;
                            interpreterState = InterpreterState.WaitingForEnd;
                        }
                        else if (configNumber == 2)
                        {
                            responseType = InterpreterResponseType.TEMPCOMP2;
                            interpreterState = InterpreterState.WaitingForEnd;
                        }
                        else
                            break;

                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    if (incomingLine.Contains("PROFILES"))
                    {
                        // The length 8 equals the token's own length, so only the bare word opens
                        // the block; VERSIONS below is checked the same way.
                        if (incomingLine.Length != 8)
                            return;
                        responseType = InterpreterResponseType.PROFILES;
                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    if (incomingLine.Contains("VERSIONS"))
                    {
                        if (incomingLine.Length != 8)
                            return;
                        responseType = InterpreterResponseType.VERSIONS;
                        interpreterState = InterpreterState.WaitingForEnd;
                        responseData.Clear();
                        break;
                    }
                    break;
                case InterpreterState.WaitingForEnd:
                    // END closes the block, raises the event for its type and clears the silence
                    // count. Handlers get the responseData list itself, which the next header
                    // clears, so a handler that keeps the lines must copy them.
                    if (incomingLine == "END")
                    {
                        switch (responseType)
                        {
                            case InterpreterResponseType.NONE:
                                break;
                            case InterpreterResponseType.CONFIG1:
                                disconnectWatchdog = 0;
                                Config1Received.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.CONFIG2:
                                disconnectWatchdog = 0;
                                Config2Received.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.STATUS1:
                                disconnectWatchdog = 0;
                                // Send off data to interested parties   
                                Status1Received.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.STATUS2:
                                disconnectWatchdog = 0;
                                // Send off data to interested parties   
                                Status2Received.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.HUBINFO:
                                disconnectWatchdog = 0;
                                HubInfoReceived.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.WIFIIP:
                                disconnectWatchdog = 0;
                                WiFiIPSettingsReceived.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.WIREDIP:
                                disconnectWatchdog = 0;
                                WiredIPSettingsReceived.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.TEMPCOMP1:
                                disconnectWatchdog = 0;
                                TempComp1Received.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.TEMPCOMP2:
                                disconnectWatchdog = 0;
                                TempComp2Received.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.SCANINFO:
                                disconnectWatchdog = 0;
                                ScanResultReceived.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.PROFILES:
                                disconnectWatchdog = 0;
                                DeviceTypesRecieved.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                            case InterpreterResponseType.VERSIONS:
                                disconnectWatchdog = 0;
                                VersionDataRecieved.Invoke(this, new FocuserDataReceivedEventArgs(responseData));
                                break;
                        }

                        interpreterState = InterpreterState.Idle;
                    }
                    else
                    {
                        // Body lines are kept in arrival order. At the 26th line without END, the
                        // count exceeds 25 and the parser returns to Idle without raising an
                        // event; the lines that follow are then parsed as if no block were open.
                        responseData.Add(incomingLine);

                        if (responseData.Count > MAX_RESPONSE_LINE_COUNT)
                            interpreterState = InterpreterState.Idle;
                    }
                    break;
            }
        }

        /// <summary>
        /// Poll steps of the worker; only STATUS1 and STATUS2 wait on the status locks.
        /// </summary>
        private enum AutoRefreshState
        {
            STATUS1,
            STATUS2,
            CONFIG1,
            CONFIG2,
            TEMPCOMP1,
            TEMPCOMP2,
            HUBINFO,
            WIREDIP,
            WIFIIP
        }

        private enum InterpreterResponseType
        {
            NONE,
            STATUS1,
            STATUS2,
            CONFIG1,
            CONFIG2,
            TEMPCOMP1,
            TEMPCOMP2,
            HUBINFO,
            WIFIIP,
            WIREDIP,
            SCANINFO,
            PROFILES,
            VERSIONS
        }

        private enum InterpreterState
        {
            Idle,
            WaitingForEnd
        }

        /// <summary>
        /// Queues the text for the worker and, when a waiter is given, files it by its Command so
        /// the matching ack line can set it. A waiter whose Command is none of M, SET, H or HALTED
        /// is not filed, so nothing here ever sets it.
        /// </summary>
        public void SendString(string p, FocuserManualResetEvent responseEvent)
        {
            pendingCommands.Enqueue(p);

            if (responseEvent != null)
            {
                if (responseEvent.Command == CmdResponseOptions.M)
                {
                    pendingMoveAcks.Enqueue(responseEvent);
                }
                else if (responseEvent.Command == CmdResponseOptions.SET)
                {
                    pendingSetAcks.Enqueue(responseEvent);
                }
                else if (responseEvent.Command == CmdResponseOptions.H)
                {
                    pendingHomeAcks.Enqueue(responseEvent);
                }
                else if (responseEvent.Command == CmdResponseOptions.HALTED)
                {
                    pendingHaltAcks.Enqueue(responseEvent);
                }
            }
        }

        /// <summary>
        /// Writes one command string to the transport; in this class it is called only from the
        /// worker thread.
        /// </summary>
        public abstract void SendCmdString(string s);

        /// <summary>
        /// Fills the buffer with waiting bytes and returns how many were written; the worker scans
        /// only that many.
        /// </summary>
        protected abstract int ReceiveIncomingData(ref byte[] bytes);

        /// <summary>
        /// These are raised on the worker thread with FocuserDataReceivedEventArgs, and each
        /// handler finishes before the next line is parsed.
        /// </summary>
        internal event EventHandler Status1Received;
        internal event EventHandler Config1Received;

        internal event EventHandler Status2Received;
        internal event EventHandler Config2Received;
        internal event EventHandler HubInfoReceived;
        internal event EventHandler WiFiIPSettingsReceived;
        internal event EventHandler WiredIPSettingsReceived;
        internal event EventHandler ScanResultReceived;
        internal event EventHandler TempComp1Received;
        internal event EventHandler TempComp2Received;
        internal event EventHandler FirmwareErrorOccurred;
        internal event EventHandler DeviceTypesRecieved;
        internal event EventHandler VersionDataRecieved;

        /// <summary>
        /// Raised from the timer's thread when the silence check throws, normally after the worker
        /// has stopped and DisconnectAndNullify has run.
        /// </summary>
        public event ConnectionTimeoutHandler ConnectionTimeout;

        /// <summary>
        /// Turning this off stops polling and the silence count, while queued commands still go
        /// out.
        /// </summary>
        public bool AutoRefreshDeviceInfo
        {
            get { return autoRefreshDeviceInfo; }
            set
            {
                autoRefreshDeviceInfo = value;
                Logger.LogMessage("AutoRefreshDeviceInfo set to" + value.ToString(), LogEventLevel.Information);
            }
        }

        public string[] AvailibleConnectionStrings { get; }
    }
}
