/*
 * Single take of a CL400 measurement, holding at most one colour sample.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class CL400_S_TakeDto : GenericTakeDto
    {
        public SampleCL400Dto? Sample { get; set; }
    }
}
