namespace JALDATIX.Utils
{
    /// <summary>
    /// Available string matching methods.
    /// </summary>
    public enum StringMatchingMethod
    {
        /// <summary>
        /// Simple string comparison, case unsensitive.
        /// </summary>
        NoWildcards,
        /// <summary>
        /// Pattern uses * as wildcard for 0-n unknown chars.
        /// </summary>
        UseWildcards,
        /// <summary>
        /// Pattern uses a regular expression, .Net Framework syntax.
        /// http://msdn.microsoft.com/en-us/library/hs600312.aspx
        /// </summary>
        UseRegexs
    }
}
