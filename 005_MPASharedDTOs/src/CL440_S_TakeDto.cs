/*
 * Single take of a CL440 measurement; its one Sample may be null.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class CL440_S_TakeDto : GenericTakeDto
    {
        public SampleCL440Dto? Sample { get; set; }
    }
}
