/*
 * Single take of a CM825 measurement, holding at most one moisture sample.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class CM825_S_TakeDto : GenericTakeDto
    {
        public SampleCM825Dto? Sample { get; set; }
    }
}
