using System;
using System.Collections.Generic;

namespace MPA.Shared.DTOs
{
    /// <summary>
    /// Result of one CM825 moisture measurement. The MO_ fields without a C serve single takes and
    /// are filled from MO_S_Takes. The MO_C_ fields serve continuous measurement and are averaged
    /// over the per-take values in MO_C_Takes, such as MoistureGradient, MoistureFirst and
    /// MoistureLast. Either group may be null, depending on the mode used. The take lists are
    /// IEnumerable, so a consumer should not count them more than once.
    /// </summary>
    [Serializable]
    public class MeasurementCM825Dto : MeasurementMetaDataDto
    {
        /// <summary>
        /// Durchschnittliche Feuchtigkeit bzw. Feuchtigkeit bei SingleShot ermittell über MO_Sample.Moisture
        /// </summary>
        public double? MO_MoistureAverage { get; set; }

        /// <summary>
        /// Standardabweichung der Feuchtigkeit bei SingleShot ermittell über MO_Sample.Moisture
        /// </summary>
        public double? MO_MoistureSD { get; set; }


        // only for single shot / 
        /// <summary>
        /// Enthällt Feuchtigkeitsmesspunkte ins falls es sich um einen SingleTake handelt
        /// </summary>
        public IEnumerable<CM825_S_TakeDto>? MO_S_Takes { get; set; }



        // only for continuous measurement
        /// <summary>
        /// Liste aller kontinuierlicher Messungen während einer Messung
        /// </summary>
        public IEnumerable<CM825_C_TakeDto>? MO_C_Takes { get; set; }

        /// <summary>
        /// Durchschnittliche Feuchtigkeit bzw. Feuchtigkeit bei SingleShot ermittell über MO_Sample.Moisture
        /// </summary>
        public double? MO_C_MoistureAverage { get; set; }

        /// <summary>
        /// Standardabweichung der Feuchtigkeit ermittelt einer der kontinuierlichen Messung CM825_C_TakeDto.MoistureSD
        /// </summary>
        public double? MO_C_MoistureSD { get; set; }

        /// <summary>
        /// Durchschnittlicher Gradient einer der kontinuierlichen Messung CM825_C_TakeDto.MoistureGradient
        /// </summary>
        public double? MO_C_AvgMoistureGradient { get; set; }

        /// <summary>
        /// Durchschnitt des ersten Feuchtigkeitsmesswertes der einzelnen kontinuierlichen Messung CM825_C_TakeDto.MoistureFirst
        /// </summary>
        public double? MO_C_AvgMoistureFirst { get; set; }

        /// <summary>
        /// Durchschnitt des letzen Feuchtigkeitsmesswertes der einzelnen kontinuierlichen Messung CM825_C_TakeDto.MoistureLast
        /// </summary>
        public double? MO_C_AvgMoistureLast { get; set; }
    }
}
