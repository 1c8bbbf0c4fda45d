/*
 * Takes one adapter serial number from the command line and attaches console printers to the four
 * Broadcast events. It then opens that adapter through MPA, detects and lists its probes, polls
 * for about four seconds and stops. Exit code 2 means a wrong argument count and 1 that a step
 * from Open to StopPolling threw. Code 0 means success, and once the MPA exists, Close is called
 * in every case.
 */
using System;
using System.Threading;
using JALDATIX;

namespace Example
{
    /// <summary>
    /// Opens an adapter by its serial number, lists its probes, polls them for a few seconds and
    /// prints the readings, errors and sebum steps that Broadcast reports.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Any count other than exactly one, including none, prints usage before any Broadcast
            // or MPA is made.
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe ADAPTER_SERIAL_NUMBER");
                return 2;
            }
            var broadcast = new Broadcast();
            broadcast.ProbeMeasurement += (s, e) => Console.WriteLine($"measurement  {e.Probe.Name}: {string.Join(" ", e.MeasureValue.Value)}");
            broadcast.ProbeError += (s, e) => Console.WriteLine($"error        {e.Probe.Name}: {e.Error.ErrorCode} {e.Error}");
            // A sebum event may carry no value; then only the step and the tick counter out of its
            // maximum are printed, otherwise also the value's first element.
            broadcast.SebumMeasurement += (s, e) => Console.WriteLine($"sebum        {e.step} {e.tickCounter}/{e.maxTicks}" + (e.measureValue == null ? "" : ": " + e.measureValue.Value[0]));
            broadcast.CriticalMessage += (s, e) => Console.WriteLine($"critical     {e.Ex.Message}");

            var mpa = new MPA(args[0], broadcast);
            try
            {
                mpa.Open(true);
                mpa.DetectProbes();
                Console.WriteLine($"{mpa.ProbeList.Count} probe(s):");
                foreach (var probe in mpa.ProbeList)
                    Console.WriteLine("  " + probe);

                mpa.PollingInterval_ms = 500;
                mpa.StartPolling(3);
                // The main thread only waits here; what is printed meanwhile comes from the
                // handlers attached above.
                Thread.Sleep(4000);
                mpa.StopPolling();
            }
            catch (Exception ex)
            {
                Console.WriteLine("failed: " + ex.Message);
                return 1;
            }
            finally
            {
                // Runs after the normal path and after the catch alike, so Close is called even
                // when Open or detection threw.
                mpa.Close();
            }
            return 0;
        }
    }
}
