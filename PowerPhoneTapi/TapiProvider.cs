/*
 * Wraps a JulMar.Atapi TapiManager behind ICtiProvider. The constructor initializes TAPI and
 * records each valid line as a Line in AvailableLines. Setting ActiveLine closes and unhooks any
 * previously opened TapiLine, then opens the matching one and subscribes to its call-info,
 * call-state and new-call events. Each handler takes one timestamp and passes it to logging, state
 * reporting and tracing, so all three report the same moment. NewCallLog is raised at most once
 * per call by marking the call's Tag, and both NewCallLog and NewCallStateChanged only pass
 * numbers accepted by CheckCall's length and prefix filters.
 */
using JulMar.Atapi;
using PowerPhoneCti;
using System;
using System.Collections.Generic;
using System.Text;

namespace PowerPhoneTapi
{
    public class TapiProvider : ICtiProvider
    {
        private bool _isInitialized = false;


        private Line _activeLine = null;
        private TapiLine _tapiLine = null;
        /// <summary>
        /// Minimum trimmed length a call ID must have to be reported, default 7: "1234" (length 4)
        /// is filtered out, "1234567" passes.
        /// </summary>
        private int _ignoreCallCallIdLength = 7;
        /// <summary>
        /// Raw comma-separated prefix text as last assigned; only the parsed list below is read by
        /// the filters.
        /// </summary>
        private string _ignoreCallCallIdStartsWith = "";
        private List<string> _ignoreCallCallIdsStartsWith = new List<string>();


        private List<Line> _availableLines = new List<Line>();

        /// <summary>
        /// Created with the application name at field initialization; Initialize, called from the
        /// constructor, starts it.
        /// </summary>
        TapiManager _tapiManager = new TapiManager("PowerPhone");

        /// <summary>
        /// Assigning goes through SetActiveLine, so even re-assigning the same line closes and
        /// reopens it.
        /// </summary>
        public Line ActiveLine { get => _activeLine; set => SetActiveLine(value); }
        public List<Line> AvailableLines => _availableLines;
        public bool IsInitialized => _isInitialized;

        /// <summary>
        /// Serializes the read and update of call.Tag in LogCall, so concurrent handler calls
        /// cannot both treat one call as unprocessed.
        /// </summary>
        object _locker = new object();

        public int IgnoreCallCallIdLength
        {
            get
            {
                return _ignoreCallCallIdLength;
            }
            set
            {
                _ignoreCallCallIdLength = value;
            }
        }

        public string IgnoreCallCallIdStartsWith
        {
            get => _ignoreCallCallIdStartsWith;
            // Rebuilds the prefix list on every assignment. For example "0120, 03" yields "0120"
            // and " 03"; the leading space is removed later by TrimStart. Null or whitespace text
            // leaves the list empty, so no prefix is ignored.
            set
            {
                _ignoreCallCallIdStartsWith = value;

                _ignoreCallCallIdsStartsWith.Clear();

                if (!string.IsNullOrWhiteSpace(_ignoreCallCallIdStartsWith))
                {
                    _ignoreCallCallIdsStartsWith.AddRange(
                        _ignoreCallCallIdStartsWith.Split(
                            new char[] { ',' },
                            StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }

        /// <summary>
        /// 新しい通話ログが発生した時のイベント
        /// </summary>
        public event EventHandler<NewCallLogEventArgs> NewCallLog;


        /// <summary>
        /// NewCallLogイベントを発行するためのメソッド
        /// </summary> 
        protected void OnNewCallLog(CallLog callLog)
        {
            //　呼び出すイベントが何を指しているか確認し、イベントを呼び出す
            var eh = NewCallLog;
            if (eh != null)
            {
                eh(this, new NewCallLogEventArgs(callLog));
            }
        }

        /// <summary>
        /// PowerPhoneCTIのメッセージが発生した時のイベント
        /// </summary>
        public event EventHandler<NewCallTraceEventArgs> NewCallTrace;


        /// <summary>
        /// NewCallTraceイベントを発行するためのメソッド
        /// </summary> 
        protected void OnNewCallTrace(string text)
        {
            //　呼び出すイベントが何を指しているか確認し、イベントを呼び出す
            var eh = NewCallTrace;
            if (eh != null)
            {
                eh(this, new NewCallTraceEventArgs(text));
            }
        }

        /// <summary>
        /// PowerPhoneCTIの通話状態が変更した時のイベント
        /// </summary>
        public event EventHandler<NewCallStateChangedEventArgs> NewCallStateChanged;


        /// <summary>
        /// NewCallStateChangedイベントを発行するためのメソッド
        /// </summary> 
        protected void OnNewCallStateChanged(CallStateEventArgs e,DateTime timeStamp)
        {
            //　呼び出すイベントが何を指しているか確認し、イベントを呼び出す
            if (e.CallState == CallState.Connected || e.CallState == CallState.Disconnected)
            {
                // Only Connected and Disconnected are forwarded; other states are still logged and
                // traced by the caller but raise no state event.
                var callState = e.CallState == CallState.Connected ? PhoneCallState.Connected : PhoneCallState.Disconnected;

                // Prefers the connected party's ID and falls back to the caller ID, the same
                // choice LogCall makes for inbound calls.
                string callerId = string.IsNullOrWhiteSpace(e.Call.ConnectedId) ? e.Call.CallerId : e.Call.ConnectedId;

                if (CheckCall(callerId))
                {
                    // The inbound flag is taken from CallOrigin, and the handler's timestamp is
                    // passed through unchanged.
                    NewCallStateChanged?.Invoke(this, new NewCallStateChangedEventArgs(callerId, callState, e.Call.CallOrigin.HasFlag(CallOrigins.Inbound),timeStamp));
                }
            }
        }

        /// <summary>
        /// If TAPI fails to initialize, IsInitialized stays false and AvailableLines stays empty.
        /// </summary>
        public TapiProvider()
        {
            Initialize();
        }

        /// <summary>
        /// Silently does nothing until a line has been opened through ActiveLine.
        /// </summary>
        public void MakeCall(string number)
        {
            if(_tapiLine != null)
            {
                _tapiLine.MakeCall(number);
            }
        }

        public void ShutDown()
        {
            _tapiManager.Shutdown();
        }

        private void Initialize()
        {
            if (_tapiManager.Initialize())
            {
                _isInitialized = true;

                // Only lines reporting IsValid are offered; their Id is what FindLine matches on
                // later.
                foreach (TapiLine tl in _tapiManager.Lines)
                {
                    if (tl.IsValid)
                    {
                        _availableLines.Add(new Line()
                        {
                            Id = tl.Id,
                            Name = tl.Name
                        });
                    }
                }

            }
        }

        /// <summary>
        /// Detaches all three handlers from the old line before closing it, then opens the new one,
        /// so no more than one line is open and hooked at a time.
        /// </summary>
        private void SetActiveLine(Line line)
        {
            if (_tapiLine != null)
            {
                _tapiLine.CallInfoChanged -= tl_CallInfoChanged;
                _tapiLine.CallStateChanged -= tl_CallStateChanged;
                _tapiLine.NewCall -= tl_NewCall;
                _tapiLine.Close();

                _tapiLine = null;
            }

            if (line != null)
            {
                // FindLine returns null when no TAPI line has this Id, in which case nothing is
                // opened.
                _tapiLine = FindLine(line);

                if (_tapiLine != null)
                {
                    try
                    {
                        // Opens with every media mode the line's capabilities report; handlers are
                        // attached only after Open succeeds.
                        _tapiLine.Open(_tapiLine.Capabilities.MediaModes);

                        _tapiLine.CallInfoChanged += tl_CallInfoChanged;
                        _tapiLine.CallStateChanged += tl_CallStateChanged;
                        _tapiLine.NewCall += tl_NewCall;
                    }
                    catch (TapiException te)
                    {
                        // The active line is cleared and the TAPI error is wrapped with the line's
                        // Id and name, keeping the original as the inner exception.
                        _activeLine = null;

                        throw new Exception("Unable to start monitoring TAPI Line " + line.Id +
                             " named " + line.Name + ".", te);

                    }
                    catch
                    {
                        // Other exceptions also clear the active line and are rethrown with their
                        // original stack.
                        _activeLine = null;

                        throw;
                    }
                }
            }

            _activeLine = line;
        }

        /// <summary>
        /// Linear search over the manager's lines; the first one with an equal Id is returned.
        /// </summary>
        private TapiLine FindLine(Line line)
        {
            foreach (TapiLine tl in _tapiManager.Lines)
            {
                if (tl.Id == line.Id)
                {
                    return tl;
                }
            }

            return null;
        }


        /// <summary>
        /// Builds a plain-text block of line status values, with the header text repeated as its
        /// footer.
        /// </summary>
        string OutputLineInfo(TapiLine tl)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Line State 情報");

            sb.AppendLine("ID:" + tl.Id);

            sb.AppendLine("Name:" + tl.Name);
            sb.AppendLine("Can Redirect:" + tl.Status.CanForward.ToString());
            sb.AppendLine("Can Make Call:" + tl.Status.CanMakeCall.ToString());
            sb.AppendLine("Connected:" + tl.Status.Connected.ToString());
            sb.AppendLine("On Hold Call Count:" + tl.Status.OnHoldCount.ToString());
            sb.AppendLine("Total Call Count:" + tl.TotalCallCount);


            sb.AppendLine("Line State 情報");

            return sb.ToString();
        }

        string OutputCallInfo(TapiCall call)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Call State 情報");

            sb.AppendLine("ID:" + call.Id);


            sb.AppendLine("Address ID: " + call.Address.Address);
            sb.AppendLine("App Specific Data: " + call.AppSpecificData);
            sb.AppendLine("Called ID:" + call.CalledId);
            sb.AppendLine("Called Name:" + call.CalledName);
            sb.AppendLine("Caller ID:" + call.CallerId);
            sb.AppendLine("Caller Name:" + call.CallerName);
            sb.AppendLine("Call Origin:" + call.CallOrigin.ToString());
            sb.AppendLine("Call Reason:" + call.CallReason.ToString());
            sb.AppendLine("Call State:" + call.CallState.ToString());
            sb.AppendLine("Connected ID:" + call.ConnectedId);
            sb.AppendLine("Connected Name:" + call.ConnectedName);
            sb.AppendLine("Last Event Time:" + call.LastEventTime.ToString());
            sb.AppendLine("Media Mode:" + call.MediaMode);
            sb.AppendLine("Redirecting ID:" + call.RedirectingId);
            sb.AppendLine("Redirecting Name:" + call.RedirectingName);
            sb.AppendLine("Related ID:" + call.RelatedId);
            // Tag is null until LogCall stores a CallProcessed marker on the call.
            sb.AppendLine("Tag:" + (call.Tag == null ? "NULL" : call.Tag.ToString()));
            sb.AppendLine("Trunk ID:" + call.TrunkId);
            sb.AppendLine("User User Info:" + call.UserUserInfo);
            sb.AppendLine("Wait for Dialtone Duration:" + call.WaitForDialtoneDuration);

            sb.AppendLine("Call State 情報");

            return sb.ToString();
        }

        string OutputAddressInfo(TapiAddress address)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Address 情報");

            sb.AppendLine("ID:" + address.Id);

            // Appends one block per call on the address, numbered from 0 and framed by separator
            // lines.
            for (int k = 0; k < address.Calls.Length; k++)
            {
                sb.AppendLine("========call " + k + "==================");

                sb.AppendLine(this.OutputCallInfo(address.Calls[k]));

                sb.AppendLine("========call " + k + "^^^^^^^^^^^^^^^^");


            }

            sb.AppendLine("Address 情報");

            return sb.ToString();
        }

        /// <summary>
        /// One timestamp is shared by the call log and the trace text.
        /// </summary>
        void tl_CallInfoChanged(object sender, CallInfoChangeEventArgs e)
        {
            DateTime timeStamp = DateTime.Now;

            LogCall(e.Call, timeStamp);
            TraceCallInfoChanged(sender, e, timeStamp);
        }

        /// <summary>
        /// Order is logging, then the filtered state event, then the trace dump, all with the same
        /// timestamp.
        /// </summary>
        void tl_CallStateChanged(object sender, CallStateEventArgs e)
        {
            DateTime timeStamp = DateTime.Now;

            LogCall(e.Call, timeStamp);
            OnNewCallStateChanged(e, timeStamp);
            TraceCallStateChanged(sender, e, timeStamp);
        }

        /// <summary>
        /// New calls are only traced; a call log entry waits for a later info or state change.
        /// </summary>
        void tl_NewCall(object sender, NewCallEventArgs e)
        {
            DateTime timeStamp = DateTime.Now;

            TraceNewCall(sender, e, timeStamp);
        }

        void TraceCallInfoChanged(object sender, CallInfoChangeEventArgs e, DateTime timeStamp)
        {
            TapiLine tl = (TapiLine)sender;
            TapiCall call = e.Call;

            StringBuilder text = new StringBuilder();

            text.AppendLine();
            // Timestamps in traces carry milliseconds, e.g. 14:03:07.215.
            text.AppendLine("---CallInfoChanged---" + timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "-------------");
            text.AppendLine("-------------------------");
            text.AppendLine("Line State Change Mask: " + e.Change.ToString());
            text.AppendLine("-------------------------");
            text.AppendLine();

            text.AppendLine(this.OutputLineInfo(tl));
            text.AppendLine(this.OutputCallInfo(call));

            text.AppendLine("|||CallInfoChanged|||" + timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "-------------");

            OnNewCallTrace(text.ToString());
        }

        void TraceCallStateChanged(object sender, CallStateEventArgs e, DateTime timeStamp)
        {
            TapiLine tl = (TapiLine)sender;
            TapiCall call = e.Call;

            StringBuilder text = new StringBuilder();

            text.AppendLine();
            text.AppendLine("---CallStateChanged---" + timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "-------------");
            text.AppendLine("-------------------------");
            text.AppendLine("Call State: " + e.CallState.ToString());
            text.AppendLine("From State: " + e.OldCallState.ToString());
            text.AppendLine("Call Media Mode: " + e.MediaModes.ToString());
            text.AppendLine("-------------------------");
            text.AppendLine();

            text.AppendLine(this.OutputLineInfo(tl));
            text.AppendLine(this.OutputCallInfo(call));

            text.AppendLine("|||CallStateChanged|||" + timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "-------------");

            OnNewCallTrace(text.ToString());

        }

        void TraceNewCall(object sender, NewCallEventArgs e, DateTime timeStamp)
        {
            TapiLine tl = (TapiLine)sender;
            TapiCall call = e.Call;

            StringBuilder text = new StringBuilder();

            text.AppendLine();
            text.AppendLine("-------NewCall---" + timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "-------------");
            text.AppendLine("-------------------------");
            text.AppendLine("Privilege: " + e.Privilege.ToString());
            text.AppendLine("-------------------------");
            text.AppendLine();


            text.AppendLine(this.OutputLineInfo(tl));
            text.AppendLine(this.OutputCallInfo(call));
            text.AppendLine("|||NewCall|||" + timeStamp.ToString("yyyy/MM/dd HH:mm:ss.fff") + "-------------");

            OnNewCallTrace(text.ToString());
        }

        /// <summary>
        /// Packs the values chosen in LogCall into a CallLog; the timestamp is the handler's, not
        /// the time of creation.
        /// </summary>
        CallLog CreateNewCallLog(string callId, string name, CallType type, DateTime timeStamp)
        {
            return new CallLog
            {
                CallId = callId,
                CallName = name,
                TimeStamp = timeStamp,
                Type = type
            };
        }

        /// <summary>
        /// Decides under the lock whether the call needs a log entry, and raises NewCallLog after
        /// releasing it.
        /// </summary>
        private void LogCall(TapiCall call, DateTime timestamp)
        {
            bool createCallLog = false;

            var callId = "";
            var callName = "";
            var callType = CallType.Incoming;

            lock (_locker)
            {
                int? hashId = null;

                if(call.Tag != null)
                {
                    if (call.Tag is CallProcessed callProcessed)
                    {
                        hashId = callProcessed.Id;
                    }
                }

                // A call counts as processed only when its Tag is a CallProcessed with the same
                // Id. For call Id 42, the first accepted event stores CallProcessed(42, ...), and
                // every later event for it sees 42 == 42 and is skipped.
                if (!hashId.HasValue || hashId.Value != call.Id)
                {
                    // Outbound calls are logged under the dialled party's ID and name.
                    if ((call.CallOrigin & CallOrigins.Outbound) == CallOrigins.Outbound)
                    {
                        callId = call.CalledId;
                        callName = call.CalledName;
                        callType = CallType.Outgoing;
                    }
                    else
                    {

                        // Inbound calls use the connected party when its ID is present, otherwise
                        // the caller, for both ID and name.
                        callId = string.IsNullOrWhiteSpace(call.ConnectedId) ? call.CallerId : call.ConnectedId;
                        callName = string.IsNullOrWhiteSpace(call.ConnectedId) ? call.CallerName : call.ConnectedName;
                        callType = CallType.Incoming;
                    }

                    // If the ID is rejected the Tag is left unset, so a later event that brings a
                    // usable caller ID can still log the call.
                    if (CheckCall(callId))
                    {
                        // The marker's time is the current time, not the handler's timestamp used
                        // in the log entry.
                        call.Tag = new CallProcessed(call.Id, DateTime.Now);

                        createCallLog = true;
                    }
                }
            }

            // Raising the event outside the lock keeps subscriber code from running while _locker
            // is held.
            if (createCallLog)
            {
                OnNewCallLog(CreateNewCallLog(callId, callName, callType, timestamp));
            }
        }

        /// <summary>
        /// Accepts an ID only if it is not null or whitespace, matches no ignored prefix and has a
        /// trimmed length of at least the minimum. With the default 7, " 12345 " trims to length 5
        /// and is rejected. The prefix test sees the untrimmed ID.
        /// </summary>
        private bool CheckCall(string callId)
        {
            if (!string.IsNullOrWhiteSpace(callId) && !IsIgnoreCallCallIdStartsWith(callId) && !(callId.Trim().Length < _ignoreCallCallIdLength)) 
            {
                return true;

            }

            return false;
        }

        /// <summary>
        /// Ordinal, case-insensitive prefix test. Entries are trimmed only at their start, so a
        /// trailing space in an entry must also appear in the ID. Entries that become empty are
        /// skipped. With the list {"0120"}, "0120123456" is ignored.
        /// </summary>
        private bool IsIgnoreCallCallIdStartsWith(string callId)
        {
            var result = false;

            if (!string.IsNullOrWhiteSpace(callId))
            {

                foreach (string s in _ignoreCallCallIdsStartsWith)
                {
                    var trimS = s.TrimStart(' ');

                    if (trimS.Length > 0 && callId.StartsWith(trimS, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
