/*
 * Tests the TAPI provider end to end: each test builds a provider through CtiProviderCreator over
 * the devices named in TAPI_LINES, records its call logs, state changes and traces, then drives
 * calls through a second TapiManager that gets the same TapiLine objects. Since those devices are
 * shared by the whole process, tests run one at a time and Dispose shuts each provider down. A
 * line raises events only while open, so tests set ActiveLine before offering calls.
 */
using JulMar.Atapi;
using PowerPhoneCti;
using PowerPhoneTapi;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// the stand-in's line devices belong to the process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerPhone.Tests
{
    // Each test loads the provider as the PowerPhone program does and plays the phone system
    // through a TapiManager of its own on the same lines.
    public class TapiProviderTests : IDisposable
    {
        readonly ICtiProvider _provider;
        readonly TapiLine _line1;
        readonly TapiLine _line2;
        /// <summary>
        /// Each log or state event adds one entry here and one to _times, so the two lists stay
        /// index-aligned.
        /// </summary>
        readonly List<string> _reported = new List<string>();
        readonly List<DateTime> _times = new List<DateTime>();
        readonly List<string> _traces = new List<string>();

        public TapiProviderTests()
        {
            // Device 3 has no name, so it is listed but invalid; tests expect it to be left out of
            // AvailableLines and to fail when opened.
            Environment.SetEnvironmentVariable("TAPI_LINES", "1=Extension 101;2=Extension 102;3=");

            _provider = CtiProviderCreator.Create("tapi");
            _provider.NewCallLog += (sender, e) =>
            {
                _reported.Add("log " + e.CallLog.Type + " " + e.CallLog.CallId + " " + e.CallLog.CallName);
                _times.Add(e.CallLog.TimeStamp);
            };
            _provider.NewCallStateChanged += (sender, e) =>
            {
                _reported.Add("state " + e.CallId + " " + e.CallState + (e.IsIncomingCallDirection ? " in" : " out"));
                _times.Add(e.TimeStamp);
            };
            _provider.NewCallTrace += (sender, e) => _traces.Add(e.Text);

            // Offer and MakeCall on these lines reach the provider's handlers, because both
            // managers hold the same objects for ids 1 and 2.
            TapiManager phoneSystem = new TapiManager("PhoneSystem");
            phoneSystem.Initialize();
            _line1 = phoneSystem.Lines[0];
            _line2 = phoneSystem.Lines[1];
        }

        public void Dispose()
        {
            // Without this, handlers from one test could keep firing in the next, since the lines
            // outlive each test.
            _provider.ShutDown();
        }

        [Fact]
        public void CreateLoadsTheInitializedTapiProviderWithTheValidLines()
        {
            Assert.IsType<TapiProvider>(_provider);
            Assert.True(_provider.IsInitialized);
            Assert.Equal(new[] { "1 Extension 101", "2 Extension 102" }, _provider.AvailableLines.Select(l => l.Id + " " + l.Name));
        }

        [Fact]
        public void IncomingCallIsLoggedOnceAndReportsConnectedThenDisconnected()
        {
            DateTime start = DateTime.Now;
            _provider.ActiveLine = _provider.AvailableLines[0];

            TapiCall call = _line1.Offer("0301234567", "Anna Berg");
            call.Answer();
            call.Drop();

            // Offer raises NewCall then Offering, Answer raises CallInfoChanged then Connected,
            // and Drop raises Disconnected then Idle; the provider is expected to report only the
            // log, Connected and Disconnected.
            Assert.Equal(new[] { "log Incoming 0301234567 Anna Berg", "state 0301234567 Connected in", "state 0301234567 Disconnected in" }, _reported);
            Assert.All(_times, time => Assert.InRange(time, start, DateTime.Now));
        }

        [Fact]
        public void MakeCallDialsOnTheWatchedLineOnly()
        {
            _provider.MakeCall("0401234567");
            // No line is watched yet, so this call is expected to report nothing.
            Assert.Empty(_reported);

            _provider.ActiveLine = _provider.AvailableLines[0];
            _provider.MakeCall("0401234567");

            // The trailing space means the logged call name is empty for an outgoing call.
            Assert.Equal(new[] { "log Outgoing 0401234567 ", "state 0401234567 Connected out" }, _reported);
        }

        [Fact]
        public void TraceCarriesTheLineAndTheCallForEachEvent()
        {
            _provider.ActiveLine = _provider.AvailableLines[0];

            _line1.Offer("0301234567", "Anna Berg").Answer();

            // One trace per event the line raised: NewCall, Offering, CallInfoChanged, Connected.
            Assert.Equal(4, _traces.Count);
            Assert.Contains("-------NewCall---", _traces[0]);
            Assert.Contains("Call State: Offering", _traces[1]);
            Assert.Contains("---CallInfoChanged---", _traces[2]);
            Assert.Contains("Call State: Connected", _traces[3]);
            Assert.All(_traces, text =>
            {
                Assert.Contains("Name:Extension 101", text);
                Assert.Contains("Caller ID:0301234567", text);
            });
        }

        [Fact]
        public void ActiveLineMovesTheWatchAndShutDownEndsIt()
        {
            _provider.ActiveLine = _provider.AvailableLines[0];
            _provider.ActiveLine = _provider.AvailableLines[1];

            _line1.Offer("0301111111", "First").Drop();
            _line2.Offer("0302222222", "Second").Answer();
            _provider.ShutDown();
            _line2.Offer("0303333333", "Third");

            Assert.Equal(new[] { "log Incoming 0302222222 Second", "state 0302222222 Connected in" }, _reported);
        }

        [Fact]
        public void ActiveLineThatIsNullUnknownOrFailsToOpenWatchesNothing()
        {
            _provider.ActiveLine = _provider.AvailableLines[0];
            _provider.ActiveLine = null;
            _line1.Offer("0301234567", "Anna Berg");

            Line unknown = new Line() { Id = 9, Name = "Removed" };
            // Id 9 matches no device; the setter keeps the object even though nothing gets
            // watched.
            _provider.ActiveLine = unknown;
            Assert.Same(unknown, _provider.ActiveLine);

            // Device 3 exists but Open throws TapiException; the provider is expected to wrap it
            // and clear ActiveLine.
            Exception e = Assert.Throws<Exception>(() => _provider.ActiveLine = new Line() { Id = 3, Name = "Broken" });
            Assert.Equal("Unable to start monitoring TAPI Line 3 named Broken.", e.Message);
            Assert.IsType<TapiException>(e.InnerException);
            Assert.Null(_provider.ActiveLine);

            _line1.Offer("0307654321", "Carl Dorn");
            Assert.Empty(_reported);
            Assert.Empty(_traces);
        }

        [Fact]
        public void FiltersIgnoreShortBlankAndPrefixedNumbers()
        {
            // Worked case: 030123 is too short, null is blank, 08001234567 matches 0800, and
            // anonymous-caller matches ANONYMOUS once trimmed and compared without case; the blank
            // entry must not match everything, so 0301234567 alone is reported.
            _provider.IgnoreCallCallIdStartsWith = "0800,  ,  ANONYMOUS";
            _provider.ActiveLine = _provider.AvailableLines[0];

            foreach (string number in new[] { "030123", null, "08001234567", "anonymous-caller", "0301234567" })
            {
                TapiCall call = _line1.Offer(number, "Caller");
                call.Answer();
                call.Drop();
            }

            Assert.Equal(new[] { "log Incoming 0301234567 Caller", "state 0301234567 Connected in", "state 0301234567 Disconnected in" }, _reported);
        }
    }
}
