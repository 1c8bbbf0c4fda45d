using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// Tests that point MPA_SIMULATOR_DIR at their own adapter files run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class SimulatedAdapterCollection
    {
        public const string Name = "Simulated adapter";
    }

    /// <summary>
    /// Writes an adapter file (format: README.md) into a fresh temp folder, points
    /// MPA_SIMULATOR_DIR at it, opens the adapter as a host does and detects its probes; keeps
    /// what Broadcast reports.
    /// </summary>
    internal sealed class SimulatedMpa : IDisposable
    {
        private const string Serial = "SIMTEST1";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mpa-sim-" + Guid.NewGuid().ToString("N"));
        private readonly List<EventArgs> events = new List<EventArgs>();

        public JALDATIX.MPA Mpa { get; }

        /// <summary>The adapter's Broadcast, for events this helper does not keep.</summary>
        public Broadcast Broadcast { get; }

        public SimulatedMpa(IEnumerable<string> lines)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, Serial), lines);
            Environment.SetEnvironmentVariable("MPA_SIMULATOR_DIR", dir);
            var broadcast = new Broadcast();
            broadcast.ProbeMeasurement += (s, e) => Add(e);
            broadcast.ProbeError += (s, e) => Add(e);
            broadcast.SebumMeasurement += (s, e) => Add(e);
            broadcast.CriticalMessage += (s, e) => Add(e);
            Broadcast = broadcast;
            Mpa = new JALDATIX.MPA(Serial, broadcast);
            Mpa.Open(true);
            Mpa.DetectProbes();
        }

        private void Add(EventArgs e)
        {
            lock (events) events.Add(e);
        }

        private List<EventArgs> Events()
        {
            lock (events) return events.ToList();
        }

        /// <summary>
        /// Polls every 10 ms until done holds for the events so far (3 s at most), then stops.
        /// A polling failure is rethrown.
        /// </summary>
        public List<EventArgs> Poll(Func<List<EventArgs>, bool> done, int? sebumTicks = null)
        {
            Mpa.PollingInterval_ms = 10;
            if (sebumTicks.HasValue) Mpa.StartPolling(sebumTicks.Value); else Mpa.StartPolling();
            var watch = Stopwatch.StartNew();
            while (!done(Events()) && !Events().OfType<CriticalMessageEventArgs>().Any() && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(5);
            Mpa.StopPolling();
            var critical = Events().OfType<CriticalMessageEventArgs>().FirstOrDefault();
            if (critical != null) throw critical.Ex;
            return Events();
        }

        public void Dispose()
        {
            Mpa.Close();
            Directory.Delete(dir, true);
        }
    }
}
