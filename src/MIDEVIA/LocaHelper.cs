namespace MIDEVIA
{
    using Lean;
    using System;
    using System.Globalization;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Helper for formating values like numbers and dates.
    /// Every native IOS and Android application has to display numbers and timestamps well formatted to user locales.
    /// This helper extends the core formating classes for easier use.
    /// </summary>
    public class LocaHelper
    {
        /// <summary>
        /// Names for short-scale indexes 1 to 19, where index 1 is million (10^6). Index n stands
        /// for 10^(3n+3).
        /// </summary>
        public static readonly string[] BIG_NUMBER_BASE = new string[] { "million", "billion", "trillion", "quadrillion",
                                                          "quintillion", "sextillion", "septillion", "octillion",
                                                          "nonillion", "decillion", "undecillion", "duodecillion",
                                                          "tredecillion", "quattuordecillion", "quinquadecillion",
                                                          "sedecillion", "septendecillion", "octodecillion",
                                                          "novendecillion" };

        /// <summary>
        /// Latin unit prefixes for 1 to 9, looked up by digit minus 1.
        /// </summary>
        public static readonly string[] BIG_NUMBER_UNITS = new string[] { "un", "duo", "tre", "quattuor", "quinqua",
                                                          "se", "septe", "octo", "nove" };

        /// <summary>
        /// Tens names for 10 to 90, looked up by tens digit minus 1. The entry for 10 is only a
        /// prefix because indexes 10 to 19 come from BIG_NUMBER_BASE.
        /// </summary>
        public static readonly string[] BIG_NUMBER_TENS = new string[] { "deci", "vigintillion", "trigintillion", "quadragintillion",
                                                          "quinquagintillion", "sexagintillion", "septuagintillion", "octogintillion",
                                                          "nonagintillion" };

        private static string[] supportedLanguages = null;

        private static CultureInfo culture;

        public static string[] SupportedLanguages
        {
            get { return LocaHelper.supportedLanguages; }
            // Setting the language list clears the cached culture, so the next Culture read
            // rebuilds it.
            set { LocaHelper.supportedLanguages = value; culture = null; }
        }

        public static CultureInfo Culture
        {
            get
            {
                // Built lazily once from the system language, then cached until SupportedLanguages
                // is set.
                if (culture == null)
                {
                    string langCode = Get2LetterISOCodeFromSystemLanguage();

                    // Falls back to English when no list is set or the system language is not in
                    // it.
                    if (supportedLanguages != null && supportedLanguages.Contains(langCode))
                    {
                        culture = CultureInfo.CreateSpecificCulture(langCode);
                    }
                    else
                    {
                        culture = CultureInfo.CreateSpecificCulture("EN");
                    }
                }

                return culture;
            }
        }

        /// <summary>
        /// Convert a time value to an abbreviated time string.
        /// This may be in seconds or minutes.
        /// Minutes are given as d, h, m and seconds as d, h, m, s
        /// </summary>
        /// <returns>The time as string.</returns>
        /// <param name="t">The time value.</param>
        /// <param name="isInSeconds">If set to <c>true</c> counting is in seconds.</param>
        /// <param name="showMinutes">If set to <c>true</c> show minutes even when time is less.</param>
        public static string AsTimeString(float t, bool isInSeconds = false, bool showMinutes = false)
        {
            string resultString;
            // Rounds before splitting, so 89.6 s becomes 90 s.
            int totalTime = (int)Math.Round(t);
            int seconds = 0;
            bool isHoursOrMore = false;
            bool isDaysOrMore = false;

            // In seconds mode, `seconds` holds the leftover seconds. From here on totalTime
            // counts minutes.
            if (isInSeconds)
            {
                seconds = totalTime % 60;
                totalTime = totalTime / 60;
            }
            // 1440 minutes make one day. For example, 90061 s gives "1d1h".
            if (totalTime >= 24 * 60)
            {
                resultString = (totalTime / (24 * 60)) + (LeanLocalization.GetTranslationText("AbbreviationDays") ?? "d");
                totalTime = totalTime % (24 * 60);
                isHoursOrMore = true;
                isDaysOrMore = true;
            }
            else
            {
                resultString = string.Empty;
            }
            if (totalTime >= 60)
            {
                resultString += (totalTime / 60) + (LeanLocalization.GetTranslationText("AbbreviationHours") ?? "h");
                isHoursOrMore = true;
            }

            int minutesleft = totalTime % 60;
            // Minutes are dropped once days are shown, unless showMinutes asks for them.
            if ((!isDaysOrMore && minutesleft > 0) || showMinutes)
            {
                resultString += minutesleft + (LeanLocalization.GetTranslationText("AbbreviationMinutes") ?? "min");
            }
            // Seconds appear only below an hour, or when nothing else was written, so zero becomes
            // "0s". Without isInSeconds, `seconds` stays 0.
            if ((!isHoursOrMore && seconds > 0) || string.IsNullOrEmpty(resultString))
            {
                resultString += seconds + (LeanLocalization.GetTranslationText("AbbreviationSeconds") ?? "s");
            }
            return resultString;
        }

        /// <summary>
        /// Converts double to exponential string.
        /// Values over 1000 get exponentialy representated starting on e3 and ending
        /// at the end of the supported formats. Uses 1 digit where it is possible.
        /// Lower values are represented as in ToString() or as percenteage when they are below one.
        /// </summary>
        /// <param name="numberValue">The number.</param>
        /// <param name="isMoney">Prefix the value with a dollar sign.</param>
        /// <param name="maxParts">Use this value to cap e-notation for extremely high number.</param>
        ///             In that case maxParts will be represented as whole number (numberValue / 1000^maxParts).
        /// <param name="digits">Big number digits after dot.</param>
        /// <param name="round">Enable rounding for exponential part.</param>
        /// <returns>number string</returns>
        public static string AsExponentialString(double numberValue, bool isMoney, bool forcePercent = false, int maxParts = 2, int digits = 1, bool round = true, bool asMultiplier = false)
        {
            // Values between 0 and 1 that are not money are shown as percentages. For example,
            // 0.25 gives "25%" and 0.123 gives "12.30%".
            if (!asMultiplier && (forcePercent || (numberValue < 1.0 && numberValue > 0.0 && !isMoney)))
            {
                double percent = numberValue * 100;
                // Within 0.1 of a whole percent, the decimals are left out.
                if (Math.Abs(percent - Math.Round(percent)) < 0.1)
                {
                    return String.Format(Culture, "{0:N0}%", percent);
                }
                else
                {
                    return String.Format(Culture, "{0:N2}%", percent);
                }
            }

            // Truncated log10 divided by 3 gives the thousands group. For example, 12345678 gives
            // 7 and then group 2. Values of 0 or below are not guarded here.
            int units = (int)Math.Log10(numberValue);
            string formatString = isMoney ? "$" : string.Empty;

            units = units / 3;

            // Check if we need to cap the maximum value
            if (units >= maxParts)
            {
                if (asMultiplier)
                {
                    formatString += "x";
                }
                // With the default maxParts of 2, the shown exponent equals the group. For
                // example, 12345678 becomes 12.3E6.
                units = units - maxParts + 2;
                numberValue = numberValue / Math.Pow(1000, units);

                // To avoid rouding, we truncate the decimals
                if (!round)
                {
                    // Truncates instead of rounding. With 1 digit, 12.39 becomes 12.3.
                    double pp = Math.Pow(10, digits);
                    numberValue = Math.Floor(numberValue * pp) / pp;
                }
                formatString += "{0:N" + digits + "}E" + units * 3;
            }
            else
            {
                if (asMultiplier)
                {
                    formatString += "x{0:N2}";
                }
                else
                {
                    // Below the cap, the value is shown as a whole number, unless round is off and
                    // the value has a fraction of at least 0.05.
                    if (round || Math.Abs(numberValue - Math.Round(numberValue)) < 0.05)
                    {
                        formatString += "{0:N0}";
                    }
                    else
                    {
                        formatString += "{0:N1}"; // We have some rounding errors.
                    }
                }
            }
            return String.Format(Culture, formatString, numberValue);
        }

        /// <summary>
        /// Converts double to text representation of the number string.
        /// </summary>
        /// <param name="numberValue">The number.</param>
        /// <param name="isMoney">Prefix the value with a dollar sign.</param>
        /// <param name="maxParts">Use this value to cap e-notation for extremely high number.</param>
        ///             In that case maxParts will be represented as whole number (numberValue / 1000^maxParts).
        /// <param name="digits">Big number digits after dot.</param>
        /// <param name="round">Enable rounding for exponential part.</param>
        /// <returns>textNumber string</returns>
        public static string AsTextNumberString(double numberValue, bool isMoney, int maxParts = 2, int digits = 1, bool round = true)
        {
            // Uses the same grouping as AsExponentialString. Values below the cap give an empty
            // string.
            int units = (int)Math.Log10(numberValue);
            string formatString = isMoney ? "$" : string.Empty;
            units = units / 3;

            // Check if we need to cap the maximum value
            if (units >= maxParts)
            {
                units = units - maxParts + 2;
                numberValue = numberValue / Math.Pow(1000, units);

                // To avoid rouding, we truncate the decimals
                if (!round)
                {
                    double pp = Math.Pow(10, digits);
                    numberValue = Math.Floor(numberValue * pp) / pp;
                }
                // The exponent group g maps to name index g-1. For example, 12345678 gives group
                // 2, index 1, so "12.3 million".
                formatString += "{0:N" + digits + "} " + LookupTextNumber(units - 1);
            }
            else
            {
                return string.Empty;
            }

            return String.Format(Culture, formatString, numberValue);
        }

        /// <summary>
        /// Looks up the text number.
        /// </summary>
        /// <returns>The text number.</returns>
        /// <param name="shortScale">Short scale.</param>
        private static string LookupTextNumber(int shortScale)
        {
            // Indexes below 0 give an empty string.
            if (shortScale < 0)
            {
                return string.Empty;
            }
            if (shortScale < 20)
            {
                // Indexes 1 to 19 are direct lookups. Index 0 would read position -1 of the array.
                return LocaHelper.BIG_NUMBER_BASE[shortScale - 1];
            }

            if (shortScale < 100)
            {
                // For 20 to 99, the name is the unit prefix plus the tens name. For example, 21
                // gives "unvigintillion".
                int first_digit = shortScale % 10;
                int second_digit = shortScale / 10 % 10;
                string textResult = LocaHelper.BIG_NUMBER_TENS[second_digit - 1];

                if (first_digit == 0)
                {
                    return textResult;
                }

                string textAmountUnit = LocaHelper.BIG_NUMBER_UNITS[first_digit - 1];

                // Adds an "s" or "x" to "tre" and "se" before certain tens. For example, 23 gives
                // "tresvigintillion" and 86 gives "sexoctogintillion".
                if (first_digit == 3 || first_digit == 6)
                {
                    string postFix = string.Empty;
                    if (second_digit >= 2 && second_digit <= 5)
                    {
                        postFix = "s";
                    }
                    else if (second_digit == 8)
                    {
                        postFix = first_digit == 3 ? "s" : "x";
                    }

                    return textAmountUnit + postFix + textResult;
                }
                else
                {
                    // Adds an "m" or "n" to "septe" and "nove" depending on the tens. For example,
                    // 27 gives "septemvigintillion" and 37 gives "septentrigintillion".
                    if (first_digit == 7 || first_digit == 9)
                    {
                        string postFixMissingLetter = string.Empty;
                        if (second_digit == 2 || second_digit == 8)
                        {
                            postFixMissingLetter = "m";
                        }
                        else if (second_digit != 9)
                        {
                            postFixMissingLetter = "n";
                        }

                        return textAmountUnit + postFixMissingLetter + textResult;
                    }
                    else
                    {
                        return textAmountUnit + textResult;
                    }
                }
            }

            // Indexes of 100 and above have no name.
            return "unbelievableillion";
        }

        /// <summary>
        /// Maps Unity's system language to an uppercase code. These codes are matched against
        /// SupportedLanguages and used to create the culture. Languages without a case fall back to
        /// "EN".
        /// </summary>
        public static string Get2LetterISOCodeFromSystemLanguage()
        {
            var lang = Application.systemLanguage;
            string result = "EN";

            switch (lang)
            {
                case SystemLanguage.Afrikaans: result = "AF"; break;
                case SystemLanguage.Arabic: result = "AR"; break;
                case SystemLanguage.Basque: result = "EU"; break;
                case SystemLanguage.Belarusian: result = "BE"; break;
                case SystemLanguage.Bulgarian: result = "BG"; break;
                case SystemLanguage.Catalan: result = "CA"; break;
                case SystemLanguage.Chinese: result = "ZH"; break;
                case SystemLanguage.Czech: result = "CS"; break;
                case SystemLanguage.Danish: result = "DA"; break;
                case SystemLanguage.Dutch: result = "NL"; break;
                case SystemLanguage.English: result = "EN"; break;
                case SystemLanguage.Estonian: result = "ET"; break;
                case SystemLanguage.Faroese: result = "FO"; break;
                case SystemLanguage.Finnish: result = "FI"; break;
                case SystemLanguage.French: result = "FR"; break;
                case SystemLanguage.German: result = "DE"; break;
                case SystemLanguage.Greek: result = "EL"; break;
                case SystemLanguage.Hebrew: result = "IW"; break;
                case SystemLanguage.Hungarian: result = "HU"; break;
                case SystemLanguage.Icelandic: result = "IS"; break;
                case SystemLanguage.Indonesian: result = "IN"; break;
                case SystemLanguage.Italian: result = "IT"; break;
                case SystemLanguage.Japanese: result = "JA"; break;
                case SystemLanguage.Korean: result = "KO"; break;
                case SystemLanguage.Latvian: result = "LV"; break;
                case SystemLanguage.Lithuanian: result = "LT"; break;
                case SystemLanguage.Norwegian: result = "NO"; break;
                case SystemLanguage.Polish: result = "PL"; break;
                case SystemLanguage.Portuguese: result = "PT"; break;
                case SystemLanguage.Romanian: result = "RO"; break;
                case SystemLanguage.Russian: result = "RU"; break;
                case SystemLanguage.SerboCroatian: result = "SH"; break;
                case SystemLanguage.Slovak: result = "SK"; break;
                case SystemLanguage.Slovenian: result = "SL"; break;
                case SystemLanguage.Spanish: result = "ES"; break;
                case SystemLanguage.Swedish: result = "SV"; break;
                case SystemLanguage.Thai: result = "TH"; break;
                case SystemLanguage.Turkish: result = "TR"; break;
                case SystemLanguage.Ukrainian: result = "UK"; break;
                case SystemLanguage.Unknown: result = "EN"; break;
                case SystemLanguage.Vietnamese: result = "VI"; break;
            }

            Debug.Log("Lang: " + result);

            return result;
        }
    }
}
