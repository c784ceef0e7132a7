using PowerPhoneCti;
using System;
using System.Linq;

namespace PowerPhoneExample
{
    // Does the host's part: loads the TAPI provider as the PowerPhone program does, watches the first line
    // and dials each number given on the command line.
    class Program
    {
        static void Main(string[] args)
        {
            ICtiProvider provider = CtiProviderCreator.Create("tapi");

            Console.WriteLine("Initialized: " + provider.IsInitialized);
            foreach (Line line in provider.AvailableLines)
            {
                Console.WriteLine("Line " + line.Id + ": " + line.Name);
            }

            // With no lines this is null: nothing is watched and MakeCall does nothing.
            provider.ActiveLine = provider.AvailableLines.FirstOrDefault();

            // Handlers are attached after the line opens, but nothing is dialled before this, so
            // no event is missed.
            provider.NewCallLog += (sender, e) => Console.WriteLine(
                "Call log: " + e.CallLog.Type + " " + e.CallLog.CallId + " " + e.CallLog.CallName + " " + e.CallLog.TimeStamp);
            provider.NewCallStateChanged += (sender, e) => Console.WriteLine(
                "Call state: " + e.CallId + " " + e.CallState + (e.IsIncomingCallDirection ? " incoming " : " outgoing ") + e.TimeStamp);
            provider.NewCallTrace += (sender, e) => Console.WriteLine("Trace: " + e.Text);

            foreach (string number in args)
            {
                provider.MakeCall(number);
            }

            provider.ShutDown();
        }
    }
}
