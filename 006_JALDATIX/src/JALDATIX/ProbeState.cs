/*
 * Wraps one status byte from a probe reply and reads six of its bits as flags; bits 4 and 7 have
 * no property.
 */
using System.Diagnostics;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// The <b>ProbeState</b> represents a probes state.
    /// </summary>
    public class ProbeState
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte _stateByte;
        public byte StateByte
        {
            get { return _stateByte; }
            private set { _stateByte = value; }
        }

        /// <summary>
        /// Bit 0, value 1; for example, StateByte 0x41 sets this flag and isError (bit 6, value
        /// 0x40), leaving the other flags false.
        /// </summary>
        public bool isReedswitchActiv
        {
            get { return Util.IsBitSet(StateByte, 0); }
        }

        public bool isPosChangeReedswitch
        {
            get { return Util.IsBitSet(StateByte, 1); }
        }

        public bool isMeasurementOK
        {
            get { return Util.IsBitSet(StateByte, 2); }
        }


        public bool isSebumTimerFlag
        {
            get { return Util.IsBitSet(StateByte, 3); }
        }

        public bool isCalibrationMode
        {
            get { return Util.IsBitSet(StateByte, 5); }
        }

        public bool isError
        {
            get { return Util.IsBitSet(StateByte, 6); }
        }

        public ProbeState(byte StateByte)
        {
            this.StateByte = StateByte;
        }
        public override string ToString()
        {
            // Shows only three of the six flags, each as 1 or 0, in the order reed switch,
            // position change, error.
            return string.Format(ResourceStrings.Text092(), isReedswitchActiv ? 1 : 0, isPosChangeReedswitch ? 1 : 0, isError ? 1 : 0);
        }
    }
}
