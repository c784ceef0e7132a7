// Stand-in for the ATAPI library (JulMar.Atapi) and for the phone system behind Windows TAPI.
// Neither can be had here: ATAPI is served by no package registry, and TAPI with its phone system
// is Windows-only. It holds only the members that PowerPhoneTapi uses, plus the phone system's side
// (TapiLine.Offer, TapiCall.Answer, TapiCall.Drop) with which a test or a try plays the caller.
//
// The line devices come from the environment variable TAPI_LINES, read by TapiManager.Initialize:
// "id=name" pairs separated by ';', e.g. "1=Extension 101;2=Extension 102". An entry without a name
// is a device that TAPI lists but that is not valid and cannot be opened. The devices belong to the
// process: every TapiManager lists the same TapiLine object for an id. Events are raised only while
// the line is open, with the line as sender. The stand-in has no far end: an outbound call is answered
// at once.
using System;
using System.Collections.Generic;

namespace JulMar.Atapi
{
    public enum CallState
    {
        Idle,
        Offering,
        Dialing,
        Connected,
        Disconnected,
    }

    [Flags]
    public enum CallOrigins
    {
        Outbound = 1,
        Inbound = 2,
    }

    [Flags]
    public enum MediaModes
    {
        InteractiveVoice = 1,
    }

    public enum CallReason
    {
        Direct,
    }

    public enum Privilege
    {
        Owner,
    }

    [Flags]
    public enum CallInfoChangeTypes
    {
        ConnectedId = 1,
    }

    public class TapiException : Exception
    {
        public TapiException(string message) : base(message)
        {
        }
    }

    public class TapiManager
    {
        static readonly Dictionary<int, TapiLine> _devices = new Dictionary<int, TapiLine>();

        TapiLine[] _lines = new TapiLine[0];

        public TapiManager(string appName)
        {
        }

        public TapiLine[] Lines
        {
            get { return _lines; }
        }

        public bool Initialize()
        {
            List<TapiLine> lines = new List<TapiLine>();
            string config = Environment.GetEnvironmentVariable("TAPI_LINES") ?? "";

            lock (_devices)
            {
                foreach (string entry in config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] pair = entry.Split(new char[] { '=' }, 2);
                    int id = int.Parse(pair[0].Trim());
                    TapiLine line;

                    if (!_devices.TryGetValue(id, out line))
                    {
                        line = new TapiLine(id, pair.Length > 1 ? pair[1] : "");
                        _devices.Add(id, line);
                    }
                    lines.Add(line);
                }
            }

            _lines = lines.ToArray();
            // Always true in this stub. ATAPI returns false when TAPI cannot be initialized, so
            // the provider's failure path never runs here.
            return true;
        }

        // closes the lines that are open and detaches their event handlers
        public void Shutdown()
        {
            foreach (TapiLine line in _lines)
            {
                line.Shutdown();
            }
        }
    }

    public class LineCapabilities
    {
        /// <summary>
        /// Fixed in this stub. ATAPI reports the media modes the device itself supports.
        /// </summary>
        public MediaModes MediaModes
        {
            get { return MediaModes.InteractiveVoice; }
        }
    }

    public class LineStatus
    {
        readonly TapiLine _line;

        internal LineStatus(TapiLine line)
        {
            _line = line;
        }

        // the stand-in neither forwards nor holds calls
        public bool CanForward
        {
            get { return false; }
        }

        public bool CanMakeCall
        {
            get { return _line.IsOpen; }
        }

        public bool Connected
        {
            get { return _line.IsValid; }
        }

        public int OnHoldCount
        {
            get { return 0; }
        }
    }

    public class TapiLine
    {
        readonly TapiAddress _address;

        internal TapiLine(int id, string name)
        {
            Id = id;
            Name = name;
            _address = new TapiAddress(id.ToString());
        }

        public event EventHandler<NewCallEventArgs> NewCall;
        public event EventHandler<CallStateEventArgs> CallStateChanged;
        public event EventHandler<CallInfoChangeEventArgs> CallInfoChanged;

        public int Id { get; private set; }

        public string Name { get; private set; }

        public bool IsValid
        {
            get { return Name.Length > 0; }
        }

        internal bool IsOpen { get; private set; }

        public LineCapabilities Capabilities
        {
            get { return new LineCapabilities(); }
        }

        public LineStatus Status
        {
            get { return new LineStatus(this); }
        }

        public int TotalCallCount
        {
            get { return _address.Calls.Length; }
        }

        public void Open(MediaModes mediaModes)
        {
            if (!IsValid)
            {
                throw new TapiException("Line " + Id + " is not a valid line device.");
            }
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        internal void Shutdown()
        {
            Close();
            NewCall = null;
            CallStateChanged = null;
            CallInfoChanged = null;
        }

        public TapiCall MakeCall(string number)
        {
            if (!IsOpen)
            {
                throw new TapiException("Line " + Id + " is not open.");
            }

            TapiCall call = Place(CallOrigins.Outbound, _address.Address, Name, number, null, CallState.Dialing);
            Connect(call, number, number);
            return call;
        }

        // the phone system offers an inbound call to this line
        public TapiCall Offer(string callerId, string callerName)
        {
            return Place(CallOrigins.Inbound, callerId, callerName, _address.Address, Name, CallState.Offering);
        }

        TapiCall Place(CallOrigins origin, string callerId, string callerName, string calledId, string calledName, CallState state)
        {
            TapiCall call = new TapiCall(this, _address, origin, callerId, callerName, calledId, calledName);
            _address.ActiveCalls.Add(call);
            Raise(NewCall, call, new NewCallEventArgs(call, Privilege.Owner));
            ChangeState(call, state);
            return call;
        }

        internal void Connect(TapiCall call, string connectedId, string connectedName)
        {
            call.ConnectedId = connectedId;
            call.ConnectedName = connectedName;
            Raise(CallInfoChanged, call, new CallInfoChangeEventArgs(call, CallInfoChangeTypes.ConnectedId));
            ChangeState(call, CallState.Connected);
        }

        internal void ChangeState(TapiCall call, CallState state)
        {
            CallState oldState = call.CallState;
            call.CallState = state;

            if (state == CallState.Idle)
            {
                _address.ActiveCalls.Remove(call);
            }
            Raise(CallStateChanged, call, new CallStateEventArgs(call, state, oldState, call.MediaMode));
        }

        void Raise<T>(EventHandler<T> handler, TapiCall call, T e) where T : EventArgs
        {
            call.LastEventTime = DateTime.Now;

            if (IsOpen && handler != null)
            {
                handler(this, e);
            }
        }
    }

    // the one address of a line, with the calls on it that are not idle
    public class TapiAddress
    {
        internal readonly List<TapiCall> ActiveCalls = new List<TapiCall>();

        internal TapiAddress(string address)
        {
            Address = address;
        }

        public int Id
        {
            get { return 0; }
        }

        public string Address { get; private set; }

        public TapiCall[] Calls
        {
            get { return ActiveCalls.ToArray(); }
        }
    }

    public class TapiCall
    {
        static int _lastId;

        readonly TapiLine _line;

        internal TapiCall(TapiLine line, TapiAddress address, CallOrigins origin, string callerId, string callerName, string calledId, string calledName)
        {
            _line = line;
            Id = ++_lastId;
            Address = address;
            CallOrigin = origin;
            CallerId = callerId;
            CallerName = callerName;
            CalledId = calledId;
            CalledName = calledName;
        }

        public int Id { get; private set; }
        public TapiAddress Address { get; private set; }
        public int AppSpecificData { get; private set; }
        public string CalledId { get; private set; }
        public string CalledName { get; private set; }
        public string CallerId { get; private set; }
        public string CallerName { get; private set; }
        public CallOrigins CallOrigin { get; private set; }
        public CallReason CallReason { get; private set; }
        public CallState CallState { get; internal set; }
        public string ConnectedId { get; internal set; }
        public string ConnectedName { get; internal set; }
        public DateTime LastEventTime { get; internal set; }
        public MediaModes MediaMode { get { return MediaModes.InteractiveVoice; } }
        public string RedirectingId { get; private set; }
        public string RedirectingName { get; private set; }
        public int RelatedId { get; private set; }
        public object Tag { get; set; }
        public int TrunkId { get; private set; }
        public string UserUserInfo { get; private set; }
        public int WaitForDialtoneDuration { get; private set; }

        // the phone system's side: the called party answers an offered call
        public void Answer()
        {
            _line.Connect(this, CallerId, CallerName);
        }

        // the phone system's side: either party hangs up
        public void Drop()
        {
            _line.ChangeState(this, CallState.Disconnected);
            _line.ChangeState(this, CallState.Idle);
        }
    }

    public class NewCallEventArgs : EventArgs
    {
        internal NewCallEventArgs(TapiCall call, Privilege privilege)
        {
            Call = call;
            Privilege = privilege;
        }

        public TapiCall Call { get; private set; }
        public Privilege Privilege { get; private set; }
    }

    public class CallStateEventArgs : EventArgs
    {
        internal CallStateEventArgs(TapiCall call, CallState callState, CallState oldCallState, MediaModes mediaModes)
        {
            Call = call;
            CallState = callState;
            OldCallState = oldCallState;
            MediaModes = mediaModes;
        }

        public TapiCall Call { get; private set; }
        public CallState CallState { get; private set; }
        public CallState OldCallState { get; private set; }
        public MediaModes MediaModes { get; private set; }
    }

    public class CallInfoChangeEventArgs : EventArgs
    {
        internal CallInfoChangeEventArgs(TapiCall call, CallInfoChangeTypes change)
        {
            Call = call;
            Change = change;
        }

        public TapiCall Call { get; private set; }
        public CallInfoChangeTypes Change { get; private set; }
    }
}
