/*
 * Polls the connected probes once per Execute call and turns their states into broadcast events. A
 * sebum measurement spans many calls: while it runs, each call only advances its tick counter or
 * ends it, and no other probe is selected. Otherwise each simple probe is read, and a cutometer
 * measurement is started only when both a cutometer and an air control were found.
 */
using System.Collections.Generic;
using System.Linq;

namespace Acquisition
{
    internal class ProbeMeasurementRunner : IWorkItem
    {
        private JALDATIX.CKPort port;
        private JALDATIX.Broadcast broadcast;
        private List<JALDATIX.ISimpleProbe> simpleProbes;
        private JALDATIX.Cutometer cutometer;
        private JALDATIX.AirControl airControl;
        /// <summary>
        /// True only when the constructor found both a cutometer and an air control;
        /// MeasureCutometer does nothing otherwise.
        /// </summary>
        private bool cutoMeasurementAvailable;
        private JALDATIX.Sebumeter sebumeter;
        /// <summary>
        /// Set once the sebumeter timer has started and cleared at End; while it is set, Execute
        /// polls no other probe.
        /// </summary>
        private bool sebumMeasurementRunning;
        /// <summary>
        /// Timer ticks seen in the current sebum measurement; reset to 0 at Start and again at End.
        /// </summary>
        private int sebumTickCounter;
        /// <summary>
        /// This is counted in timer ticks, not in time units; the constructor replaces it with
        /// sebumTicks or 10.
        /// </summary>
        private int sebumMaxTicks = 10;

        /// <summary>
        /// Only the first Cutometer, AirControl and Sebumeter in probes are used, while every
        /// ISimpleProbe is kept; a null sebumTicks falls back to 10 ticks.
        /// </summary>
        public ProbeMeasurementRunner(JALDATIX.CKPort CKPort, JALDATIX.Broadcast broadcast, IReadOnlyList<JALDATIX.Probe> probes, int? sebumTicks)
        {
            this.broadcast = broadcast;
            port = CKPort;
            cutometer = probes.OfType<JALDATIX.Cutometer>().FirstOrDefault();
            airControl = probes.OfType<JALDATIX.AirControl>().FirstOrDefault();
            cutoMeasurementAvailable = cutometer != null && airControl != null;
            sebumeter = probes.OfType<JALDATIX.Sebumeter>().FirstOrDefault();
            simpleProbes = probes.OfType<JALDATIX.ISimpleProbe>().ToList();
            sebumMaxTicks = sebumTicks.HasValue ? sebumTicks.Value : 10;
        }

        private void ReportProbeError(JALDATIX.Probe probe, JALDATIX.ProbeError error)
        {
            if (broadcast != null)
                broadcast.RaiseProbeError(probe, error);
        }

        public void Execute()
        {
            // Sebum goes first so that a running sebum measurement can stop this call before any
            // other probe is selected.
            MeasureSebum();
            if (sebumMeasurementRunning)
                return;
            MeasureSimpleProbes();
            MeasureCutometer();
        }

        private void MeasureSimpleProbes()
        {
            foreach (JALDATIX.ISimpleProbe simpleProbe in simpleProbes)
            {
                JALDATIX.ProbeState state = simpleProbe.SelectProbe();
                if (state.isError)
                {
                    ReportProbeError(simpleProbe.Probe, simpleProbe.ReadError());
                }
                else if (state.isPosChangeReedswitch || simpleProbe.ContinousMeasurement)
                {
                    // A value is read only after a reed switch change or in continuous mode; an
                    // error flagged in the read value is reported in place of the measurement.
                    JALDATIX.ProbeMeasureValue measureValue = simpleProbe.ReadMeasureValue();
                    if (measureValue.State.isError)
                        ReportProbeError(simpleProbe.Probe, simpleProbe.ReadError());
                    else
                        broadcast.RaiseProbeMeasurement(simpleProbe.Probe, measureValue);
                }
            }
        }

        private void MeasureCutometer()
        {
            if (!cutoMeasurementAvailable)
                return;

            JALDATIX.ProbeState state = cutometer.SelectProbe();
            if (state.isError)
            {
                ReportProbeError(cutometer, cutometer.ReadError());
            }
            else if (state.isPosChangeReedswitch)
            {
                // A new measurement object is built on each reed switch change, with a fixed air
                // control mode and fixed numeric parameters.
                JALDATIX.CutoMeasurement measurement = new JALDATIX.CutoMeasurement(port, broadcast, cutometer, airControl, JALDATIX.AirControl.AutoMode.M1_MiddleBottom, 1, 400, 3000, 3000);
                measurement.DoMeasurement();
            }
        }

        private void MeasureSebum()
        {
            if (sebumeter == null)
                return;

            JALDATIX.ProbeState state = sebumeter.SelectProbe();
            if (state.isError)
            {
                ReportProbeError(sebumeter, sebumeter.ReadError());
            }
            else if (state.isPosChangeReedswitch && !sebumMeasurementRunning)
            {
                // A reed switch change while idle starts a measurement. The counter is cleared
                // first so Start reports 0 ticks, and running is set only if StartTimer returned
                // no error.
                sebumTickCounter = 0;
                state = sebumeter.StartTimer();
                if (state.isError)
                {
                    ReportProbeError(sebumeter, sebumeter.ReadError());
                }
                else
                {
                    sebumMeasurementRunning = true;
                    if (broadcast != null)
                        broadcast.RaiseSebumMeasurement(new JALDATIX.SebumMeasurementEventArgs { Probe = sebumeter, step = JALDATIX.SebumMeasurementEventArgs.StepType.Start, tickCounter = sebumTickCounter, maxTicks = sebumMaxTicks });
                }
            }
            else if ((state.isPosChangeReedswitch && sebumMeasurementRunning) || sebumTickCounter == sebumMaxTicks)
            {
                // Ending is checked before the timer flag. With 10 max ticks, ten flagged calls
                // raise Tick 1 to 10 and the next call raises End. The counter is reset before the
                // End event, so End reports 0 ticks.
                sebumMeasurementRunning = false;
                sebumTickCounter = 0;
                JALDATIX.ProbeMeasureValue measureValue = sebumeter.ReadMeasureValue();
                if (broadcast != null)
                    broadcast.RaiseSebumMeasurement(new JALDATIX.SebumMeasurementEventArgs { Probe = sebumeter, step = JALDATIX.SebumMeasurementEventArgs.StepType.End, tickCounter = sebumTickCounter, maxTicks = sebumMaxTicks, measureValue = measureValue });
            }
            else if (state.isSebumTimerFlag)
            {
                sebumTickCounter++;
                if (broadcast != null)
                    broadcast.RaiseSebumMeasurement(new JALDATIX.SebumMeasurementEventArgs { Probe = sebumeter, step = JALDATIX.SebumMeasurementEventArgs.StepType.Tick, tickCounter = sebumTickCounter, maxTicks = sebumMaxTicks });
            }
        }
    }
}
