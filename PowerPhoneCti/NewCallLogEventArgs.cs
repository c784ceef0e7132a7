/*
 * Wraps the CallLog passed with the NewCallLog event; the reference is fixed at construction.
 */
namespace PowerPhoneCti
{
    using System;

    public class NewCallLogEventArgs : EventArgs
    {
        private CallLog _CallLog;

        public NewCallLogEventArgs(CallLog callLog)
        {
            _CallLog = callLog;
        }

        public CallLog CallLog
        {
            get { return _CallLog; }
        }
    }
}
