/*
 * One CL400 reading: LAB values including ITA, then RGB and XYZ, all as non-nullable doubles. The
 * index and timing come from GenericSampleDto.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class SampleCL400Dto : GenericSampleDto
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
    }
}
