using App.Resources;

namespace JALDATIX
{
	public class CutoDualError
	{
		/// <summary>Create a CutoDual error description.</summary>
		/// <param name="errorCode">The CutoDual error code.</param>
		/// <param name="errorMessage">The CutoDual error description.</param>
		internal CutoDualError(CutoDualErrorCode errorCode, string errorMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}

		/// <summary>Error code.</summary>
		public CutoDualErrorCode ErrorCode { get; internal set; }

		/// <summary>Error description.</summary>
		public string ErrorMessage { get; set; }

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// A null or empty message falls back to the resource format text, filled in with the
			// numeric error code.
			if (!string.IsNullOrEmpty(this.ErrorMessage))
			{
				return this.ErrorMessage;
			}

			return string.Format(ResourceStrings.Text046(), this.ErrorCode);
		}
	}
}
