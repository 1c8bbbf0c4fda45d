/*
 * Extends Probe with console logging for development mode. Its overrides only forward to the base
 * class, so probe behaviour is unchanged. Each LogStatus overload selects the probe and reads its
 * error when the state is flagged. It prints only when IsCKDevelopment is set.
 */
using App.Resources;
using System;

namespace JALDATIX
{
    /// <summary>
    /// Probe with development mode logging helpers.
    /// </summary>
    /// <seealso cref="JALDATIX.Probe" />
    public abstract class ProbeEx : Probe
    {
       
        /// <summary>
        /// Gets or sets a value indicating whether this instance is ck development.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is ck development; otherwise, <c>false</c>.
        /// </value>
        public bool IsCKDevelopment
        {
            // Defaults to false; it gates only the Console output in the LogStatus overloads.
            get { return _isCKDevelopment; }
            set { _isCKDevelopment = value; }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isCKDevelopment;

        #region development mode helpers
        internal ProbeEx(CKPort port, int typeId, string name, string serialNumber, string version, byte address) : base(port, typeId, name, serialNumber, version, address)
        {
        }

        #endregion


        /// <summary>
        /// Equality and hashing stay those of Probe.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override ProbeError ReadError()
        {
            return base.ReadError();
        }

        public override ProbeState ReadState()
        {
            return base.ReadState();
        }

        public override ProbeState SelectProbe()
        {
            return base.SelectProbe();
        }

        public override string ToString()
        {
            return base.ToString();
        }

        protected override string ErrorMessage(int code)
        {
            return base.ErrorMessage(code);
        }

        /// <summary>
        /// SelectProbe, and ReadError on an error state, are called whether or not IsCKDevelopment
        /// is set; only the printing is gated. The command byte is formatted with the resource
        /// format string Text054.
        /// </summary>
        internal virtual void LogStatus(byte command)
        {
            var state = SelectProbe();
            if (state.isError)
            {
                var error = ReadError();
                if (IsCKDevelopment) Console.WriteLine(ResourceStrings.Text098(), SerialNumber, error.ErrorMessage);
            }
            else
            {
                if (IsCKDevelopment) Console.WriteLine(ResourceStrings.Text099(), command.ToString(ResourceStrings.Text054()), Name, SerialNumber);
            }
        }


        /// <summary>
        /// Same flow as the single-byte overload, with the duration passed as an extra format
        /// argument.
        /// </summary>
        internal virtual void LogStatus(byte command, int duration)
        {
            var state = SelectProbe();
            if (state.isError)
            {
                var error = ReadError();
                if (IsCKDevelopment) Console.WriteLine(ResourceStrings.Text100(), SerialNumber, error.ErrorMessage);
            }
            else
            {
                if (IsCKDevelopment) Console.WriteLine(ResourceStrings.Text101(), command.ToString(ResourceStrings.Text054()), duration, Name, SerialNumber);
            }
        }

        /// <summary>
        /// BitConverter.ToString writes the bytes as hyphen-separated hex pairs, so { 0x01, 0xAB }
        /// prints as "01-AB".
        /// </summary>
        internal virtual void LogStatus(byte[] commandBytes)
        {

            var state = SelectProbe();
            if (state.isError)
            {
                var error = ReadError();
                if (IsCKDevelopment) Console.WriteLine(ResourceStrings.Text102(), SerialNumber, error.ErrorMessage);
            }
            else
            {
                if (IsCKDevelopment) Console.WriteLine(ResourceStrings.Text103(), BitConverter.ToString(commandBytes), Name, SerialNumber);
            }
        }

    }
}
