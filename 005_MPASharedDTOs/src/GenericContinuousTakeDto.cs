/*
 * Base for continuous takes, adding an optional overall measurement duration.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public abstract class GenericContinuousTakeDto : GenericTakeDto
    {
        public TimeSpan? MeasurementDuration { get; set; }
    }
}
