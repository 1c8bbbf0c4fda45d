using App.Resources;
using System;
using System.Linq;

namespace JALDATIX
{
	/// <summary>
	/// Cutometer probe class.
	/// </summary>
	/// <seealso cref="Probe" />
	public class Cutometer : Probe
	{
		private bool blinkingRedBlack;

		/// <summary>
		/// Initializes a new instance of the <see cref="Cutometer" /> class.
		/// </summary>
		/// <param name="port">The CK port.</param>
		/// <param name="typeId">The type identifier.</param>
		/// <param name="name">The name.</param>
		/// <param name="serialNumber">The serial number.</param>
		/// <param name="version">The version.</param>
		/// <param name="address">The address.</param>
		internal Cutometer(CKPort port, int typeId, string name, string serialNumber, string version, byte address)
			: base(port, typeId, name, serialNumber, version, address)
		{
			// Calibration is read here, so constructing a Cutometer sends a command to the probe
			// through the port.
			this.LoadCalibration();
		}

		/// <summary>
		/// Gets the black/red blink flag.
		/// </summary>
		/// <returns><c>true</c> if blinking black/red is set; otherwise, <c>false</c>.</returns>
		internal bool GetBlinkFlag()
		{
			return this.blinkingRedBlack;
		}

		/// <summary>
		/// Sets the black/red blink flag.
		/// </summary>
		/// <param name="value">The new flag value.</param>
		internal void SetBlinkFlag(bool value)
		{
			this.blinkingRedBlack = value;
		}

		#region Cutometer Query Methods

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <param name="code">The code.</param>
		/// <returns></returns>
		protected override string ErrorMessage(int code)
		{
			// Codes 10 to 14 have Cutometer-specific texts; any other code uses the base mapping.
			switch (code)
			{
			case 10:
				return ResourceStrings.Text104();
			case 11:
				return ResourceStrings.Text105();
			case 12:
				return ResourceStrings.Text106();
			case 13:
				return ResourceStrings.Text107();
			case 14:
				return ResourceStrings.Text108();
			default:
				return base.ErrorMessage(code);
			}
		}

		/// <summary>
		/// Set blink black/red.
		/// </summary>
		/// <param name="isSet">if set to <c>true</c> [is set].</param>
		public void SetBlink(bool isSet = false)
		{
			this.blinkingRedBlack = isSet;
		}

		/// <summary>
		/// Sets the automatic mode.
		/// </summary>
		/// <returns></returns>
		public ProbeState SetAutoMode()
		{
			// Byte 1 of the reply holds the probe state.
			byte[] reply = base.GetPort().DoCommand(2, new byte[] { 178 });
			return new ProbeState(reply[1]);
		}

		/// <summary>
		/// Reset automatic mode.
		/// </summary>
		public void ResetAutoMode()
		{
            // The reply is not checked.
            base.GetPort().DoCommand(1, new byte[] { 180 });
		}

		/// <summary>
		/// Tries to read the measured value in auto mode. This only successfull if the automode is set.
		/// </summary>
		/// <returns></returns>
		public ProbeMeasureValue ReadAutoModeMeasureValue()
		{
			byte[] reply = base.GetPort().DoCommand(4, new byte[] { 179 });

			ProbeState state = new ProbeState(reply[1]);
			// The value from bytes 2 and 3 is returned unscaled, unlike the raw read, which
			// divides by 1000.
			return new ProbeMeasureValue(state, new double[] { Util.IntFromTwoByte(reply[2], reply[3]) });
		}

		/// <summary>
		/// Read the raw value of the cutometer probe.
		/// </summary>
		/// <returns></returns>
		internal new ProbeMeasureValue ReadOffsetSensorValue()
		{
			// This hides the base member of the same name and does the raw read; bytes 2 and 3
			// hold the value.
			byte[] reply = base.GetPort().DoCommand(4, new byte[] { 177 });

			ProbeState state = new ProbeState(reply[1]);

			// The value is divided by 1000, so a two-byte value of 1500 gives 1.5.
			return new ProbeMeasureValue(state, new double[] { Util.IntFromTwoByte(reply[2], reply[3]) / 1000.0 });
		}

		internal bool IsReedswitchActive() => ReadState().isReedswitchActiv;

		/// <summary>
		/// Gets the probe information.
		/// </summary>
		internal void LoadCalibration()
		{
			// Calibration is read only when the firmware compares greater than or equal to the
			// version in the resource text; otherwise Diameter and CalibrationDate keep their
			// current values.
			bool MaybeAdmissibleCalibrationFirmware = this.IsGreaterOrEgal(ResourceStrings.Text109());

			if ( MaybeAdmissibleCalibrationFirmware )
			{
              byte[] reply = base.GetPort().DoCommand(12, new byte[] { 184 }); 

				// Byte 4 carries the diameter scaled by ten, and the bytes from index 5 on hold
				// the calibration date.
				byte diameter = reply[4];
				DateTime? calibrationDate = Util.BytesToDateTime(reply.Skip(5).ToArray(), 0);

				this.Diameter = diameter / 10d;

				// If the date bytes cannot be converted, the previous CalibrationDate is kept
				// (DateTime.MinValue if it was never set).
				if (calibrationDate.HasValue)
				{
                    this.CalibrationDate = calibrationDate.Value;
				}

			}

		}

		#endregion Cutometer Query Methods

		/// <summary>
		/// Request start measurement.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [request start measurement]; otherwise, <c>false</c>.
		/// </value>
		public bool RequestStartMeasurement { get; set; }

		/// <summary>
		/// Request read calibration date.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [request read calibration date]; otherwise, <c>false</c>.
		/// </value>
		public bool RequestReadCalibrationDate { get; set; }

		/// <summary>
		/// Request pressure.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [request set pressure]; otherwise, <c>false</c>.
		/// </value>
		public bool RequestSetPressure { get; set; }

		/// <summary>Gets or sets the position.</summary>
		/// <value>The position.</value>
		public CutometerDualPos Position { get; set; }

		/// <summary>Gets or sets the diameter.</summary>
		/// <value>The diameter. Unit is mm.</value>
		public double Diameter { get; set; }

		/// <summary>Gets or sets the calibration date.</summary>
		/// <value>The calibration date.</value>
		public DateTime CalibrationDate { get; set; }

	}
}
