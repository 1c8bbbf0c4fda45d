using App.Resources;
using System;

namespace JALDATIX
{
	/// <summary>
	/// Sebumeter probe class
	/// </summary>
	/// <seealso cref="Probe" />
	public class Sebumeter : Probe
	{
		/// <summary>Measurement mode</summary>
		public enum MeasurementMode
		{
			/// <summary>Relative to zero reference measurement</summary>
			RelativeToZeroReference = 0,

			/// <summary>Raw measurement</summary>
			Raw = 1
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Sebumeter" /> class.
		/// </summary>
		/// <param name="port">The CK port.</param>
		/// <param name="typeId">The type identifier.</param>
		/// <param name="name">The name.</param>
		/// <param name="serialNumber">The serial number.</param>
		/// <param name="version">The version.</param>
		/// <param name="address">The address.</param>
		internal Sebumeter(CKPort port, int typeId, string name, string serialNumber, string version, byte address)
			: base(port, typeId, name, serialNumber, version, address)
		{
		}

		/// <summary>Gets or sets the maximum ticks.</summary>
		/// <value>The maximum ticks.</value>
		public int MaxTicks { get; set; } = 30;

		/// <summary>
		/// Starts the timer in the sebumeter, so that no interaction is possible until the timer has elapsed. Use this
		/// command in the beginning of a measurement.
		/// </summary>
		/// <returns></returns>
		public ProbeState StartTimer()
		{
			// Byte 1 of the reply holds the probe state.
			byte[] reply = this.GetPort().DoCommand(2, new byte[] { 178 });
			return new ProbeState(reply[1]);
		}

		/// <summary>Gets or sets the measurement mode.</summary>
		/// <value>The measurement mode.</value>
		public Sebumeter.MeasurementMode CurrentMeasurementMode { get; set; } = Sebumeter.MeasurementMode.RelativeToZeroReference;

		/// <summary>
		/// Reads a value from the sebumeter probe.
		/// </summary>
		/// <returns>A struct containing the measure value and the state</returns>
		public ProbeMeasureValue ReadMeasureValue()
		{
			// In raw mode, command 179 is sent before every read, and its reply is not used.
			if (this.CurrentMeasurementMode == MeasurementMode.Raw)
			{
				byte[] replyRaw = this.GetPort().DoCommand(2, new byte[] { 179 });
			} 

			byte[] reply = this.GetPort().DoCommand(4, new byte[] { 177 });
			ProbeState state = new ProbeState(reply[1]);

			double returnVal = Util.IntFromTwoByte(reply[2], reply[3]);
			// Legacy mode maps 0..320 linearly onto 0..99, then rounds and clamps. For example,
			// 160 gives 49.5, which rounds half to even to 50, and 400 gives 123.75, which is
			// clamped to 99. Other modes return the count unscaled.
			if (Factory.CurrentMode == Factory.FactoryMode.Legacy) // Scale as 99
			{
				returnVal = Util.LinearInterPolation(0, 0, 320, 99, returnVal);
				returnVal = Util.Clamp(0, 99, Math.Round(returnVal));
			}
			
			return new ProbeMeasureValue(state, new double[] { returnVal });
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <param name="code">The code.</param>
		/// <returns></returns>
		protected override string ErrorMessage(int code)
		{
			// Codes 10 and 11 have Sebumeter-specific texts; any other code uses the base mapping.
			switch (code)
			{
			case 10:
				return ResourceStrings.Text096();
			case 11:
				return ResourceStrings.Text097();
			default:
				return base.ErrorMessage(code);
			}
		}
	}
}
