using System.Collections.Generic;

namespace JALDATIX.Utils
{
    /// <summary>
    /// Matching results.
    /// </summary>
    public class StringMatch
    {
        /// <summary>
        /// Original intput string.
        /// </summary>
        public string Text { get; internal set; }
        /// <summary>
        /// Separates text in matching and not matching segments.
        /// Odd segments are matching if StartsOnMatch is true, even ones if StartsOnMatch is false.
        /// </summary>
        public List<string> Segments { get; internal set; }
        /// <summary>
        /// Tells if the first segment is matching.
        /// </summary>
        public bool StartsOnMatch { get; internal set; }
    }
}
