using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// This class represents a ProbeError.
    /// </summary>
    public class ProbeError
    {
        /// <summary>
        /// The error code
        /// </summary>
        public byte ErrorCode { get; internal set; }

        /// <summary>
        /// The error message to display
        /// </summary>
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// Set when the probe's firmware does not support error codes; internal state only, not
        /// exposed to callers.
        /// </summary>
        private bool isErrorCodeUnsupported;

        internal bool IsErrorCodeUnsupported() => isErrorCodeUnsupported;

        internal void SetErrorCodeUnsupported(bool value) => isErrorCodeUnsupported = value;

        /// <summary>
        /// Set's <see cref="ErrorCode"/> and <see cref="ErrorMessage"/> of this instance.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="errorMessage">The error message.</param>
        internal ProbeError(byte errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Falls back to a formatted message built from the code whenever the text is null or
            // empty.
            if (!string.IsNullOrEmpty(ErrorMessage)) return ErrorMessage; else return System.String.Format(ResourceStrings.Text046(), ErrorCode);
        }
    }
}
