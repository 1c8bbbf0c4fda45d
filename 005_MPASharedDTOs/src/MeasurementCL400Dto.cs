/*
 * Measurement result for a CL400 device. It holds averages and spreads for each LAB, RGB and XYZ
 * channel on the measurement level, plus the single takes they summarise. Every statistic is a
 * nullable, plain settable value. The class derives none of them from the takes, so whoever fills
 * it must keep the two consistent.
 */
using System;
using System.Collections.Generic;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class MeasurementCL400Dto : MeasurementMetaDataDto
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
        /// Each entry wraps one SampleCL400Dto. The list may be null, so check it before iterating.
        /// </summary>
        public IList<CL400_S_TakeDto>? MO_S_Takes { get; set; }

    }
}
