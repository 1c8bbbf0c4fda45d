using System;

namespace MPA.Shared.DTOs
{
    /// <summary>
    /// Generisches Klasse bzw. gemeinsames Interface eines Einzelmesssignals eines Gerätes
    /// z.B. Ausgabewert eines Pixels aus einem Spektrophotometer oder eines einzelnen MessPoints der Tewameter
    /// </summary>
    [Serializable]
    public abstract class GenericSampleDto
    {
        /// <summary>
        /// Index beginnend mit 0
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Ermittlungszeitpunkt für den gemittelten Wert
        /// </summary>
        public DateTime TimeOfMeasurement { get; set; }

        /// <summary>
        /// Abgelaufene Zeit seit Beginn der Messung
        /// </summary>
        public TimeSpan ElapsedTime { get; set; }

        /// <summary>
        /// Elapsed time im Format [s]
        /// </summary>
        public double ElapsedTime_s { get { return ElapsedTime.TotalSeconds; } }
    }
}
