/*
 * Checks that StringMatcher handles wildcard, plain and regular-expression patterns. A match is
 * split into text segments that alternate between unmatched and matched text. No match gives null,
 * and an unknown method is refused when the matcher is built.
 */
using System;
using JALDATIX.Utils;
using Xunit;

namespace Tests.Utils
{
    public class StringMatcherTests
    {
        /// <summary>
        /// In "xaxab", "*ab*" first meets the "a" at index 1, which is followed by "x", so matching
        /// resumes and finds "ab" at index 3. "AC" matches "abc" without regard to case, as the
        /// separate letters a and c with b between them, so the first segment is a match.
        /// </summary>
        [Theory]
        [InlineData(StringMatchingMethod.UseWildcards, "*ab*", "xaxab", false, "xax|ab")]   // after a rewind
        [InlineData(StringMatchingMethod.UseWildcards, "a*b", "xaxab", false, "x|a|xa|b")]
        [InlineData(StringMatchingMethod.NoWildcards, "AC", "abc", true, "a|b|c")]
        [InlineData(StringMatchingMethod.UseRegexs, "b+", "abbc", false, "a|bb|c")]
        public void MatchesWithHighlightSegments(StringMatchingMethod method, string pattern, string source, bool startsOnMatch, string segments)
        {
            StringMatch m = new StringMatcher(method, pattern).Match(source);
            Assert.Equal(segments, string.Join("|", m.Segments));
            Assert.Equal(startsOnMatch, m.StartsOnMatch);
        }

        [Theory]
        [InlineData(StringMatchingMethod.UseWildcards, "a*z")]
        [InlineData(StringMatchingMethod.NoWildcards, "ca")]
        [InlineData(StringMatchingMethod.UseRegexs, "z")]
        [InlineData(StringMatchingMethod.UseRegexs, "(")]   // invalid expression
        public void NoMatchGivesNull(StringMatchingMethod method, string pattern)
        {
            // An invalid expression such as "(" must also give null rather than throw.
            Assert.Null(new StringMatcher(method, pattern).Match("abc"));
        }

        [Fact]
        public void UnknownMethodThrows()
        {
            // 7 is cast to the enum without being one of the methods tested, and the constructor
            // must reject it with ArgumentException.
            Assert.Throws<ArgumentException>(() => new StringMatcher((StringMatchingMethod)7, "a"));
        }
    }
}
