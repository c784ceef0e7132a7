namespace PowerPhoneCti
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Other covers every state that is neither connected nor disconnected.
    /// </summary>
    public enum PhoneCallState
    {
        Connected,
        Disconnected,
        Other,
    }

    /// <summary>
    /// Implementations are built by CtiProviderCreator from configured names, so each needs a
    /// public parameterless constructor.
    /// </summary>
    public interface ICtiProvider
    {
        // Event NewCallLog occurs when a call is connected or an incoming call is answered
        event EventHandler<NewCallLogEventArgs> NewCallLog;

        // Event NewCallTrace delivers trace text
        event EventHandler<NewCallTraceEventArgs> NewCallTrace;

        /// <summary>
        /// Handlers get the call id, state, direction and time in NewCallStateChangedEventArgs.
        /// </summary>
        event EventHandler<NewCallStateChangedEventArgs> NewCallStateChanged;

        // indicate if the interface is initialized correctly
        bool IsInitialized { get; }

        int IgnoreCallCallIdLength { get; set; }
        string IgnoreCallCallIdStartsWith { get; set; }

        // gets or sets the current active line
        Line ActiveLine { get; set; }

        // gets all available lines (TAPI lines or lync account phone numbers)
        List<Line> AvailableLines { get; }

        // builds a connection to the given destination number
        void MakeCall(string number);

        // cleanup and shut down the cti provider interface
        void ShutDown();
    }
}
