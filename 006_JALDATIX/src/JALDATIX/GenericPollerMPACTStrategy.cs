/*
 * Runs one polling pass over an MPA's probes each time Execute is called, and reports results and
 * errors through the Broadcast object. A pass polls the sebumeter and then the meibometer, and
 * goes no further while either has a timed run open. Otherwise it services each cutometer, which
 * may run a whole blocking air-box auto-mode cycle, and then each simple probe in list order.
 * Per-probe request flags are consumed here, and state such as the last reed-switch state carries
 * from one pass to the next. Any exception inside a pass ends polling: open measurements are
 * ended, the MPA is closed and a DevicePollingStoppedException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Linq;
using Acquisition;
using App.Resources;

namespace JALDATIX
{
    public class GenericPollerMPACTStrategy : IWorkItem
    {
        /// <summary>
        /// Fires every 200 ms once SetDualMeasuring starts it. Its handler reads the active
        /// cutometer's offset sensor and discards the value.
        /// </summary>
        private System.Timers.Timer timerCutDual;

        private CKPort ckPort;
        private Broadcast broadcast;

        private List<ISimpleProbe> simpleProbes;
        private bool isSebumMeasurement = false;
        private int currentSebumTicker;
        /// <summary>
        /// Number of consecutive identical air-box reads, after the first, that SetAirPressureToBox
        /// treats as a settled pressure while the pressure is falling.
        /// </summary>
        private readonly int MIN_STABLE_PRESSURE_DIFFERENCE_COUNT = 10;
        /// <summary>
        /// Highest meibometer raw reading of the current timed run. It is reset to -999 at each
        /// start so the first tick's value replaces it, and it is sent as the End result.
        /// </summary>
        private double meibo_result = -999;
        private Sebumeter sebumeter;
        private bool isMeibometerMeasurement = false;
        private int currentMeibometerTicker;
        private Meibometer meibometer;
        private MPA mpa;
        private List<Cutometer> cutometerList;
        private AirBoxProbe airbox;
        private CutometerAutoMode modeCutoDual;
        private byte repetitionCutoDual;
        private int pressureCutoDual;
        private int onTimeCutoDual;
        private int offTimeCutoDual;

        /// <summary>
        /// Cutometer used by the auto-mode run and by the timer. StartCutoDualMode sets it from a
        /// position and SetDualMeasuring sets it from the caller's selection.
        /// </summary>
        private Cutometer activeCutometerForAutoMode;

        /// <summary>
        /// This and IsActive are two separate auto-properties. Only SetDualMeasuring uses them
        /// here, and its stop branch clears both.
        /// </summary>
        private bool isActive
        {
            get;
            set;
        }
        private bool IsActive { get; set; }
        /// <summary>
        /// Set to true inside StartCutoDualMode once the run begins; each return in that method,
        /// and its normal end, clears it again.
        /// </summary>
        public bool IsCutoDualAutoModusActiv { get; internal set; }
        /// <summary>
        /// Set once in the constructor: true only with at least one Cutometer and an AirBoxProbe in
        /// the probe list. SetAirPressureToBox, StartCutoDualMode and StopCutoDual check it first.
        /// </summary>
        public bool IsCutoDualAvailable { get; internal set; }

        public GenericPollerMPACTStrategy(MPA mpa, Broadcast broadcast, int? sebumTicker)
        {
            // With no MPA, only the NoMPA error is raised, and the object keeps no port, probe
            // lists or timer.
            if (mpa == null)
            {
                if(broadcast != null)
                {
                    broadcast.RaiseCutoDualError(null, new CutoDualError(CutoDualErrorCode.NoMPA, ResourceStrings.Text117()));
                }
                return;
            }
            this.mpa = mpa;
            this.ckPort = mpa.ckPort;
            this.broadcast = broadcast;

            modeCutoDual = AirBoxCmd.AutoMode;
            repetitionCutoDual = AirBoxCmd.Repetition;
            pressureCutoDual = AirBoxCmd.Pressure;
            onTimeCutoDual = AirBoxCmd.OnTime;
            offTimeCutoDual = AirBoxCmd.OffTime;

            cutometerList = mpa.ProbeList.OfType<Cutometer>().ToList();

            airbox = mpa.ProbeList.OfType<AirBoxProbe>().FirstOrDefault();

            IsCutoDualAvailable = (this.cutometerList != null && this.cutometerList.Count > 0 && this.airbox != null);

            this.sebumeter = mpa.ProbeList.OfType<Sebumeter>().FirstOrDefault();
            // A given sebumTicker overrides the sebumeter's MaxTicks, which bounds a timed sebum
            // run in PollSebumEvent_Tick.
            if (this.sebumeter != null && sebumTicker.HasValue) this.sebumeter.MaxTicks = sebumTicker.Value;

            this.meibometer = mpa.ProbeList.OfType<Meibometer>().FirstOrDefault();

            // All probes that implement ISimpleProbe. PollEvent_Tick walks this list in order on
            // each pass, and Execute's error handler uses it to end open measurements.
            this.simpleProbes = mpa.ProbeList.OfType<ISimpleProbe>().ToList();

            // The timer is only configured here; SetDualMeasuring starts and stops it.
            timerCutDual = new System.Timers.Timer();
            timerCutDual.Elapsed += new ElapsedEventHandler(timerCutDual_Tick);

            timerCutDual.Interval = 200;
        }

        /// <summary>
        /// Drives the air box to a target of 0 through SetAirPressureToBox. Any failure is rethrown
        /// as a plain Exception that carries only the original message.
        /// </summary>
        internal void SeekBaselinePressure()
        {
            try
            {
                if (airbox != null)
                    SetAirPressureToBox(0);
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }
        /// <summary>
        /// Stopping halts the timer and clears both active flags. Starting with a cutometer sets
        /// IsActive and then blocks, checking every 100 ms, until IsActive is false again. In this
        /// class only a stop call clears it, so a start waits for a stop from another thread before
        /// it selects the cutometer and starts the timer.
        /// </summary>
        internal void SetDualMeasuring(bool start, Cutometer selectedCutometer = null)
        {
            try
            {
                if (!start)
                {
                    if (timerCutDual.Enabled)
                    {
                        timerCutDual.Stop();
                    }

                    if (this.IsActive)
                    {
                        this.IsActive = false;
                        this.isActive = false;
                    }
                }
                else
                {
                    // A null selection raises an error and returns.
                    if (selectedCutometer == null)
                    {
                        if(broadcast != null)
                        {
                            broadcast.RaiseCutoDualError(null, new CutoDualError(CutoDualErrorCode.NoCutoSelected, ResourceStrings.Text118()));
                        }
                        return;
                    }
                    if (!IsActive)
                    {
                        IsActive = true;
                    }
                    while(IsActive == true)
                    {
                        Thread.Sleep(100);
                    }

                    activeCutometerForAutoMode = selectedCutometer;
                    activeCutometerForAutoMode.SelectProbe();

                    timerCutDual.Start();
                }
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// A timed sebum or meibometer run returns early, so no other probe is selected while it is
        /// open. StopCutoDual runs before PollEvent_Tick, so cutometer requests are handled before
        /// the simple probes in each pass.
        /// </summary>
        public void Execute()
        {
            try
            {
                PollSebumEvent_Tick();
                if (isSebumMeasurement) return;

                PollMeiboEvent_Tick();
                if (isMeibometerMeasurement) return;

                StopCutoDual();
                PollEvent_Tick();
            }
            catch (Exception exc)
            {
                // On failure, each measuring frictiometer's motor is stopped, and every probe with
                // a started measurement gets a ContinuousMeasurementEnded event before the device
                // is closed.
                foreach (ISimpleProbe simpleProbe in simpleProbes)
                {
                    Frictiometer frictionMeter = simpleProbe as Frictiometer;
                    if (frictionMeter != null && frictionMeter.MeasurementStarted)
                        frictionMeter.StopMotor();

                    if (simpleProbe.MeasurementStarted)
                        broadcast.RaiseContinuousMeasurementEnded(simpleProbe as Probe);
                }

                string comPort = string.Empty;
                bool isDeviceConnected = false;

                // The port name and open state are read before Close. Errors from this cleanup are
                // swallowed, so the original exception reaches the caller as the inner exception,
                // with the COM port name as the message.
                if (mpa != null)
                {
                    try
                    {
                        comPort = mpa.COMPort;
                        isDeviceConnected = mpa.ckPort != null && mpa.ckPort.IsOpened;
                        mpa.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                throw new DevicePollingStoppedException(comPort, exc, isDeviceConnected);
            }
        }

        /// <summary>
        /// Moves the air box towards the target by reading its pressure in a loop between valve
        /// commands. Each good read raises a measurement event, and the last one ends with an End
        /// event. A selection or read error raises a probe error and returns at once.
        /// </summary>
        private void SetAirPressureToBox(int pressure)
        {
            if (!IsCutoDualAvailable)
            {
                if (broadcast != null)
                {
                    broadcast.RaiseSimpleMessage(ResourceStrings.Text110());
                }
                return;
            }

            ProbeState probeState;

            // The air box is selected once; every read below goes to it.
            probeState = airbox.SelectProbe();

            if (probeState.isError)
            {
                ProbeError probeError = airbox.ReadError();

                if(broadcast != null)
                    broadcast.RaiseProbeError(airbox, probeError);
                return;
            }

            // A first read that is neither OK nor an error raises nothing, but its value is still
            // used for the difference below.
            ProbeMeasureValue MV;
            MV = airbox.ReadChannelValue(AirBoxCmd.ReadMeasureCommand);
            if (MV.State.isMeasurementOK && !MV.State.isError)
            {
                if(broadcast != null)
                {
                    broadcast.RaiseAirBoxMeasurement(new AirBoxMeasurementEventArgs(((int)MV.Value[0]), MV.State));
                }
            }
            else if (MV.State.isError)
            {
                if(broadcast != null) broadcast.RaiseProbeError(airbox, airbox.ReadError());
                return;
            }

            // The sign of current minus target picks the branch. With a target of 300, a reading
            // of 120 gives -180 and takes the rising branch, while a reading of 450 gives 150 and
            // takes the falling branch. Equal pressure takes the falling branch, and its loop
            // exits at once.
            double pressureDiff = MV.Value[0] - pressure;

            if (pressureDiff < 0)
            {
                if(airbox != null) airbox.LogStatus(AirBoxCmd.ValveOpenSlot1);
                if(airbox != null) airbox.LogStatus(AirBoxCmd.ValveOpenCode);

                // This loop has no read limit. It ends only when a good read reaches the target or
                // a read reports an error; other reads leave the difference unchanged.
                while (pressureDiff < 0)
                {
                    MV = airbox.ReadChannelValue(AirBoxCmd.ReadMeasureCommand);
                    if (MV.State.isMeasurementOK && !MV.State.isError)
                    {
                        pressureDiff = MV.Value[0] - pressure;
                        if(broadcast != null)
                        {
                            broadcast.RaiseAirBoxMeasurement(new AirBoxMeasurementEventArgs(((int)MV.Value[0]), MV.State));
                        }
                    }
                    else if (MV.State.isError)
                    {
                        if(broadcast != null) broadcast.RaiseProbeError(airbox, airbox.ReadError());
                        return;
                    }
                }
                if(airbox != null) airbox.LogStatus(AirBoxCmd.ValveCloseCode);
            }
            else
            {
                if(airbox != null) airbox.LogStatus(AirBoxCmd.ValveCloseSlot1);
                // Stops on reaching the target, or once the same value has been read on ten more
                // consecutive good reads. With a target of 0 and reads of 12, 12, …, the first 12
                // differs from lastTestValue 0 and resets the count, and the tenth repeat after it
                // makes RepeatCounter 10.
                int RepeatCounter = 0;
                double lastTestValue = 0;
                while ((pressureDiff > 0) && (RepeatCounter < MIN_STABLE_PRESSURE_DIFFERENCE_COUNT))
                {
                    MV = airbox.ReadChannelValue(AirBoxCmd.ReadMeasureCommand);
                    if (MV.State.isMeasurementOK && !MV.State.isError)
                    {
                        pressureDiff = MV.Value[0] - pressure;
                        if(broadcast != null)
                        {
                            broadcast.RaiseAirBoxMeasurement(new AirBoxMeasurementEventArgs(((int)MV.Value[0]), MV.State));
                        }
                        if (lastTestValue == MV.Value[0])
                        {
                            RepeatCounter++;
                        }
                        else
                        {
                            lastTestValue = MV.Value[0];
                            RepeatCounter = 0;
                        }
                    }
                    else if (MV.State.isError)
                    {
                        if(broadcast != null) broadcast.RaiseProbeError(airbox, airbox.ReadError());
                        return;
                    }
                }
                // Issued whether the falling loop ended at the target or on a stable value.
                if(airbox != null) airbox.LogStatus(AirBoxCmd.ValveOpenSlot1);
            }

            // MV is the last read of whichever loop ran, so the End event carries the pressure
            // that loop stopped at.
            if (MV.State.isMeasurementOK && !MV.State.isError)
            {
                if(broadcast != null) broadcast.RaiseAirBoxMeasurement(new AirBoxMeasurementEventArgs()
                {
                    step = AirBoxMeasurementEventArgs.StepType.End,
                    pressure = (int)MV.Value[0]
                });
            }
            else if (MV.State.isError)
            {
                if(broadcast != null) broadcast.RaiseProbeError(airbox, airbox.ReadError());
            }
        }

        /// <summary>
        /// Runs one whole auto-mode cycle for the cutometer at a position and blocks the polling
        /// thread until the air box sends a valve-state frame. It sets the slot-3 valve by
        /// position, takes a baseline, configures the air box from AirBoxCmd, and then relays each
        /// pressure frame as a cutometer measurement event.
        /// </summary>
        private void StartCutoDualMode(CutometerDualPos position)
        {
            if (!IsCutoDualAvailable)
            {
                if(broadcast != null)
                {
                    broadcast.RaiseCutoDualError(null, new CutoDualError(CutoDualErrorCode.NoCutoDual, ResourceStrings.Text111()));
                }

                return;
            }

            // Cleared when the first checked pressure frame carries the unset marker. From then on
            // this run raises no further measurement or End events, though frames are still read
            // until the valve-state frame arrives.
            bool isValidateVersions = true;

            // The first cutometer whose Position matches; if several share a position, only the
            // first is used.
            activeCutometerForAutoMode = cutometerList.Where(c => c.Position == position).FirstOrDefault();

            if (activeCutometerForAutoMode == null)
            {
                if (broadcast != null)
                {
                    broadcast.RaiseCutoDualError(null, new CutoDualError(CutoDualErrorCode.NoCutoAtPos, string.Format(ResourceStrings.Text112(), position)));
                }
            }
            else if (position == CutometerDualPos.Left)
            {
                if (airbox != null) airbox.LogStatus(AirBoxCmd.ValveCloseSlot3);
            }
            else
            {
                if (airbox != null) airbox.LogStatus(AirBoxCmd.ValveOpenSlot3);
            }

            IsCutoDualAutoModusActiv = true;

            ProbeState probeState;

            probeState = activeCutometerForAutoMode.SelectProbe();

            if (probeState.isError)
            {
                ProbeError probeError = activeCutometerForAutoMode.ReadError();

                if(broadcast != null) broadcast.RaiseProbeError(activeCutometerForAutoMode, probeError);

                IsCutoDualAutoModusActiv = false;

                return;
            }

            activeCutometerForAutoMode.SetAutoMode();

            // Ten reads give the baseline. Reads that are neither OK nor in error are dropped, so
            // fewer than ten may be averaged; if none were kept, the run fails.
            int averageCount = 10;
            List<double> measurements = new List<double>();
            for (int i = 0; i < averageCount; i++)
            {
                ProbeMeasureValue PV = activeCutometerForAutoMode.ReadAutoModeMeasureValue();
                if (PV.State.isMeasurementOK && !PV.State.isError)
                {
                    measurements.Add(PV.Value[0]);
                }
                else if (PV.State.isError)
                {
                    // On a read error, the cutometer leaves auto mode and is selected again so
                    // that ReadError reads its error.
                    activeCutometerForAutoMode.ResetAutoMode();
                    activeCutometerForAutoMode.SelectProbe();

                    if(broadcast != null) broadcast.RaiseProbeError(activeCutometerForAutoMode, activeCutometerForAutoMode.ReadError());

                    IsCutoDualAutoModusActiv = false;

                    return;
                }
            }
            if (measurements.Count == 0)
            {
                activeCutometerForAutoMode.ResetAutoMode();
                if(broadcast != null) broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs() { step = CutometerMeasurementEventArgs.StepType.Failure, Probe = activeCutometerForAutoMode });
                IsCutoDualAutoModusActiv = false;
                return;
            }
            // The average of the kept reads divided by 1000; for example, reads of 1500 and 1520
            // give 1.51. It is sent now, and it is reused as the distance for frames whose test
            // mode is 0.
            double averageDisplacementValue = measurements.Average() / 1000.0;

            if(broadcast != null)
            {
                broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs(averageDisplacementValue) { Probe = activeCutometerForAutoMode });
            }

            // The air box must be selected to configure it. If that fails, the cutometer is
            // reselected and taken out of auto mode.
            probeState = airbox.SelectProbe();

            if (probeState.isError)
            {
                ProbeError probeError = airbox.ReadError();
                if(broadcast != null)
                    broadcast.RaiseProbeError(airbox, probeError);

                activeCutometerForAutoMode.SelectProbe();
                activeCutometerForAutoMode.ResetAutoMode();
                IsCutoDualAutoModusActiv = false;
                return;
            }

            airbox.ConfigureAutoMode(
                                AirBoxCmd.AutoMode, AirBoxCmd.Repetition, AirBoxCmd.Pressure,
                                AirBoxCmd.OnTime, AirBoxCmd.OffTime
                        );

            var run = true;

            var REC_BUFFER = new Queue<byte>();

            // Reassembles frames from a byte queue. There is no timeout, so the loop only exits
            // when a valve-state frame arrives. A byte that matches neither header is skipped.
            while (run)
            {
                byte[] buffer = ckPort.ReadExisting();

                if (buffer.Length > 0)
                {
                    Util.EnqueueRange(REC_BUFFER, buffer);
                }
                
                if (REC_BUFFER.Count > 0)
                {
                    // Only the head of the queue is inspected. A known header with too few bytes
                    // behind it matches no branch and waits, and the loop reads the port again
                    // without pausing.
                    byte headerByte = REC_BUFFER.First();
                    
                    if (headerByte == AirBoxCmd.SetPressureCommand && REC_BUFFER.Count >= 7)
                    {

                        // Pressure frame layout as read here: bytes 1–2 are the test mode, byte 3
                        // the repeat counter, byte 4 the probe state, and bytes 5–6 the left
                        // cutometer pressure.
                        var buf = Util.DequeueRange(REC_BUFFER, 7);
                        var testmode = Util.IntFromTwoByte(buf[1], buf[2]);
                        int CurrentRepeatCounter = buf[3];
                        var leftCutoPressure = Util.IntFromTwoByte(buf[5], buf[6]);

                        if (isValidateVersions)
                        {
                            // IntFromTwoByte reads signed, so the unset marker 0xFFFF comes as -1.
                            if ((ushort)leftCutoPressure == AirBoxCmd.UnsetValue)
                            {
                                isValidateVersions = false;

                                if(broadcast != null)
                                {
                                    broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs() {
                                        step = CutometerMeasurementEventArgs.StepType.Failure,
                                        Probe = activeCutometerForAutoMode
                                    });
                                }
                            }
                        }
                        
                        // The counter is doubled and the pressure divided by 1000, so a counter of
                        // 3 and a pressure of 2345 are reported as 6 and 2.345. With test mode 0,
                        // the baseline average is reported instead of the pressure.
                        CurrentRepeatCounter = CurrentRepeatCounter * 2;
                        var leftDistance = (double)leftCutoPressure / 1000;
                        if (testmode == 0)
                            leftDistance = averageDisplacementValue;


                        ProbeState PS = new ProbeState(buf[4]);

                        // The non-short-circuit & evaluates both sides. Events are raised only
                        // while validation has not failed.
                        if (broadcast != null & isValidateVersions)
                        {
                            broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs(testmode, CurrentRepeatCounter, leftDistance, PS, buf)
                            {
                                Probe = activeCutometerForAutoMode
                            });
                        }
                    }
                    else if (headerByte == AirBoxCmd.ValveStateCommand && REC_BUFFER.Count >= 2)
                    {
                        // Ends the run; any bytes still queued behind this frame are dropped along
                        // with the local queue.
                        var buf = Util.DequeueRange(REC_BUFFER, 2);
                        run = false;
                        if (broadcast != null & isValidateVersions)
                        {
                            broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs()
                            {
                                step = CutometerMeasurementEventArgs.StepType.End,
                                buffer = buf,
                                Probe = activeCutometerForAutoMode
                            });
                        }
                    }
                    else if (headerByte != AirBoxCmd.SetPressureCommand && headerByte != AirBoxCmd.ValveStateCommand)
                    {
                        REC_BUFFER.Dequeue();
                    }
                }
            }


            IsCutoDualAutoModusActiv = false;
        }
        /// <summary>
        /// Returns true when the reed switch is still active at a check past the deadline, and
        /// false at the first check that finds it released. It polls every 100 ms with a status
        /// command and reads the state from byte 1 of the reply. The deadline is the interval minus
        /// 50 ms, so 1000 ms gives 950 ms, or about ten checks.
        /// </summary>
        private bool WaitForReedswitchInactive(TimeSpan interval)
        {
            int delay_ms = 100;

            DateTime now = DateTime.Now;
            DateTime timeToLeave = now + interval - TimeSpan.FromMilliseconds(delay_ms / 2);

            do
            {
                Thread.Sleep(delay_ms);

                var recBuffer = ckPort.DoCommand(2, new byte[] { 176 });
                ProbeState PS = new ProbeState(recBuffer[1]);
                if (PS.isReedswitchActiv)
                {
                    if (DateTime.Now > timeToLeave)
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            } while (true);
        }

        /// <summary>
        /// Services every cutometer on each pass: it streams offset readings while the reed switch
        /// is held, then acts on request flags. A start request runs StartCutoDualMode here, so the
        /// rest of the pass, including the simple probes, waits until that cycle ends.
        /// </summary>
        private void StopCutoDual()
        {
            if (!IsCutoDualAvailable) return;

            foreach (Cutometer c in cutometerList)
            {
                ProbeState PS;

                PS = c.SelectProbe();

                // At least one offset read is made. Each good read raises an OffsetUpdate event;
                // on a read error, ReadError is called but nothing is reported.
                do
                {
                    ProbeMeasureValue PV = c.ReadOffsetSensorValue();

                    if (!PV.State.isError)
                    {
                        broadcast.RaiseCutoMeasurement(new CutometerMeasurementEventArgs()
                        {
                            Probe = c,
                            step = CutometerMeasurementEventArgs.StepType.OffsetUpdate,
                            offset = PV.Value[0]
                        });
                    }
                    else
                    {
                        ProbeError probeError = c.ReadError();
                    }
                }
                while (c.IsReedswitchActive());

                if(c.RequestSetPressure)
                {
                    // Each request flag is cleared before it is acted on, so it is used once even
                    // if the action fails or throws.
                    c.RequestSetPressure = false;

                    // Modes M1 and M3 bring the air box to the configured pressure, and M2 and M4
                    // bring it to 0; any other mode leaves the pressure untouched.
                    if (AirBoxCmd.AutoMode == CutometerAutoMode.M1_MiddleBottom || AirBoxCmd.AutoMode == CutometerAutoMode.M3_MiddleDown)
                    {
                        SetAirPressureToBox(AirBoxCmd.Pressure);
                    }
                    else if (AirBoxCmd.AutoMode == CutometerAutoMode.M2_UpDownBottom || AirBoxCmd.AutoMode == CutometerAutoMode.M4_UpBottom)
                    {
                        SetAirPressureToBox(0);
                    }
                }

                if(c.RequestStartMeasurement)
                {
                    c.RequestStartMeasurement = false;
                    StartCutoDualMode(c.Position);
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread every 200 ms while started. It reads the active cutometer's
        /// offset value and discards it.
        /// </summary>
        private void timerCutDual_Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this.activeCutometerForAutoMode != null)
                {
                    ProbeMeasureValue PV = activeCutometerForAutoMode.ReadOffsetSensorValue();
                }
            }
            catch(Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// Forwards a probe error to the broadcast, except that a ColorimeterFlex error whose code
        /// is flagged as unsupported is dropped.
        /// </summary>
        private void ProbeMeasureValueError(Probe probe, ProbeError probeError)
        {
            if (broadcast != null)
            {
                ColorimeterFlex colorFlex;
                if ((colorFlex = (probe as ColorimeterFlex)) != null)
                {
                    if (probeError.IsErrorCodeUnsupported() == true)
                        return;

                    broadcast.RaiseProbeError(probe, probeError);
                }
                else
                {
                    broadcast.RaiseProbeError(probe, probeError);
                }
            }
        }

        private void ReportProbeMessage(Probe probe, string message)
        {
            if (broadcast != null)
                broadcast.RaiseSimpleMessageEx(probe, message);
        }

        /// <summary>
        /// Selects each simple probe in turn, applies pending writes and reads, and decides from
        /// the reed switch and trigger mode whether to measure. It then records this pass's switch
        /// and measuring state for the next pass. A failed hold wait returns from the whole method,
        /// so the probes after it are skipped for that pass.
        /// </summary>
        private void PollEvent_Tick()
        {
            foreach (ISimpleProbe simpleProbe in simpleProbes)
            {
                ProbeState PS;

                PS = simpleProbe.SelectProbe();

                if (PS.isError)
                {
                    this.ProbeMeasureValueError(simpleProbe.Probe, simpleProbe.ReadError());
                }
                else
                {
                    // Pending flags are cleared before the write they request.
                    if (simpleProbe.WriteCalibrationDataPending)
                    {
                        simpleProbe.WriteCalibrationDataPending = false;
                        simpleProbe.WriteCalibrationOffset();
                    }

                    ColorimeterFlex CFP;
                    if ((CFP = (simpleProbe as ColorimeterFlex)) != null)
                    {
                        // On the first pass for this probe, the head type, calibration data and
                        // last zero-offset time are read once.
                        if (!CFP.IsInitialized)
                        {
                            CFP.ReadHeadType();

                            CFP.ReadCalibrationData();

                            CFP.ReadLastZeroOffsetDateTime();

                            CFP.IsInitialized = true;
                        }

                        if (CFP.IsReadHeadTypePending)
                        {
                            ProbeMeasureValue MV;
                            MV = CFP.ReadHeadType();
                            CFP.IsReadHeadTypePending = false;

                            // Head type 1 marks the cylinder head and 2 the cone head; any other
                            // value marks neither and sends a different message.
                            Int32 headType = Convert.ToInt32(MV.Value[0]);
                            if (headType == 1)
                            {
                                CFP.IsCylinderHeadMounted = true;
                                CFP.IsConeHeadMounted = false;
                                this.ReportProbeMessage(CFP, ResourceStrings.Text113());
                            }
                            else if (headType == 2)
                            {
                                CFP.IsCylinderHeadMounted = false;
                                CFP.IsConeHeadMounted = true;
                                this.ReportProbeMessage(CFP, ResourceStrings.Text113());
                            }
                            else
                            {
                                CFP.IsCylinderHeadMounted = false;
                                CFP.IsConeHeadMounted = false;
                                this.ReportProbeMessage(CFP, ResourceStrings.Text114());
                            }

                            if(!CFP.IsInitialized)
                            {
                                CFP.IsInitialized = true;
                            }
                        }

                        if (CFP.IsReadCalibrationDataPending)
                        {
                            CFP.IsReadCalibrationDataPending = false;
                            CFP.ReadCalibrationData();
                        }

                        if (CFP.IsReadLastZeroOffsetDateTimePending)
                        {
                            CFP.IsReadLastZeroOffsetDateTimePending = false;
                            CFP.ReadLastZeroOffsetDateTime();
                        }

                        // Only one head change is sent per pass, cylinder first. It also sets
                        // IsReadHeadTypePending, so the next pass reads the head type back and
                        // reports it.
                        if (CFP.IsSetCylinderHeadPending)
                        {
                            ProbeState probeState;
                            CFP.IsSetCylinderHeadPending = false;

                            CFP.IsReadHeadTypePending = true;
                            probeState = CFP.SetCylinderHead();
                        }
                        else if (CFP.IsSetConeHeadPending)
                        {
                            ProbeState probeState;

                            CFP.IsSetConeHeadPending = false;

                            CFP.IsReadHeadTypePending = true;
                            probeState = CFP.SetConeHead();
                        }


                        // In check-calibration mode, a pressed switch writes the calibration
                        // offset once per arming. On error the probe is re-armed for another try;
                        // on success the zero offsets are raised as a measurement.
                        if (PS.isReedswitchActiv && CFP.IsCheckCalMode)
                        {
                            if (CFP.IsCheckCalStartReady)
                            {
                                CFP.IsCheckCalStartReady = false;

                                this.broadcast.RaiseSimpleMessageEx(CFP, ResourceStrings.Text115());
                                {
                                    ProbeState probeState;
                                    probeState = CFP.WriteCalibrationOffset();
                                    if (probeState.isError)
                                    {
                                        ProbeError probeError;
                                        probeError = simpleProbe.ReadError();
                                        this.ProbeMeasureValueError(simpleProbe.Probe, probeError);
                                        CFP.IsCheckCalStartReady = true;
                                    }
                                    else
                                    {
                                        this.broadcast.RaiseProbeMeasurement(CFP, CFP.ZeroOffsets);
                                    }
                                }
                            }
                            // While the switch is pressed in check-calibration mode, the rest of
                            // the loop body is skipped for this probe, including the normal
                            // measurement and the saved switch and measuring state.
                            continue;
                        }
                    }

                    Frictiometer frictionMeter;

                    if ((frictionMeter = (simpleProbe as Frictiometer)) != null)
                    {
                        if (frictionMeter.SetSpeedPending)
                        {
                            frictionMeter.SetSpeed();
                            frictionMeter.SetSpeedPending = false;
                            // Pauses 100 ms after a speed change before the probe is used again.
                            Thread.Sleep(100);
                        }
                    }

                    bool isPosChangeReedswitchTriggerPoint = false;
                    // A trigger is either a position change reported by the probe or a rising
                    // edge: the switch is active now but was not at the end of the last pass.
                    if (PS.isPosChangeReedswitch || (PS.isReedswitchActiv && !simpleProbe.LastReedswitchStateActive))
                    {
                        isPosChangeReedswitchTriggerPoint = true;
                    }

                    bool isMeasurementStopped = false;
                    bool isLastMeasurementStarted = false;

                    // With ReedswitchAndApplication, each trigger toggles the measurement of any
                    // probe other than a Corneometer: it starts if not started, and stops
                    // otherwise.
                    if (simpleProbe.UsedTriggerMode == TriggerMode.ReedswitchAndApplication && isPosChangeReedswitchTriggerPoint && simpleProbe.GetType() != typeof(Corneometer))
                    {
                        if ((!simpleProbe.MeasurementStarted && PS.isReedswitchActiv) || (!simpleProbe.MeasurementStarted && isPosChangeReedswitchTriggerPoint))
                        {
                            simpleProbe.StartMeasurement();
                        }
                        else
                        {
                            simpleProbe.StopMeasurement();
                        }
                    }

                    // A Corneometer in Reedswitch mode stops its measurement on a trigger, and the
                    // block below still measures on that same trigger.
                    if(simpleProbe.UsedTriggerMode == TriggerMode.Reedswitch && isPosChangeReedswitchTriggerPoint && simpleProbe.GetType() == typeof(Corneometer))
                    {
                        simpleProbe.StopMeasurement ();
                    }

                    // Measures this pass in three cases: Reedswitch mode with a trigger, or with a
                    // held switch in continuous mode; any other mode with a started measurement;
                    // or a started Corneometer in Reedswitch mode. Here && binds tighter than ||.
                    if (simpleProbe.UsedTriggerMode == TriggerMode.Reedswitch &&
                        (isPosChangeReedswitchTriggerPoint || (simpleProbe.ContinousMeasurement && PS.isReedswitchActiv)) ||
                        simpleProbe.UsedTriggerMode != TriggerMode.Reedswitch && simpleProbe.MeasurementStarted ||
                        simpleProbe.UsedTriggerMode == TriggerMode.Reedswitch && simpleProbe.MeasurementStarted && simpleProbe.GetType() == typeof(Corneometer))
                    {
                        // Counted as a measuring pass even if the rate limit below skips the read.
                        isLastMeasurementStarted = true;

                        // Rate limit for continuous measurement. For example, with a 500 ms
                        // minimum interval and 300 ms since the last read, this pass is skipped
                        // without reading.
                        if(simpleProbe.ContinousMeasurement && simpleProbe.TimeStampBeforeLastMeasurement != null && (DateTime.Now - (DateTime)simpleProbe.TimeStampBeforeLastMeasurement) < simpleProbe.MeasurementMinInterval)
                        {
                            // Do nothing ..
                        }
                        else
                        {
                            // On a trigger, a Corneometer must stay held about one second before
                            // it measures: every time in single mode, and only on the first pass
                            // of a run in continuous mode. If it is released early, error 14 is
                            // raised and the pass ends.
                            if (isPosChangeReedswitchTriggerPoint)
                            {
                                if (simpleProbe.GetType() == typeof(Corneometer) &&
                                    simpleProbe.ContinousMeasurement == false)
                                {
                                    if (WaitForReedswitchInactive(TimeSpan.FromMilliseconds(1000.0)) == false)
                                    {
                                        broadcast.RaiseProbeError(simpleProbe.Probe, new ProbeError(
                                                    14, ResourceStrings.Text116()));
                                        return;
                                    }
                                }
                                else if (simpleProbe.GetType() == typeof(Corneometer) &&
                                    simpleProbe.ContinousMeasurement == true && simpleProbe.LastMeasurementStarted == false)
                                {
                                    if (WaitForReedswitchInactive(TimeSpan.FromMilliseconds(1000.0)) == false)
                                    {
                                        broadcast.RaiseProbeError(simpleProbe.Probe, new ProbeError(
                                                    14, ResourceStrings.Text116()));
                                        return;
                                    }
                                }
                            }

                            // Take snapshot before measurement
                            simpleProbe.TimeStampBeforeLastMeasurement = DateTime.Now;
                            
                            // An Indentometer in single mode waits for the hold on every measuring
                            // pass, trigger or not.
                            if (simpleProbe.GetType() == typeof(Indentometer) &&
                                simpleProbe.ContinousMeasurement == false)
                            {
                                if (WaitForReedswitchInactive(TimeSpan.FromMilliseconds(1000.0)) == false)
                                {
                                    broadcast.RaiseProbeError(simpleProbe.Probe, new ProbeError(
                                                14, ResourceStrings.Text116()));
                                    return;
                                }
                            }

                            // Set again after any hold wait, so the minimum interval counts from
                            // the moment the read starts.
                            simpleProbe.TimeStampBeforeLastMeasurement = DateTime.Now;

                            if (simpleProbe.GetType() == typeof(ThermoHygrometer))
                            {
                                if (((ThermoHygrometer)simpleProbe).ProvidesAirPressure)
                                {
                                    ((ThermoHygrometer)simpleProbe).ReadAirPressure();
                                }
                            }

                            ProbeMeasureValue PV;

                            TewameterHex TH;
                            if ((TH = (simpleProbe as TewameterHex)) != null)
                            {
                                if(TH.SetAirPressurePending)
                                {
                                    ProbeState pS = TH.WriteAirPressure(TH.AirPressure);
                                    TH.SetAirPressurePending = false;
                                }

                                // Each read stores the switch state it reports and stops the
                                // measurement on a position change. The trigger flag set here is
                                // not read again in this pass.
                                if (TH.IncludeRawData)
                                {
                                    PV = TH.ReadMeasureValueIncludingRawData();
                                    TH.LastReedswitchStateActive = PV.State.isReedswitchActiv;
                                    if (PV.State.isPosChangeReedswitch)
                                    {
                                        isPosChangeReedswitchTriggerPoint = true;
                                        simpleProbe.StopMeasurement();
                                    }
                                }
                                else
                                {
                                    PV = simpleProbe.ReadMeasureValue();
                                    TH.LastReedswitchStateActive = PV.State.isReedswitchActiv;
                                    if (PV.State.isPosChangeReedswitch)
                                    {
                                        isPosChangeReedswitchTriggerPoint = true;
                                        simpleProbe.StopMeasurement();
                                    }
                                }
                            }
                            else
                            {
                                PV = simpleProbe.ReadMeasureValue();
                                simpleProbe.LastReedswitchStateActive = PV.State.isReedswitchActiv;
                                if (PV.State.isPosChangeReedswitch)
                                {
                                    isPosChangeReedswitchTriggerPoint = true;
                                    simpleProbe.StopMeasurement();
                                }
                            }

                            if (PV.State.isError)
                            {
                                ProbeError probeError;
                                probeError = simpleProbe.ReadError();
                                this.ProbeMeasureValueError(simpleProbe.Probe, probeError);
                            }
                            else
                            {
                                this.broadcast.RaiseProbeMeasurement(simpleProbe.Probe, PV);
                            }

                            // Single-shot mode ends the measurement after one reading and stops a
                            // frictiometer's motor.
                            if (simpleProbe.ContinousMeasurement == false)
                            {
                                simpleProbe.StopMeasurement();

                                if (simpleProbe.GetType() == typeof(Frictiometer))
                                {
                                    ((Frictiometer)simpleProbe).StopMotor();
                                }
                            }
                        }
                    }
                    else
                    {
                        // The first non-measuring pass after a measuring pass of a continuous
                        // probe marks the run as ended, which raises ContinuousMeasurementEnded
                        // below.
                        if(simpleProbe.LastMeasurementStarted && simpleProbe.ContinousMeasurement)
                        {
                            isMeasurementStopped = true;

                            if(simpleProbe.GetType() == typeof(Frictiometer))
                            {
                                ((Frictiometer)simpleProbe).StopMotor();
                            }
                        }
                    }

                    if (isMeasurementStopped)
                    {
                        broadcast.RaiseContinuousMeasurementEnded(simpleProbe.Probe);
                    }

                    // A measuring poll keeps the switch state the last reading gave, or this
                    // select's if pressed; a poll without a measurement takes the select's state.
                    simpleProbe.LastReedswitchStateActive = isLastMeasurementStarted && simpleProbe.LastReedswitchStateActive || PS.isReedswitchActiv;
                    // Read on the next pass to detect the end of a continuous run and the first
                    // pass of a Corneometer run.
                    simpleProbe.LastMeasurementStarted = isLastMeasurementStarted;
                }
            }
        }
        
        /// <summary>
        /// Raw mode reports a reading on each position change. Timed mode starts the probe timer on
        /// a position change and counts timer flags as ticks. It ends on a second position change
        /// or when the tick count reaches MaxTicks, and while a run is open Execute polls nothing
        /// else.
        /// </summary>
        private void PollSebumEvent_Tick()
        {
            if (sebumeter == null)
                return;

            ProbeState PS;

            PS = sebumeter.SelectProbe();

            if (PS.isError)
                this.ProbeMeasureValueError(sebumeter, sebumeter.ReadError());
            else
            {
                if (sebumeter.CurrentMeasurementMode == Sebumeter.MeasurementMode.Raw)
                {
                    if (PS.isPosChangeReedswitch)
                    {
                        ProbeMeasureValue RD = sebumeter.ReadMeasureValue();

                        if(broadcast != null)
                        {
                            broadcast.RaiseSebumMeasurement(new SebumMeasurementEventArgs()
                            {
                                Probe = sebumeter,
                                step = SebumMeasurementEventArgs.StepType.End,
                                tickCounter = currentSebumTicker,
                                maxTicks = sebumeter.MaxTicks,
                                measureValue = RD
                            });
                        }
                    }
                }
                else
                {
                    if (PS.isPosChangeReedswitch && !isSebumMeasurement)
                    {
                        currentSebumTicker = 0;
                        PS = sebumeter.StartTimer();
                        if (PS.isError)
                            this.ProbeMeasureValueError(sebumeter, sebumeter.ReadError());
                        else
                        {
                            isSebumMeasurement = true;

                            if(broadcast != null)
                            {
                                broadcast.RaiseSebumMeasurement(new SebumMeasurementEventArgs()
                                {
                                    Probe = sebumeter,
                                    step = SebumMeasurementEventArgs.StepType.Start,
                                    tickCounter = currentSebumTicker,
                                    maxTicks = sebumeter.MaxTicks
                                });
                            }
                        }
                    }
                    else
                        if (PS.isPosChangeReedswitch && isSebumMeasurement || (currentSebumTicker == sebumeter.MaxTicks))
                    {
                        // Reaching MaxTicks ends the run on the pass after the last tick, without
                        // a switch press. With MaxTicks 30, the 30th flag raises Tick 30 and the
                        // next pass raises End. The End event reports tick 0 because the counter
                        // is reset first.
                        isSebumMeasurement = false;

                        currentSebumTicker = 0;

                        ProbeMeasureValue RD = sebumeter.ReadMeasureValue();

                        if(broadcast != null)
                        {
                            broadcast.RaiseSebumMeasurement(new SebumMeasurementEventArgs()
                            {
                                Probe = sebumeter,
                                step = SebumMeasurementEventArgs.StepType.End,
                                tickCounter = currentSebumTicker,
                                maxTicks = sebumeter.MaxTicks,
                                measureValue = RD
                            });
                        }
                    }
                    else
                        if (PS.isSebumTimerFlag)
                    {
                        // A pass with the sebum timer flag adds one tick; a pass without it raises
                        // nothing.
                        currentSebumTicker++;
                        if(broadcast != null)
                        {
                            broadcast.RaiseSebumMeasurement(new SebumMeasurementEventArgs()
                            {
                                Probe = sebumeter,
                                step = SebumMeasurementEventArgs.StepType.Tick,
                                tickCounter = currentSebumTicker,
                                maxTicks = sebumeter.MaxTicks
                            });
                        }
                            
                    }
                }
            }
        }
        
        /// <summary>
        /// Start and raw handling match the sebum path. A timed run, however, ends only on a
        /// position change or a select error, never on MaxTicks, and each tick keeps the highest
        /// raw reading as the result.
        /// </summary>
        private void PollMeiboEvent_Tick()
        {
            if (meibometer == null)
                return;

            ProbeState PS;

            PS = meibometer.SelectProbe();

            if (PS.isError)
            {
                // A select error during a run ends the run with the highest value so far, instead
                // of reporting the error.
                if (isMeibometerMeasurement)
                {
                    isMeibometerMeasurement = false;
                    currentMeibometerTicker = 0;

                    if(broadcast != null)
                    {
                        broadcast.RaiseMeibometerMeasurement(new MeibometerMeasurementEventArgs()
                        {
                            Probe = meibometer,
                            step = MeibometerMeasurementEventArgs.StepType.End,
                            tickCounter = currentMeibometerTicker,
                            maxTicks = meibometer.MaxTicks,
                            MeasurementResult = meibo_result,
                        });
                    }
                }
                else
                {
                    this.ProbeMeasureValueError(meibometer, meibometer.ReadError());
                }
            }
            else
            {
                if (meibometer.CurrentMeasurementMode == Meibometer.MeasurementMode.Raw)
                {
                    if (PS.isPosChangeReedswitch)
                    {
                        ProbeMeasureValue RD = meibometer.ReadRawValue();

                        if(broadcast != null)
                        {
                            broadcast.RaiseMeibometerMeasurement(new MeibometerMeasurementEventArgs()
                            {
                                Probe = meibometer,
                                step = MeibometerMeasurementEventArgs.StepType.End,
                                tickCounter = currentMeibometerTicker,
                                maxTicks = meibometer.MaxTicks,
                                measureValue = RD
                            });
                        }
                    }
                }
                else
                {
                    if (PS.isPosChangeReedswitch && !isMeibometerMeasurement)
                    {
                        currentMeibometerTicker = 0;
                        PS = meibometer.StartTimer();
                        if (PS.isError)
                            this.ProbeMeasureValueError(meibometer, meibometer.ReadError());
                        else
                        {
                            // Reset here, so a run with no ticks ends with -999 as its result.
                            meibo_result = -999;
                            isMeibometerMeasurement = true;

                            if(broadcast != null)
                            {
                                broadcast.RaiseMeibometerMeasurement(new MeibometerMeasurementEventArgs()
                                {
                                    Probe = meibometer,
                                    step = MeibometerMeasurementEventArgs.StepType.Start,
                                    tickCounter = currentMeibometerTicker,
                                    maxTicks = meibometer.MaxTicks
                                });
                            }
                        }
                    }else if(PS.isPosChangeReedswitch && isMeibometerMeasurement)
                    {
                        isMeibometerMeasurement = false;
                        currentMeibometerTicker = 0;

                        // This read's value is not used; the End event carries the running
                        // maximum.
                        ProbeMeasureValue measureValue = meibometer.ReadRawValue();

                        if(broadcast != null)
                        {
                            broadcast.RaiseMeibometerMeasurement(new MeibometerMeasurementEventArgs()
                            {
                                Probe = meibometer,
                                step = MeibometerMeasurementEventArgs.StepType.End,
                                tickCounter = currentMeibometerTicker,
                                maxTicks = meibometer.MaxTicks,
                                MeasurementResult = meibo_result,
                            });
                        }

                    }
                    else if (!PS.isPosChangeReedswitch && isMeibometerMeasurement)
                    {
                        currentMeibometerTicker++;

                        ProbeMeasureValue RD = meibometer.ReadRawValue();

                        double currentValue = RD.Value[0];

                        // Keeps the running maximum; for example, ticks reading 3.2, 5.1 and 4.0
                        // leave 5.1.
                        if (meibo_result < currentValue)
                        {
                            meibo_result = currentValue;
                        }
                        if(broadcast != null)
                        {
                            broadcast.RaiseMeibometerMeasurement(new MeibometerMeasurementEventArgs()
                            {
                                Probe = meibometer,
                                step = MeibometerMeasurementEventArgs.StepType.Tick,
                                tickCounter = currentMeibometerTicker,
                                maxTicks = meibometer.MaxTicks,
                                measureValue = RD
                            });
                        }

                    }
                }
            }

        }
    }
}
