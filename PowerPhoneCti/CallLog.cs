/*
 * Holds one call record of the kind carried by the NewCallLog event. It is a mutable bag of call
 * ID, name, direction and time stamp, filled through the setters after the parameterless
 * constructor.
 */
namespace PowerPhoneCti
{
    using System;

    public class CallLog
    {
        private string _CallId;
        private string _CallName;
        /// <summary>
        /// Until set, this holds (CallType)0, which is neither Incoming nor Outgoing because
        /// CallType has no zero member.
        /// </summary>
        private CallType _Type;
        /// <summary>
        /// Until set, this is DateTime.MinValue.
        /// </summary>
        private DateTime _TimeStamp;

        public CallLog()
        {
        }

        public string CallId
        {
            get
            {
                return _CallId;
            }
            set
            {
                _CallId = value;
            }
        }

        public string CallName
        {
            get
            {
                return _CallName;
            }
            set
            {
                _CallName = value;
            }
        }

        public CallType Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                _TimeStamp = value;
            }
        }
    }
}
