/*
 * Checks that IsAlphaNumeric accepts letters and digits and rejects a string that contains a space
 * and punctuation.
 */
using JALDATIX.Utils;
using Xunit;

namespace Tests.Utils
{
    public class HelperTests
    {
        [Fact]
        public void IsAlphaNumeric_TellsLettersAndDigitsFromOthers()
        {
            Assert.True(Helper.IsAlphaNumeric("abc123"));
            Assert.False(Helper.IsAlphaNumeric("a b!"));
        }
    }
}
