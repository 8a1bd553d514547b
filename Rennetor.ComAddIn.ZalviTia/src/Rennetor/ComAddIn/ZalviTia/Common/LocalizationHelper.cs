/*
 * Turns a language name into a locale code, loads translation tables for that locale and looks up
 * display strings in them. SetRennetorServerLanguage must run first: it sets RennetorLanguage,
 * loads the resource and error tables, and fills the list of words kept lowercase. The library and
 * rennetorError tables load later, on first use, from whatever RennetorLanguage holds then. Every
 * lookup unescapes the stored text and strips the $TRANSLATE$ marker. On any exception it logs at
 * DEBUG and returns the input unchanged. The capitalizing variants change case only when the
 * locale is "en_US".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Rennetor.ComAddIn.AddIn;
using System;
namespace Rennetor.ComAddIn.ZalviTia.Common
{
    /// <summary>
    /// Values are matched by Enum.Parse after the input is upper-cased and hyphens become
    /// underscores, so "chinese-simplified" maps to CHINESE_SIMPLIFIED.
    /// </summary>
    public enum CurrenLanguageInSW
    {
        CHINESE,
        CHINESE_SIMPLIFIED,
        CZECH,
        ENGLISH,
        FRENCH,
        GERMAN,
        ITALIAN,
        JAPANESE,
        KOREAN,
        POLISH,
        PORTUGESE_BRAZILIAN,
        RUSSIAN,
        SPANISH
    }

    public static class LocalizationHelper
    {
        static CurrenLanguageInSW m_CurrentLanguageInSW;

        public static CurrenLanguageInSW CurrentSWLanguage
        {
            get { return m_CurrentLanguageInSW; }
            set { m_CurrentLanguageInSW = value; }
        }

        /// <summary>
        /// Null until CurrentSWLanguageInCSFormat or the setter runs; the lazy table loaders and
        /// both capitalizing methods read it.
        /// </summary>
        public static string _rennetorLanguage = null;

        /// <summary>
        /// Stays null until SetRennetorServerLanguage runs; until then Localize and LocalizeError
        /// throw inside their try blocks and return the input.
        /// </summary>
        private static Dictionary<string, string> StringTranslator = null;
        private static Dictionary<string, string> ErrorTranslator = null;
        private static Dictionary<string, string> LibraryTranslator = null;
        private static Dictionary<string, string> RennetorErrorTranslator = null;

        /// <summary>
        /// Capacity 19 matches the words added below, but each call to SetRennetorServerLanguage
        /// adds them again; repeated entries don't change Contains results.
        /// </summary>
        private static List<string> noCapWords = new List<string>(19);

        public static void SetRennetorServerLanguage(string swLanguage)
        {
            // Runs first because it also stores the locale in RennetorLanguage, which the lazily
            // loaded tables read later.
            string rennetorLanguage = CurrentSWLanguageInCSFormat(swLanguage);
            // Stores the locale in this process's environment under that exact name; child
            // processes started afterwards inherit it.
            Environment.SetEnvironmentVariable("-Dcs.locale", rennetorLanguage);
            // The resource name is built from the locale and a table kind, here "resource" and
            // then "error".
            StringTranslator = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName(rennetorLanguage, "resource"));
            ErrorTranslator = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName(rennetorLanguage, "error"));
            // Lowercase words that LocalizeAndCapitalize leaves uncapitalized; the match is
            // case-sensitive.
            noCapWords.Add("a");
            noCapWords.Add("an");
            noCapWords.Add("at");
            noCapWords.Add("and");
            noCapWords.Add("but");
            noCapWords.Add("by");
            noCapWords.Add("for");
            noCapWords.Add("from");
            noCapWords.Add("in");
            noCapWords.Add("near");
            noCapWords.Add("of");
            noCapWords.Add("off");
            noCapWords.Add("on");
            noCapWords.Add("or");
            noCapWords.Add("so");
            noCapWords.Add("the");
            noCapWords.Add("to");
            noCapWords.Add("vs");
            noCapWords.Add("with");
        }

        public static string RennetorLanguage
        {
            get { return _rennetorLanguage; }
            set { _rennetorLanguage = value; }
        }

        /// <summary>
        /// Languages without a case here, such as Czech, Polish, Russian and Portuguese, fall back
        /// to "en_US"; the result is also stored in RennetorLanguage.
        /// </summary>
        public static string CurrentSWLanguageInCSFormat(string swLanguage)
        {
            // Null or unrecognized names come back as ENGLISH, so they reach the default case.
            CurrenLanguageInSW lang = ConvertSWLanguageString(swLanguage);

            // Example: "japanese" parses to JAPANESE and gives "ja_JP"; "chinese" gives "zh_TW",
            // and "chinese-simplified" gives "zh_CN".
            switch (lang)
            {
                case CurrenLanguageInSW.CHINESE:
                    RennetorLanguage = "zh_TW";
                    break;
                case CurrenLanguageInSW.CHINESE_SIMPLIFIED:
                    RennetorLanguage = "zh_CN";
                    break;
                case CurrenLanguageInSW.FRENCH:
                    RennetorLanguage = "fr_FR";
                    break;
                case CurrenLanguageInSW.GERMAN:
                    RennetorLanguage = "de_DE";
                    break;
                case CurrenLanguageInSW.ITALIAN:
                    RennetorLanguage = "it_IT";
                    break;
                case CurrenLanguageInSW.JAPANESE:
                    RennetorLanguage = "ja_JP";
                    break;
                case CurrenLanguageInSW.KOREAN:
                    RennetorLanguage = "ko_KR";
                    break;
                case CurrenLanguageInSW.SPANISH:
                    RennetorLanguage = "es_ES";
                    break;
                default:
                    RennetorLanguage = "en_US";
                    break;
            }
            return RennetorLanguage;
        }

        /// <summary>
        /// A null argument throws at ToUpper and is caught, giving ENGLISH. Enum.Parse also accepts
        /// a numeric string as the underlying value; numbers with no named member end up in the
        /// default case.
        /// </summary>
        private static CurrenLanguageInSW ConvertSWLanguageString(string swLanguageString)
        {
            CurrenLanguageInSW currentLanguage = CurrenLanguageInSW.ENGLISH;
            try
            {
                string parseValue = swLanguageString.ToUpper().Replace("-", "_");
                currentLanguage =
                    (CurrenLanguageInSW)Enum.Parse(currentLanguage.GetType(),
                    parseValue);
            }
            catch (Exception)
            {
                currentLanguage = CurrenLanguageInSW.ENGLISH;
            }
            return currentLanguage;
        }

        /// <summary>
        /// A missing key, a table that is still null and a bad escape sequence all throw inside the
        /// try and all yield the untranslated input.
        /// </summary>
        public static string Localize(string input)
        {
            try
            {
                // Regex.Unescape turns escape sequences stored in the table, such as \n, into the
                // actual characters.
                string result = Regex.Unescape(StringTranslator[input]);
                if (result.Contains("$TRANSLATE$"))
                {
                    // Removes the marker and trims what is left, so "$TRANSLATE$ Save" becomes
                    // "Save".
                    result = result.Replace("$TRANSLATE$", "").Trim();
                }
                return result;
            }
            catch (Exception)
            {
                DebugMsgOutputer.writeToFile("Could not localize: " + input, LogLevel.DEBUG);
                return input;
            }
        }

        /// <summary>
        /// The library table is loaded on first use for the current RennetorLanguage and is not
        /// reloaded if the language changes later.
        /// </summary>
        public static string LocalizeModelLibrary(string input)
        {
            // Loaded once from the locale current at first call; a later language change leaves
            // this table as it is.
            if (LibraryTranslator == null)
            {
                LibraryTranslator = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName(RennetorLanguage, "library"));
            }
            try
            {
                string result = Regex.Unescape(LibraryTranslator[input]);
                if (result.Contains("$TRANSLATE$"))
                {
                    result = result.Replace("$TRANSLATE$", "").Trim();
                }
                return result;
            }
            catch (Exception)
            {
                DebugMsgOutputer.writeToFile("Could not localize: " + input, LogLevel.DEBUG);
                return input;
            }
        }

        /// <summary>
        /// Same lookup and fallback as Localize, over its own lazily loaded "rennetorError" table.
        /// </summary>
        public static string LocalizeRennetorError(string input)
        {
            if (RennetorErrorTranslator == null)
            {
                RennetorErrorTranslator = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName(RennetorLanguage, "rennetorError"));
            }
            try
            {
                string result = Regex.Unescape(RennetorErrorTranslator[input]);
                if (result.Contains("$TRANSLATE$"))
                {
                    result = result.Replace("$TRANSLATE$", "").Trim();
                }
                return result;
            }
            catch (Exception)
            {
                DebugMsgOutputer.writeToFile("Could not localize: " + input, LogLevel.DEBUG);
                return input;
            }
        }

        /// <summary>
        /// Returns the shared dictionary itself, the one LocalizeModelLibrary reads, loading it
        /// first if needed.
        /// </summary>
        public static Dictionary<string,string> GetLibraryTranslator()
        {
            if (LibraryTranslator == null)
            {
                LibraryTranslator = CsResources.GetLanguageResource(CsResources.GetLanguageResourceName(RennetorLanguage, "library"));
            }
            return LibraryTranslator;
        }

        /// <summary>
        /// Title-cases only for "en_US"; other languages get plain localization. RennetorLanguage
        /// must be set first, or Equals throws outside the try block.
        /// </summary>
        public static string LocalizeAndCapitalize(string input)
        {
            if (!RennetorLanguage.Equals("en_US"))
            {
                return Localize(input);
            }

            try
            {
                // The lookbehind splits after each space, hyphen, dot or slash and keeps the
                // separator at the end of its piece, so "list of the parts" becomes "list ", "of
                // ", "the ", "parts".
                string[] partialParts = Regex.Split(Localize(input), @"(?<=[ \-./])");
                string partialPart = null;

                for (int i = 0; i < partialParts.Length; i++)
                {
                    partialPart = partialParts[i];

                    // Drops the trailing separator from every piece but the last, only for the
                    // word test; the stored piece keeps it.
                    if (i != partialParts.Length - 1 && partialParts.Length != 1)
                    {
                        partialPart = partialPart.Substring(0, partialPart.Length - 1);
                    }

                    // Strips trailing punctuation as well, so "parts." is tested as "parts".
                    while (partialPart.EndsWith(".") ||
                        partialPart.EndsWith(",") ||
                        partialPart.EndsWith("?") ||
                        partialPart.EndsWith("!"))
                    {
                        partialPart = partialPart.Substring(0, partialPart.Length - 1);
                    }

                    // Pieces that end up empty, such as a lone space between two spaces, are
                    // skipped. With the list above, "list of the parts" comes out as "List of the
                    // Parts".
                    if (!noCapWords.Contains(partialPart) && partialPart.Length > 0 && !partialPart.Equals("$TRANSLATE$"))
                    {
                        // Uppercases the first character of the original piece, so the separator
                        // and the rest of the piece stay unchanged.
                        StringBuilder sb = new StringBuilder(partialParts[i]);
                        sb[0] = Char.ToUpper(partialParts[i][0]);
                        partialParts[i] = sb.ToString();
                    }
                }

                return string.Join("", partialParts);
            }
            catch (Exception)
            {
                // The caller gets the raw input, not the localized text.
                DebugMsgOutputer.writeToFile("Could not capitalize: " + input, LogLevel.DEBUG);
                return input;
            }
        }

        /// <summary>
        /// Like LocalizeAndCapitalize, but in English every word is capitalized, short words too.
        /// </summary>
        public static string LocalizeAndCapitalizeAll(string input)
        {
            // Unlike LocalizeAndCapitalize, this localizes before checking the language; a null
            // RennetorLanguage still throws on the next line.
            string localized = Localize(input);
            if (!RennetorLanguage.Equals("en_US"))
            {
                return localized;
            }
            // Uppercases a lowercase letter at the start or right after a space, hyphen, dot or
            // slash, so "list of the parts" becomes "List Of The Parts" and "x-ray" becomes
            // "X-Ray".
            return Regex.Replace(localized, @"(^|[ \-./])(\p{Ll})", m => m.Groups[1].Value + m.Groups[2].Value.ToUpper());
        }

        /// <summary>
        /// Reads the error table that SetRennetorServerLanguage loads; there is no lazy load here.
        /// </summary>
        public static string LocalizeError(string input)
        {

            try
            {
                string result = Regex.Unescape(ErrorTranslator[input]);
                if (result.Contains("$TRANSLATE$"))
                {
                    result = result.Replace("$TRANSLATE$", "").Trim();
                }
                return result;
            }
            catch (Exception)
            {
                DebugMsgOutputer.writeToFile("Could not localize: " + input, LogLevel.DEBUG);
                return input;
            }
        }
    }
}
