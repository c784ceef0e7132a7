/*
 * Captures one call's state change. The constructor takes the call ID, state, direction and time,
 * and each is exposed through a getter only. Every handler of the event therefore sees the same
 * fixed values.
 */
namespace PowerPhoneCti
{
    using System;

    /// <summary>
    /// used by the cti provider event NewCallStateChanged
    /// </summary>
    public class NewCallStateChangedEventArgs : EventArgs
    {
        private string _CallId;
        /// <summary>
        /// One of Connected, Disconnected or Other, the three PhoneCallState members.
        /// </summary>
        private PhoneCallState _CallState;
        /// <summary>
        /// Direction is a bool here rather than a CallType, so turning it into a CallLog.Type needs
        /// an explicit mapping.
        /// </summary>
        private bool _IsIncomingCallDirection;
        private DateTime _TimeStamp;

        public NewCallStateChangedEventArgs(string callId, PhoneCallState callState, bool isIncomingCallDirection, DateTime timeStamp)
        {
            _CallId = callId;
            _CallState = callState;
            _IsIncomingCallDirection = isIncomingCallDirection;
            _TimeStamp = timeStamp;
        }

        public string CallId
        {
            get { return _CallId; }
        }

        public PhoneCallState CallState
        {
            get { return _CallState; }
        }

        public bool IsIncomingCallDirection
        {
            get { return _IsIncomingCallDirection; }
        }

        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
        }
    }
}
