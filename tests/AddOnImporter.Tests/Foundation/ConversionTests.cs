/*
 * Checks the string conversion extensions: text to bool and back through each named
 * representation, and number, Guid, enum, date and version parsing that falls back to a default
 * instead of throwing. It also checks the Like pattern matcher. Each assertion fixes one visible
 * rule, so a change in parsing shows up as a failing case.
 */
using System;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class ConversionTests
    {
        [Theory]
        [InlineData(" Yes ", true, BooleanStringRepresentation.YesNo)]
        [InlineData("0", false, BooleanStringRepresentation.OneZero)]
        [InlineData("TRUE", true, BooleanStringRepresentation.TrueFalse)]
        [InlineData("n", false, BooleanStringRepresentation.YN)]
        [InlineData("off", false, BooleanStringRepresentation.OnOff)]
        [InlineData("Enabled", true, BooleanStringRepresentation.EnabledDisabled)]
        public void BooleanTextsConvertBothWays(string text, bool value, BooleanStringRepresentation representation)
        {
            // The default passed is the opposite of the expected value, so a parse that fell back
            // to the default would fail here instead of passing by luck.
            Assert.Equal(value, text.ToBool(!value, out BooleanStringRepresentation found));
            Assert.Equal(representation, found);
            // Round trip: writing the value with the representation that was found must give the
            // input back once spaces are trimmed and case is ignored, e.g. " Yes " and "Yes" both
            // compare as "yes".
            Assert.Equal(text.Trim().ToLowerInvariant(), value.ToBoolString(representation).ToLowerInvariant());
        }

        [Fact]
        public void UnknownTextsGiveTheDefault()
        {
            Assert.True("maybe".ToBool(true));
            Assert.Null("maybe".ToBoolOrNull());
            Assert.False(((string)null).TryParse(out bool _));
            // A leading letter makes the parse fail, so the given default 5 comes back, while
            // leading spaces and a minus sign are accepted.
            Assert.Equal(5, "x5".ToInt(5));
            Assert.Equal(-12, " -12".ToInt());
            // A decimal text is not an integer here: the nullable form gives null instead of
            // truncating to 12.
            Assert.Null("12.5".ToIntOrNull());
            Assert.Equal(Guid.Empty, "not-a-guid".ToGuid());
            // With strict set, a number that names no enum member gives the default instead of
            // being cast to an undefined value; the int overload below keeps the same rule.
            Assert.Equal(DayOfWeek.Sunday, "42".ToEnum(true, DayOfWeek.Sunday, strict: true));
            Assert.Equal(DayOfWeek.Friday, "friday".ToEnum(true, DayOfWeek.Sunday));
            Assert.Equal(DayOfWeek.Sunday, 42.ToAnEnum(DayOfWeek.Sunday, strict: true));
            // Dates are read from a compact fourteen-digit year, month, day, hour, minute, second
            // text, and a fraction after it counts as part of a second, so .25 adds 250 ms.
            Assert.Equal(new DateTime(2023, 12, 31, 23, 59, 58), "20231231235958".ToDate());
            Assert.Equal(new DateTime(2023, 12, 31, 23, 59, 58, 250), "20231231235958.25".ToDate());
            // A dashed, date-only text is not in that format and gives DateTime.MinValue, not an
            // exception.
            Assert.Equal(DateTime.MinValue, "2023-12-31".ToDate());
            Assert.Equal(new Version(1, 2, 3), "1.2.3".ToVersion());
        }

        /// <summary>
        /// Patterns follow the Visual Basic Like operator: # is one digit, ? one character, * any
        /// run, [a-c] a set and [!a-c] its complement, with case ignored; a null text matches an
        /// empty pattern.
        /// </summary>
        [Theory]
        [InlineData("CONNECTOR-42", "connector-##", true)]
        [InlineData("C:\\Packages", @"?:\*", true)]
        [InlineData("/tmp/packages", @"?:\*", false)]
        [InlineData("B7", "[a-c]#", true)]
        [InlineData("D7", "[!a-c]?", true)]
        [InlineData("abc", "a*d", false)]
        [InlineData(null, "", true)]
        public void LikeMatchesVisualBasicPatternsIgnoringCase(string text, string pattern, bool expected)
        {
            Assert.Equal(expected, text.Like(pattern));
        }
    }
}
