/*
 * Checks that listing adapters through the simulator leaves out adapters whose COM ports cannot be
 * opened. It writes two adapter files into a fresh temp folder, points MPA_SIMULATOR_DIR at it and
 * captures console output. It then expects an empty result list and an empty MPAs list, plus a
 * console message naming each adapter with its SIM- prefix. Afterwards it restores the console,
 * the variable and the folder.
 */
using System;
using System.IO;
using App.Resources;
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// Joins the collection so it does not run alongside other tests that set MPA_SIMULATOR_DIR.
    /// </summary>
    [Collection(SimulatedAdapterCollection.Name)]
    public class MpaManagementTests
    {
        // J10: the D2XX listing finds both adapters (ID 0x434B5532) and asks each one's COM port;
        // neither port is a serial device here, so both are left out and nothing throws.
        [Fact]
        public void GetMPAList_AdaptersWhosePortsCannotBeOpened_AreLeftOut()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "CKU2A001"), "probe 16 00000001 10\n");
            File.WriteAllText(Path.Combine(dir, "CKU2A002"), "probe 46 00000002 10\n");
            // Kept so the finally block can restore the variable for later tests.
            var old = Environment.GetEnvironmentVariable("MPA_SIMULATOR_DIR");
            Environment.SetEnvironmentVariable("MPA_SIMULATOR_DIR", dir);
            var console = Console.Out;
            var log = new StringWriter();
            // The message for each left-out adapter goes to the console, so the output is captured
            // here to be checked.
            Console.SetOut(log);
            try
            {
                var management = new MpaManagementNotification(new Broadcast());

                Assert.Empty(management.GetMPAList());
                Assert.Empty(management.MPAs);
                Assert.Contains(string.Format(ResourceStrings.Text068(), "SIM-CKU2A001"), log.ToString());
                Assert.Contains(string.Format(ResourceStrings.Text068(), "SIM-CKU2A002"), log.ToString());
            }
            finally
            {
                Console.SetOut(console);
                Environment.SetEnvironmentVariable("MPA_SIMULATOR_DIR", old);
                Directory.Delete(dir, true);
            }
        }
    }
}
