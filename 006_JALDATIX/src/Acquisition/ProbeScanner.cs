/*
 * Discovers probes on a port by repeating one command and, whenever the reply passes the collision
 * check, reading the type, firmware version and serial number at the next address and handing them
 * to the factory. Addresses run from 161 to 175, so at most 15 probes are returned. Progress
 * messages and raw replies go to the broadcast.
 */
using System;
using System.Collections.Generic;
using App.Resources;

namespace Acquisition
{
    internal class ProbeScanner
    {
        private JALDATIX.Broadcast broadcast;
        private JALDATIX.Factory factory;

        /// <summary>
        /// Without a broadcast, WriteToLog discards every message.
        /// </summary>
        public ProbeScanner()
        {
            factory = new JALDATIX.Factory();
        }

        public ProbeScanner(JALDATIX.Broadcast broadcast)
        {
            this.broadcast = broadcast;

            factory = new JALDATIX.Factory(broadcast);
        }

        private void WriteToLog(string logString)
        {
            if (broadcast != null)
            {
                broadcast.RaiseSimpleMessage(logString);
            }
        }
        internal System.Collections.Generic.List<JALDATIX.Probe> ScanProbes(JALDATIX.CKPort CKPort)
        {
            var probeList = new System.Collections.Generic.List<JALDATIX.Probe>();

            // Five replies in a row without a collision end the scan; each detected probe restores
            // the count to five.
            int reTry = 5;
            byte address = 161;

            byte[] rec;
            while (reTry > 0 && address <= 175)
            {
                WriteToLog(ResourceStrings.Text047());
                WriteToLog(ResourceStrings.Text048());

                rec = CKPort.DoCommand(5, new byte[] { 160 });
                WriteToLog(JALDATIX.Util.BufferToString(rec));

                // A timeout ends the scan at once and returns the probes found so far.
                if (CKPort.isLastCommandTimedOut)
                {
                    WriteToLog(ResourceStrings.Text049());
                    break;
                }

                bool collision = JALDATIX.Util.CollisionCheck(rec[1], rec[2], rec[3], rec[4]);
                WriteToLog(String.Format(ResourceStrings.Text050(), collision));

                if (!collision)
                {
                    WriteToLog(ResourceStrings.Text051());
                    reTry--;
                }
                else
                {
                    reTry = 5;

                    WriteToLog(String.Format(ResourceStrings.Text052(), address));

                    rec = CKPort.DoCommand(3, new byte[] { address });
                    WriteToLog(JALDATIX.Util.BufferToString(rec));

                    var probeType = rec[1];
                    string version = JALDATIX.Util.VersionByteToString(rec[2]);
                    WriteToLog(String.Format(ResourceStrings.Text053(), address.ToString(ResourceStrings.Text054()), probeType, version));

                    rec = CKPort.DoCommand(5, new byte[] { 185 });
                    WriteToLog(JALDATIX.Util.BufferToString(rec));

                    var sernr = JALDATIX.Util.FullSerialNumber(rec);
                    WriteToLog(String.Format(ResourceStrings.Text055(), sernr));

                    JALDATIX.Probe myProbe = factory.CreateProbe(CKPort, probeType, sernr, version, address);
                    if (myProbe != null)
                        probeList.Add(myProbe);

                    // The address advances even when the factory returns null for this probe type,
                    // so that address is not used again.
                    address++;
                    WriteToLog(ResourceStrings.Text047());
                }
            }

            return probeList;
        }
    }
}
