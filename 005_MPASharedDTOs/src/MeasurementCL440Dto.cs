/*
 * Measurement result for a CL440 device, with the same channel averages and spreads as the CL400
 * result. Its single takes are typed to CL440 samples, which also carry LED values. The statistics
 * are independent nullable properties with no derivation here. An unset one stays null rather than
 * 0.
 */
using System;
using System.Collections.Generic;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class MeasurementCL440Dto : MeasurementMetaDataDto
    {
        public double? MO_Average_LAB_L_Value { get; set; }
        public double? MO_Average_LAB_A_Value { get; set; }
        public double? MO_Average_LAB_B_Value { get; set; }
        public double? MO_Average_LAB_ITA_Value { get; set; }
        public double? MO_LAB_L_Spread { get; set; }
        public double? MO_LAB_A_Spread { get; set; }
        public double? MO_LAB_B_Spread { get; set; }
        public double? MO_LAB_ITA_Spread { get; set; }
        public double? MO_Average_RGB_R_Value { get; set; }
        public double? MO_Average_RGB_G_Value { get; set; }
        public double? MO_Average_RGB_B_Value { get; set; }
        public double? MO_RGB_R_Spread { get; set; }
        public double? MO_RGB_G_Spread { get; set; }
        public double? MO_RGB_B_Spread { get; set; }
        public double? MO_Average_XYZ_X_Value { get; set; }
        public double? MO_Average_XYZ_Y_Value { get; set; }
        public double? MO_Average_XYZ_Z_Value { get; set; }
        public double? MO_XYZ_X_Spread { get; set; }
        public double? MO_XYZ_Y_Spread { get; set; }
        public double? MO_XYZ_Z_Spread { get; set; }

        /// <summary>
        /// Each entry wraps one SampleCL440Dto. The list may be null, so check it before iterating.
        /// </summary>
        public IList<CL440_S_TakeDto>? MO_S_Takes { get; set; }
    }
}
