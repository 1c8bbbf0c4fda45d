using System.Collections.Generic;
using System.Linq;

namespace JALDATIX
{
    /// <summary> Provides methods for measuring cuto using Span1/2 config. </summary>
    public class CutoMeasurement
    {
        private CKPort port;
        private Broadcast broadcast;
        private Cutometer cutometer;
        private AirControl airControl;
        private AirControl.AutoMode mode;
        private byte duration;
        private int pressure;
        private int offset;
        private int threshold;

        /// <summary>
        /// Captures the probe, air-control and auto-mode settings; nothing is sent to the device
        /// until DoMeasurement runs.
        /// </summary>
        internal CutoMeasurement(CKPort port, Broadcast broadcast, Cutometer cutometer, AirControl airControl, AirControl.AutoMode mode, byte duration, int pressure, int offset, int threshold)
        {
            this.port = port;
            this.broadcast = broadcast;
            this.cutometer = cutometer;
            this.airControl = airControl;
            this.mode = mode;
            this.duration = duration;
            this.pressure = pressure;
            this.offset = offset;
            this.threshold = threshold;
        }

        private void RaiseProbeError(Probe probe, ProbeError probeError)
        {
            if (this.broadcast != null)
                this.broadcast.RaiseProbeError(probe, probeError);
        }

        /// <summary> Do cutometer measurement. See <see cref="Broadcast.CutoMeasurement"/> for getting result. </summary>
        public void DoMeasurement()
        {
            bool proceed = true;
            ProbeState ps;

            // A probe that reports an error on selection gets one ProbeError event and no
            // measurement events.
            ProbeState probeState = cutometer.SelectProbe();
            if (probeState.isError)
            {
                ProbeError probeError = cutometer.ReadError();
                RaiseProbeError(cutometer, probeError);
                return;
            }
            cutometer.SetAutoMode();
            // The baseline is the average of up to ten auto-mode readings that reported OK without
            // an error.
            int repetitions = 10; //devnote: count.
            List<double> list = new List<double>();
            for (int index = 0; index < repetitions; ++index)
            {
                ProbeMeasureValue autoModeMeasureValue = cutometer.ReadAutoModeMeasureValue();
                // A reading that is neither OK nor in error is skipped, so fewer than ten values
                // may be averaged.
                if (autoModeMeasureValue.State.isMeasurementOK && !autoModeMeasureValue.State.isError)
                    list.Add(autoModeMeasureValue.Value[0]);
                else if (autoModeMeasureValue.State.isError)
                {
                    // On a reading error auto mode is reset and the probe reselected before the
                    // error is raised and the method returns.
                    cutometer.ResetAutoMode();
                    cutometer.SelectProbe();
                    RaiseProbeError(cutometer, cutometer.ReadError());
                    return;
                }
            }
            // If no reading qualified, auto mode is reset, a Failure event is raised and the method
            // returns.
            if (list.Count == 0)
            {
                cutometer.ResetAutoMode();
                if (broadcast != null)
                    broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs() {step = CutometerMeasurementEventArgs.StepType.Failure});
                return;
            }
            // Readings arrive scaled by 1000; for example, 1500 and 2500 average to 2000 and give
            // 2.0.
            double offset = list.Average()/1000.0;
            if (broadcast != null)
                broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs(offset));

            this.airControl.SelectProbe();
            // The air control gets the offset passed to the constructor, not the baseline averaged
            // above.
            this.airControl.SetAutoMode(this.mode, this.duration, this.pressure, this.offset, this.threshold);

            bool run = true;
            Queue<byte> queue = new Queue<byte>();
            // This loop has no timeout: it polls the port until an end packet arrives, so a
            // missing end packet keeps it spinning.
            while (run) {
                var readBytes = port.ReadExisting();
                if (readBytes.Length > 0)
                    Util.EnqueueRange(queue, readBytes);

                if (queue.Count > 0)
                {
                    byte header = queue.First();
                    // A progress packet is seven bytes: header, two bytes of milliseconds, a byte
                    // doubled into repeatCounter, a probe state byte and two stretch bytes.
                    if (header == 179 && queue.Count >= 7) //device dependent.
                    {
                        // The packet is consumed only once all seven bytes are buffered, so a
                        // partial packet waits for the next read.
                        List<byte> packet = Util.DequeueRange(queue, 7);
                        int millisecond = Util.IntFromTwoByte(packet[1], packet[2]);
                        int repeatCounter = packet[3]*2;
                        int stretch = Util.IntFromTwoByte(packet[5], packet[6]); //stretch value
                        // A stretch of 0xFFFF marks failure (IntFromTwoByte reads it signed, as
                        // -1). One Failure event is raised, and every later progress and End event
                        // is suppressed.
                        if ((ushort)stretch == ushort.MaxValue & proceed) {
                            proceed = false;
                            if (broadcast != null)
                                broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs() {step = CutometerMeasurementEventArgs.StepType.Failure});
                        }
                        // The stretch is scaled by 1000, so 2500 becomes 2.5.
                        double stretchedValue = stretch/1000.0;
                        ps = new ProbeState(packet[4]);

                        if (this.broadcast != null & proceed)
                            this.broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs(millisecond, repeatCounter, stretchedValue, ps, packet));
                    }
                    else if (header == 180 && queue.Count >= 2) //0xB4
                    {
                        List<byte> source = Util.DequeueRange(queue, 2);
                        // The two-byte end packet stops the loop even after a failure; only the
                        // End event is withheld.
                        run = false;
                        if (this.broadcast != null & proceed)
                            this.broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs() { step = CutometerMeasurementEventArgs.StepType.End, buffer = source });
                    }
                    else if (header != 179 && header != 180) // neither header: skipped
                        queue.Dequeue();
                }
            }
        }
    }
}
