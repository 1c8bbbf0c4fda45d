/*
 * One CL440 reading with the same colour fields as the CL400 sample, plus two integer LED values.
 * The index and timing come from GenericSampleDto.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class SampleCL440Dto : GenericSampleDto
    {
        public double LAB_L { get; set; }
        public double LAB_A { get; set; }
        public double LAB_B { get; set; }
        public double LAB_ITA { get; set; }
        public double RGB_R { get; set; }
        public double RGB_G { get; set; }
        public double RGB_B { get; set; }
        public double XYZ_X { get; set; }
        public double XYZ_Y { get; set; }
        public double XYZ_Z { get; set; }
        public int LED_1 { get; set; }
        public int LED_2 { get; set; }
    }
}
