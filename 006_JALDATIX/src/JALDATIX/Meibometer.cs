/*
 * Drives a probe over its CKPort by sending single command bytes and turning the reply's status
 * byte into a ProbeState. The tick count set through MaxTicks fixes how long the tick-value reply
 * must be. ErrorMessage maps two device codes to text before falling back to the base probe.
 */
using AldeNo;
using App.Resources;

namespace JALDATIX 
{
	public class Meibometer : Probe
	{
		/// <summary>
		/// Ticks determine the expected reply length in ReadTickValues: 2 + 3 per tick.
		/// </summary>
		int ticks=30;// default
		MeasurementMode mode=MeasurementMode.RelativeToZeroReference; 
		
#region constructor
		internal Meibometer(CKPort port, int typeId, string name, string serialNumber, string version,byte address):
		base ( port,  typeId,  name,  serialNumber,  version,  address)
		{
		}
		#endregion
		#region public functions

		public int MaxTicks{ get{return ticks;} 
			set{ int t = value;
				// Clamping to 1..255 keeps the count within one byte, which ReadTickValues sends
				// as its only argument.
				if(t < 1) t = 1;
				if(t > 255) t = 255;
				ticks = t;
			}
		}

		public ProbeState StartTimer()
		{
			byte[] args = new byte[] {0xB2}; 
			// A 2-byte reply is expected, with the status in byte 1.
			byte[] ar = base.GetPort().DoCommand(0x02, args);
			return new ProbeState(ar[1]);

		}

		public MeasurementMode CurrentMeasurementMode
		{
			get{return mode;}
			set{mode=value;}
		}


		#endregion
		#region Internal functions
		/// <summary>
		/// Sends the tick count and expects 3 reply bytes per tick after the 2-byte header.
		/// </summary>
		internal ProbeState ReadTickValues()
		{
			byte low = Util.TwoBytesFromInt(ticks)[0];
			// With the default 30 ticks the port must return 2 + 30 * 3 = 92 bytes.
			byte[] returnValue = base.GetPort().DoCommand(2 + ticks * 3, new byte[] {0xB5, low});
			return new ProbeState(returnValue[1]);
		}

		internal ProbeMeasureValue ReadRawValue()
		{

			byte[] returnValue = base.GetPort().DoCommand(0x04, new byte[] {0xB1} );
			ProbeState state = new ProbeState(returnValue[1]);
			// The raw reading is the 16-bit value in bytes 2 and 3 of the 4-byte reply, passed on
			// without scaling.
			double R = Util.IntFromTwoByte(returnValue[2], returnValue[3]);

			return new ProbeMeasureValue(state, new double[] { R });
		}
		#endregion

		#region overrides
		protected override string   ErrorMessage( int code)
		{
			switch (code)
			{
				case 10:
					return ResourceStrings.Text096();
				case 11:
					return ResourceStrings.Text097();
				default:
					break;
			}
			return base.ErrorMessage(code);
		}

		public enum MeasurementMode
		{
			RelativeToZeroReference = 0,
			Raw = 1
		}
		#endregion

	}
}
