// A simulated adapter behind the FTDI stand-in: its probes and their answers come from a plain
// text file (format in README.md). One line a statement, '#' starts a comment, bytes are two hex
// digits:
//   probe <type id, decimal> <serial number, 8 hex digits> <version byte>
//   select <state byte> ...        answers to being selected, in turn, the last repeating
//   <command bytes> = <bytes> ...  answer to a command after its echo; repeated lines in turn
// Lines after a probe line belong to that probe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FTD2XX_NET
{
    internal class SimulatedAdapter
    {
        private class Probe
        {
            public byte TypeId, Version, Address;
            public uint Serial;
            public Dictionary<string, List<byte[]>> Answers = new Dictionary<string, List<byte[]>>();
            private Dictionary<string, int> turns = new Dictionary<string, int>();

            public byte[] Next(string key)
            {
                if (!Answers.TryGetValue(key, out var answers)) return null;
                turns.TryGetValue(key, out int turn);
                turns[key] = turn + 1;
                return answers[Math.Min(turn, answers.Count - 1)];
            }
        }

        private readonly List<Probe> probes = new List<Probe>();
        private Probe selected;
        private byte lastCommand;

        public string SerialNumber { get; }

        /// <summary>Bytes sent by the adapter and not read yet.</summary>
        public Queue<byte> Received { get; } = new Queue<byte>();

        private static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("MPA_SIMULATOR_DIR");
                return string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir;
            }
        }

        /// <summary>The adapters: files without an extension, their names being serial numbers.</summary>
        public static string[] List()
        {
            if (!Directory.Exists(Folder)) return new string[0];
            return Directory.GetFiles(Folder).Select(Path.GetFileName).Where(n => !n.Contains('.')).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public SimulatedAdapter(string serialNumber)
        {
            SerialNumber = serialNumber;
            Probe probe = null;
            foreach (var raw in File.ReadAllLines(Path.Combine(Folder, serialNumber)))
            {
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "probe")
                {
                    probe = new Probe { TypeId = byte.Parse(words[1]), Serial = Convert.ToUInt32(words[2], 16), Version = Hex(words[3]) };
                    probes.Add(probe);
                }
                else if (words[0] == "select")
                {
                    foreach (var b in words.Skip(1)) Add(probe, "select", new[] { Hex(b) });
                }
                else
                {
                    var parts = line.Split('=');
                    Add(probe, Key(parts[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Hex)), parts[1].Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Hex).ToArray());
                }
            }
        }

        private static byte Hex(string s) => Convert.ToByte(s, 16);

        private static string Key(IEnumerable<byte> command) => string.Join(" ", command.Select(b => b.ToString("X2")));

        private static void Add(Probe probe, string key, byte[] answer)
        {
            if (!probe.Answers.ContainsKey(key)) probe.Answers[key] = new List<byte[]>();
            probe.Answers[key].Add(answer);
        }

        /// <summary>
        /// Handles one command from the host and queues the adapter's answer, if it has one.
        /// </summary>
        public void Send(byte[] command)
        {
            byte first = command[0];
            var waiting = probes.FirstOrDefault(p => p.Address == 0);
            var addressed = probes.FirstOrDefault(p => p.Address == first);
            byte previous = lastCommand;
            lastCommand = first;
            if (command.Length == 1 && first == 0xA0)
            {
                // Collision pattern: each byte followed by its complement.
                if (waiting != null) Queue(new byte[] { 0xA0, 0x5A, 0xA5, 0x0F, 0xF0 });
            }
            else if (command.Length == 1 && addressed != null)
            {
                selected = addressed;
                var state = selected.Next("select");
                if (state != null) Queue(new[] { first, state[0] });
            }
            else if (command.Length == 1 && first >= 0xA1 && first <= 0xAF && previous == 0xA0 && waiting != null)
            {
                waiting.Address = first;
                selected = waiting;
                Queue(new[] { first, waiting.TypeId, waiting.Version });
            }
            else if (command.Length == 1 && first == 0xB9 && selected != null)
            {
                var s = selected.Serial;
                Queue(new byte[] { 0xB9, (byte)s, (byte)(s >> 8), (byte)(s >> 16), (byte)(s >> 24) });
            }
            else if (selected != null)
            {
                var answer = selected.Next(Key(command));
                if (answer != null) Queue(command.Concat(answer).ToArray());
            }
        }

        private void Queue(byte[] bytes)
        {
            foreach (var b in bytes) Received.Enqueue(b);
        }
    }
}
