using System;

namespace JALDATIX
{
    /// <summary>
    /// Shared state for probes that measure on a trigger. The flags here are only stored; deriving
    /// classes decide how they are used.
    /// </summary>
    public abstract class GenericSimpleProbe : Probe
    {
        internal GenericSimpleProbe(CKPort port, int typeId, string name, string serialNumber, string version, byte address) : base(port, typeId, name, serialNumber, version, address)
        {
        }

        #region Colormeter und Chromameter
        /// <summary>
        /// Bei einer kontinuierlichen Messung("true") wird die Reedswitch verfolgt(via ReadProbeStateByte()
        /// und ggf. die Messung gestartet/gestoppt)
        /// </summary>
        public bool ContinousMeasurement
        {
            get;
            set;
        }

        public bool LastReedswitchStateActive { get; set; }

        /// <summary>
        /// Wird geprüft, ob der Kalorimeterkopf von Hand oder über TM gestartet wurde
        /// </summary>
        public bool MeasurementStarted
        {
            get;
            set;
        } = false;

        public bool LastMeasurementStarted { get; set; } = false;

        /// <summary>
        /// Um die Minimale Zeit zwischen der Messung berechnen zu können.
        /// </summary>
        public DateTime? TimeStampBeforeLastMeasurement { get; set; }

        /// <summary>
        /// Kleinstmögliche Messzeit die mit der Sonde erreicht werden kann. Wird bereits mit gequeried(bei der Initialisierung)
        /// </summary>
        public TimeSpan MeasurementMinInterval { get; set; } = TimeSpan.FromSeconds(0);


        public TriggerMode UsedTriggerMode { get; set; }

        /// <summary>
        /// Returns the instance itself, for callers that only need the Probe base type.
        /// </summary>
        public Probe Probe
        {
            get { return this; }
        }
        #endregion

        #region Meas.-Mode steuern

        /// <summary>
        /// Only sets the flag. Overrides that send commands to the device should still set it, or
        /// base-level callers will see no measurement running.
        /// </summary>
        public virtual void StartMeasurement()
        {
            MeasurementStarted = true;
        }

        public virtual void StopMeasurement()
        {
            MeasurementStarted = false;
        }
        #endregion
    }
}
