/*
 * Matches a source string against a pattern chosen at construction, either as an in-order
 * character sequence, as a star wildcard pattern, or as a case-insensitive regular expression. The
 * constructor prepares _pattern once and binds Match to the matching method, so every call reuses
 * the prepared pattern. Each method returns null on failure, or a StringMatch whose Segments
 * alternate between matching and non-matching text and together rebuild the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Resources;

namespace JALDATIX.Utils
{
    /// <summary>
    /// Provides basic string matching operations.
    /// Wildcards (*) can be used when in UseWildcards mode.
    /// </summary>
    public class StringMatcher
    {
        /// <summary>
        /// Accessor to match function.
        /// </summary>
        /// <param name="source"></param>
        /// <returns>
        /// Null if no match was found.
        /// </returns>
        public delegate StringMatch MatchDelegate( string source );

        /// <summary>
        /// A lowercased string for NoWildcards and UseWildcards, and a Regex or null for UseRegexs;
        /// the bound match method casts it to that type.
        /// </summary>
        readonly object _pattern;

        MatchDelegate _matchMethod;

        /// <summary>
        /// Accessor to the match method delegate.
        /// The delegate returns null if no match was found.
        /// </summary>
        public MatchDelegate Match { get { return _matchMethod; } private set { _matchMethod = value; } }

        /// <summary>
        /// Constructs a StringMatcher.
        /// Must specify method and pattern.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="pattern"></param>
        public StringMatcher( StringMatchingMethod method, string pattern )
        {
            switch( method )
            {
                case StringMatchingMethod.NoWildcards:
                    _pattern = ComputeNoWildcardsPattern( pattern );
                    Match = MatchNW;
                    break;
                case StringMatchingMethod.UseWildcards:
                    _pattern = ComputeWildcardPattern( pattern );
                    Match = MatchWC;
                    break;
                case StringMatchingMethod.UseRegexs:
                    _pattern = ComputeRegext( pattern );
                    Match = MatchRE;
                    break;
                default:
                    // Reached only for values outside the three defined enum members.
                    throw new ArgumentException( StringTable.StringAt5() );
            }
        }

        static object ComputeNoWildcardsPattern( String pattern )
        {
            return pattern.ToLower();
        }

        /// <summary>
        /// Succeeds when every pattern character occurs in the source in order, not necessarily
        /// adjacent, ignoring case. Pattern "abc" on "xaybc" yields ["x", "a", "y", "bc"] with
        /// StartsOnMatch false. An empty pattern or an empty source returns null.
        /// </summary>
        StringMatch MatchNW( String source )
        {
            String p = (string)_pattern;
            String s = source.ToLower();
            List<String> lSegments = new List<String>();

            Int32 iS = 0, iP;
            Int32 lenP = p.Length;
            Int32 lenS = source.Length;
            bool matchAtStart = false;
            bool lastMatch = false;
            for( iP = 0; iP < lenP; ++iP )
            {
                Int32 iS0 = iS;
                while( iS < lenS && s[iS] != p[iP] ) iS++;
                if( iS < lenS )
                {
                    // Only finding the last pattern character sets this true, so running out of
                    // source earlier makes the method return null.
                    lastMatch = (iP == lenP - 1);
                    // A gap was skipped, so it becomes a non-matching segment followed by the
                    // matched character.
                    if( iS0 != iS )
                    {
                        lSegments.Add( source.Substring( iS0, iS - iS0 ) );
                        lSegments.Add( source.Substring( iS, 1 ) );
                    }
                    else if( lSegments.Count == 0 )
                    {
                        lSegments.Add( source.Substring( iS, 1 ) );
                        matchAtStart = true;
                    }
                    else
                    {
                        // An adjacent match extends the last segment, which is a matching one.
                        lSegments[lSegments.Count - 1] += source[iS];
                    }
                    iS++;
                }
                if( iS >= lenS ) break;
            }
            if( !lastMatch ) return null;
            // Text after the last matched character becomes a trailing non-matching segment.
            if( iS < lenS )
            {
                lSegments.Add( source.Substring( iS, lenS - iS ) );
            }
            return new StringMatch { Text = source, Segments = lSegments, StartsOnMatch = matchAtStart };
        }

        static object ComputeWildcardPattern( String pattern )
        {
            // The prefix is StringAt7 when the pattern already starts with StringAt6, and
            // StringAt6 otherwise.
            StringBuilder sb = new StringBuilder( pattern.StartsWith( StringTable.StringAt6() ) ? StringTable.StringAt7() : StringTable.StringAt6() );
            int l = pattern.Length;
            for( int i = 0; i < l; i++ )
            {
                char c = pattern[i];
                // A run of stars collapses to one star, and the next character is appended here
                // and skipped by the for loop, so "a**b" becomes "a*b" after the prefix.
                if( c == '*' )
                {
                    while( i < l && pattern[i] == '*' )
                        i++;
                    sb.Append( '*' );
                    if( i < l )
                        sb.Append( pattern[i] );
                }
                else
                {
                    sb.Append( c );
                }
            }
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// Adds text as a segment, or merges it into the last segment when that segment has the
        /// same kind. With StartsOnMatch true and one segment, the last segment is matching, so
        /// more matching text is merged into it.
        /// </summary>
        static void AppendMatch( StringMatch m, String text, bool isMatching )
        {
            if( m.Segments.Count == 0 )
            {
                m.StartsOnMatch = isMatching;
                m.Segments.Add( text );
            }
            else
            {
                // Odd segment counts equal StartsOnMatch exactly when the last segment is
                // matching.
                if( ((m.Segments.Count % 2 != 0) == m.StartsOnMatch) == isMatching )
                {
                    m.Segments[m.Segments.Count - 1] += text;
                }
                else
                {
                    m.Segments.Add( text );
                }
            }
        }

        /// <summary>
        /// The literal text before the first star must match at the start of the source, but the
        /// end is not anchored. Pattern "*b" on "abc" yields ["a", "b", "c"] with StartsOnMatch
        /// false.
        /// </summary>
        StringMatch MatchWC( String source )
        {
            StringMatch match = new StringMatch { Text = source, Segments = new List<string>(), StartsOnMatch = false };
            String p = (string)_pattern;
            String s = source.ToLower();
            int iP = 0, iS = 0;
            int rP = -1, rS = -1; // rewind indexes
            int mS = -1, mE = -1; // matching start, end
            int lenP = p.Length; // pattern length
            int lenS = source.Length; // string length

            // match up to first star
            for( ; iP != lenP; ++iP, ++iS )
            {
                // A source that is too short stops here, and the check after the loop decides
                // whether the rest of the pattern can still match.
                if( iS == lenS || p[iP] == '*' ) break;
                if( s[iS] != p[iP] ) return null;
            }

            if( iS != 0 )
            {
                // add initial matching non empty segment
                AppendMatch( match, source.Substring( 0, iS ), true );
            }

            if( iP != lenP )
            {
                while( iS != lenS )
                {
                    // A star opens a new segment and records where to retry, rP in the pattern and
                    // rS in the source.
                    if( p[iP] == '*' )
                    {
                        // advance after star
                        iP++;
                        if( iP == lenP ) break;
                        // check rewind
                        if( rP != iP )
                        {
                            if( rP >= 0 )
                            {
                                // add non matching segment since last rewind
                                if( mS != mE )
                                {
                                    AppendMatch( match, source.Substring( mS, mE - mS ), false );
                                }
                                // add matching segment since last rewind
                                if( mE != iS )
                                {
                                    AppendMatch( match, source.Substring( mE, iS - mE ), true );
                                }
                            }
                            // new segment starts here, no matching index yet
                            mS = iS;
                            mE = -1;
                        }
                        rP = iP;
                        // rS will be incremented then set to rewind later
                        rS = iS + 1;
                    }
                    else
                    {
                        if( p[iP] == s[iS] )
                        {
                            // store matching index
                            if( mE == -1 ) mE = iS;
                            // advance indexes
                            iP++;
                            iS++;
                        }
                        else
                        {
                            // rewind
                            iP = rP;
                            // rS is post-incremented so each rewind starts one source char further
                            // than the last; mS is kept and the matching start is found again.
                            iS = rS++;
                            mE = -1;
                        }
                    }
                    if( iP == lenP ) break;
                }

                while( iP != lenP && p[iP] == '*' ) ++iP;
            }

            // The pattern was not fully consumed, so the source cannot match.
            if( iP != lenP ) return null;

            // Flushes the segment opened by the last star in the same way as at a later star; when
            // mE is still -1, nothing after the star matched.
            if( rP != iP && mS != -1 )
            {
                if( mE == -1 )
                {
                    // no matching until end
                    AppendMatch( match, source.Substring( mS, iS - mS ), false );
                }
                else
                {
                    if( mS != mE )
                    {
                        // add segment not matching the end
                        AppendMatch( match, source.Substring( mS, mE - mS ), false );
                    }
                    if( mE != iS )
                    {
                        AppendMatch( match, source.Substring( mE, iS - mE ), true );
                    }
                }
            }

            // Source text left after the pattern ends is non-matching.
            if( iS != lenS )
            {
                AppendMatch( match, source.Substring( iS, lenS - iS ), false );
            }

            return match;
        }

        /// <summary>
        /// An invalid expression is caught and stored as null, so MatchRE then returns null for
        /// every source.
        /// </summary>
        static object ComputeRegext( String pattern )
        {
            try
            {
                return new Regex( pattern, RegexOptions.IgnoreCase );
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Only the first match is used, giving at most three segments. With the expression "b+" on
        /// "abbc", the result is ["a", "bb", "c"] with StartsOnMatch false.
        /// </summary>
        StringMatch MatchRE( String source )
        {
            if( _pattern == null ) return null;

            Regex re = (Regex)_pattern;
            List<string> segments = new List<string>();

            bool startsOnMatch = false, anyMatch = false;
            int iS = 0;
            var m = re.Match( source, iS );
            if( m.Success )
            {
                anyMatch = true;
                // iS is still 0 here, so this branch means the match begins the source.
                if( m.Index == iS )
                {
                    if( m.Index == 0 )
                    {
                        startsOnMatch = true;
                    }
                    segments.Add( source.Substring( m.Index, m.Length ) );
                }
                else
                {
                    segments.Add( source.Substring( iS, m.Index - iS ) );
                    segments.Add( source.Substring( m.Index, m.Length ) );
                }
                iS = m.Index + m.Length;
            }

            if( !anyMatch ) return null;

            if( iS < source.Length )
            {
                segments.Add( source.Substring( iS, source.Length - iS ) );
            }

            return new StringMatch { Text = source, Segments = segments, StartsOnMatch = startsOnMatch };
        }

    }
}
