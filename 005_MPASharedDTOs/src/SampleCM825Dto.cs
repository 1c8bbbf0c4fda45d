/*
 * One CM825 reading: a single moisture value for each indexed, timed sample.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class SampleCM825Dto : GenericSampleDto
    {
        public double Moisture { get; set; }
    }
}
