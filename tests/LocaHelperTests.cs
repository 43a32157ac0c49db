/*
 * Checks LocaHelper's formatting by calling its static methods with fixed inputs and comparing
 * exact strings. The tests cover time strings and number strings in percent, exponent, multiplier
 * and money forms. They also cover short-scale number names, and how the culture follows the
 * system UI language and the list of supported languages. The culture test changes process-wide
 * statics and restores them at its end.
 */
using System.Globalization;
using Lean;
using MIDEVIA;
using UnityEngine;
using Xunit;

/// <summary>
/// LocaHelper's time, number and culture formats.
/// </summary>
public class LocaHelperTests : SceneTest
{
    [Fact]
    public void AsTimeStringWritesTheGameDataUnits()
    {
        // The component is added so formatting runs with a localization present. 90061 seconds is
        // one day, one hour, one minute and one second, and without showMinutes only "1d1h"
        // remains.
        new GameObject("Localization").AddComponent<LeanLocalization>();

        Assert.Equal("1d1h", LocaHelper.AsTimeString(90061, true));
    }

    [Theory]
    [InlineData(90061f, true, true, "1d1h1min")]
    [InlineData(3660f, true, false, "1h1min")]
    [InlineData(89.6f, true, false, "1min30s")]
    [InlineData(90f, false, false, "1h30min")]
    [InlineData(0f, false, false, "0s")]
    public void AsTimeStringDropsSmallUnitsBehindBigOnes(float time, bool inSeconds, bool showMinutes, string expected)
    {
        // 89.6 seconds comes out as 1min30s, so the leftover 29.6 seconds is rounded up. With
        // inSeconds false, 90 is read as minutes and gives 1h30min.
        Assert.Equal(expected, LocaHelper.AsTimeString(time, inSeconds, showMinutes));
    }

    [Fact]
    public void AsExponentialStringFormatsMoneyNumbersAndPercentages()
    {
        // Eight digits of money keep three significant digits as 12.3 with exponent 6. 0.25 shows
        // as a percentage, and 1.5 as a multiplier with two decimals.
        Assert.Equal("$12.3E6", LocaHelper.AsExponentialString(12345678, true));
        Assert.Equal("25%", LocaHelper.AsExponentialString(0.25, false));
        Assert.Equal("x1.50", LocaHelper.AsExponentialString(1.5, false, asMultiplier: true));
    }

    [Theory]
    [InlineData(0.123, false, false, 2, false, false, "12.30%")]
    [InlineData(3.0, false, true, 2, true, false, "300%")]
    [InlineData(0.5, true, false, 2, true, false, "$0")]
    [InlineData(12399999.0, false, false, 2, false, false, "12.3E6")]
    [InlineData(12345678.0, false, false, 3, true, false, "12,345,678")]
    [InlineData(1234.56, false, false, 2, false, false, "1,234.6")]
    [InlineData(1234.02, false, false, 2, false, false, "1,234")]
    [InlineData(5000000.0, false, false, 2, true, true, "x5.0E6")]
    public void AsExponentialStringCoversPercentCapTruncationAndMultiplier(double number, bool isMoney, bool forcePercent, int maxParts, bool round, bool asMultiplier, string expected)
    {
        // The fifth argument is 1 in every row. 12345678 has three thousands groups: with maxParts
        // 2 it switches to the exponent form, and with 3 it is written in full. Without rounding,
        // 12399999 stays 12.3E6 rather than 12.4E6, and 1234.02 drops its zero decimal.
        Assert.Equal(expected, LocaHelper.AsExponentialString(number, isMoney, forcePercent, maxParts, 1, round, asMultiplier));
    }

    [Fact]
    public void AsTextNumberStringNamesBigNumbers()
    {
        Assert.Equal("12.3 million", LocaHelper.AsTextNumberString(12345678, false));
    }

    [Theory]
    [InlineData(12399999.0, true, "$12.3 million")]
    [InlineData(500.0, false, "")]
    [InlineData(2e60, false, "2.0 novendecillion")]
    [InlineData(2e63, false, "2.0 vigintillion")]
    [InlineData(2e66, false, "2.0 unvigintillion")]
    [InlineData(2e72, false, "2.0 tresvigintillion")]
    [InlineData(2e84, false, "2.0 septemvigintillion")]
    [InlineData(2e114, false, "2.0 septentrigintillion")]
    [InlineData(2e261, false, "2.0 sexoctogintillion")]
    [InlineData(2e300, false, "2.0 novenonagintillion")]
    [InlineData(2e303, false, "2.0 unbelievableillion")]
    public void AsTextNumberStringBuildsShortScaleNamesAndTruncates(double number, bool truncatedMoney, string expected)
    {
        // Rounding is on only for the non-money rows. Names follow the short scale, where 2e60 is
        // 2 × 10^60 and 10^60 is novendecillion. 500 yields an empty string.
        Assert.Equal(expected, LocaHelper.AsTextNumberString(number, truncatedMoney, round: !truncatedMoney));
    }

    [Fact]
    public void CultureFollowsASupportedSystemLanguageElseEnglish()
    {
        CultureInfo system = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            LocaHelper.SupportedLanguages = new[] { "EN", "DE" };
            // DE is in the supported list, so the culture is de-DE and 1500 is written with the
            // German dot as group separator.
            Assert.Equal("DE", LocaHelper.Get2LetterISOCodeFromSystemLanguage());
            Assert.Equal("de-DE", LocaHelper.Culture.Name);
            Assert.Equal("1.500", LocaHelper.AsExponentialString(1500, false));

            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            LocaHelper.SupportedLanguages = new[] { "EN", "DE" };
            // French is not in the supported list, so the culture falls back to en-US.
            Assert.Equal("en-US", LocaHelper.Culture.Name);

            // The system language is the language that the culture belongs to.
            CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
            Assert.Equal("ZH", LocaHelper.Get2LetterISOCodeFromSystemLanguage());
            CultureInfo.CurrentUICulture = new CultureInfo("nb-NO");
            Assert.Equal("NO", LocaHelper.Get2LetterISOCodeFromSystemLanguage());
            CultureInfo.CurrentUICulture = new CultureInfo("hr-HR");
            // The code returned need not match the culture's own two letters: nb-NO gives NO and
            // hr-HR gives SH.
            Assert.Equal("SH", LocaHelper.Get2LetterISOCodeFromSystemLanguage());
        }
        finally
        {
            // These statics are shared by every test, so they are put back even when an assertion
            // fails.
            CultureInfo.CurrentUICulture = system;
            LocaHelper.SupportedLanguages = null;
        }
    }
}
