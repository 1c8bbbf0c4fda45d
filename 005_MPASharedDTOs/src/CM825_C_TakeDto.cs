/*
 * Continuous CM825 take: summary moisture statistics plus the individual samples behind them. The
 * constructor starts Samples as an empty list, so a new take can be enumerated without a null
 * check.
 */
using System;
using System.Collections.Generic;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class CM825_C_TakeDto : GenericContinuousTakeDto
    {
        public Double? MoistureAvg { get; set; }
        public Double? MoistureSD { get; set; }
        public Double? MoistureGradient { get; set; }
        public Double? MoistureFirst { get; set; }
        public Double? MoistureLast { get; set; }
        public IEnumerable<SampleCM825Dto> Samples { get; set; }

        /// <summary>
        /// Samples gets an empty List here, but the setter still accepts null, so code that assigns
        /// it must keep it non-null.
        /// </summary>
        public CM825_C_TakeDto()
        {
            Samples = new List<SampleCM825Dto>();
        }
    }
}
