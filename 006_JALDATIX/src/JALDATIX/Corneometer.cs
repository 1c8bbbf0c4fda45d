using App.Resources;
using System;

namespace JALDATIX
{
	/// <summary>
	/// Corneometer probe class.
	/// </summary>
	/// <seealso cref="GenericSimpleProbe" />
	public class Corneometer : GenericSimpleProbe, ISimpleProbe
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="Corneometer" /> class.
		/// </summary>
		/// <param name="port">The CK port.</param>
		/// <param name="typeId">The type identifier.</param>
		/// <param name="name">The name.</param>
		/// <param name="serialNumber">The serial number.</param>
		/// <param name="version">The version.</param>
		/// <param name="address">The address.</param>
		internal Corneometer(CKPort port, int typeId, string name, string serialNumber, string version, byte address)
			: base(port, typeId, name, serialNumber, version, address)
		{
			// Measurements are single shots triggered by the reed switch, with a minimum interval
			// of one second.
			this.ContinousMeasurement = false;
			this.UsedTriggerMode = TriggerMode.Reedswitch;
			this.MeasurementMinInterval = TimeSpan.FromSeconds(1);
		}


		/// <summary>
		/// Gets or sets a value indicating whether [write calibration data pending].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [write calibration data pending]; otherwise, <c>false</c>.
		/// </value>
		public bool WriteCalibrationDataPending { get; set; }
		public ProbeState WriteCalibrationOffset() => ReadState();

		/// <summary>
		/// Reads a value from the corneometer
		/// </summary>
		/// <returns>A struct containing the measure value and the state</returns>
		public ProbeMeasureValue ReadMeasureValue()
		{
			byte[] reply = this.GetPort().DoCommand(4, new byte[] { 177 });
			ProbeState state = new ProbeState(reply[1]);

			double readedValue = Util.IntFromTwoByte(reply[2], reply[3]);

			// Type 16 maps 0..1000 onto 0..99, and other types map 0..1200 onto 0..120. Both round
			// to one decimal and clamp. For example, a raw 500 gives 49.5 on type 16 and 50.0
			// otherwise.
			if (this.TypeId == 16)
			{
				readedValue = Util.LinearInterPolation(0, 0, 1000, 99, readedValue);
				readedValue = Util.Clamp(0, 99, Math.Round(readedValue, 1));
			}
			else
			{
				readedValue = Util.LinearInterPolation(0, 0, 1200, 120, readedValue);
				readedValue = Util.Clamp(0, 120, Math.Round(readedValue, 1));
			}

            return new ProbeMeasureValue(state, new double[] { readedValue });
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <param name="code">The code.</param>
		/// <returns></returns>
		protected override string ErrorMessage(int code)
		{
			// Codes 10 to 13 have Corneometer-specific texts; any other code uses the base
			// mapping.
			switch (code)
			{
			case 10:
				return ResourceStrings.Text147();
			case 11:
				return ResourceStrings.Text137();
			case 12:
				return ResourceStrings.Text148();
			case 13:
				return ResourceStrings.Text149();
            default:
				return base.ErrorMessage(code);
			}
		}
    }
}
