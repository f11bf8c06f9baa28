/*
 * Maps Unity's SystemLanguage value to a short language tag, mostly two-letter ISO 639-1 codes. A
 * single switch sets the result. The two Chinese script variants get longer tags, and any value
 * not listed falls back to English.
 */
using UnityEngine;

namespace Assets.SC.UnityExtention
{
    /// <summary>
    /// Defined as an extension on the enum, so a call reads
    /// Application.systemLanguage.GetLanguageAbbr().
    /// </summary>
    public static class SystemLanguageExtension
    {
        /// <summary>
        /// 获取当前系统的语言的两位字母标记
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string GetLanguageAbbr(this SystemLanguage language)
        {
            // Every branch below assigns a value, so this empty initial string is never returned.
            string abbr = string.Empty;
            switch (language)
            {
                case SystemLanguage.Afrikaans:
                    abbr = "af";
                    break;
                case SystemLanguage.Arabic:
                    abbr = "ar";
                    break;
                case SystemLanguage.Basque:
                    abbr = "eu";
                    break;
                case SystemLanguage.Belarusian:
                    abbr = "be";
                    break;
                case SystemLanguage.Bulgarian:
                    abbr = "bg";
                    break;
                case SystemLanguage.Catalan:
                    abbr = "ca";
                    break;
                case SystemLanguage.Chinese:
                    // Plain Chinese gets the bare "zh", while the simplified and traditional
                    // variants further down carry a script suffix.
                    abbr = "zh";
                    break;
                case SystemLanguage.Czech:
                    abbr = "cs";
                    break;
                case SystemLanguage.Danish:
                    abbr = "da";
                    break;
                case SystemLanguage.Dutch:
                    abbr = "nl";
                    break;
                case SystemLanguage.English:
                    abbr = "en";
                    break;
                case SystemLanguage.Estonian:
                    abbr = "et";
                    break;
                case SystemLanguage.Faroese:
                    abbr = "fo";
                    break;
                case SystemLanguage.Finnish:
                    abbr = "fi";
                    break;
                case SystemLanguage.French:
                    abbr = "fr";
                    break;
                case SystemLanguage.German:
                    abbr = "de";
                    break;
                case SystemLanguage.Greek:
                    abbr = "el";
                    break;
                case SystemLanguage.Hebrew:
                    abbr = "he";
                    break;
                case SystemLanguage.Icelandic:
                    abbr = "is";
                    break;
                case SystemLanguage.Indonesian:
                    abbr = "id";
                    break;
                case SystemLanguage.Italian:
                    abbr = "it";
                    break;
                case SystemLanguage.Japanese:
                    abbr = "ja";
                    break;
                case SystemLanguage.Korean:
                    abbr = "ko";
                    break;
                case SystemLanguage.Latvian:
                    abbr = "lv";
                    break;
                case SystemLanguage.Lithuanian:
                    abbr = "lt";
                    break;
                case SystemLanguage.Norwegian:
                    // Norwegian maps to "nn", the ISO 639-1 code for Nynorsk, rather than "no" or
                    // "nb".
                    abbr = "nn";
                    break;
                case SystemLanguage.Polish:
                    abbr = "pl";
                    break;
                case SystemLanguage.Portuguese:
                    abbr = "pt";
                    break;
                case SystemLanguage.Romanian:
                    abbr = "ro";
                    break;
                case SystemLanguage.Russian:
                    abbr = "ru";
                    break;
                case SystemLanguage.SerboCroatian:
                    // SerboCroatian is given the Serbian code "sr".
                    abbr = "sr";
                    break;
                case SystemLanguage.Slovak:
                    abbr = "sk";
                    break;
                case SystemLanguage.Slovenian:
                    abbr = "sl";
                    break;
                case SystemLanguage.Spanish:
                    abbr = "es";
                    break;
                case SystemLanguage.Swedish:
                    abbr = "sv";
                    break;
                case SystemLanguage.Thai:
                    abbr = "th";
                    break;
                case SystemLanguage.Turkish:
                    abbr = "tr";
                    break;
                case SystemLanguage.Ukrainian:
                    abbr = "uk";
                    break;
                case SystemLanguage.Vietnamese:
                    abbr = "vi";
                    break;
                case SystemLanguage.ChineseSimplified:
                    // These two tags use an underscore and a script name, so they are seven
                    // characters rather than two. Code that compares or splits tags by length must
                    // allow for them.
                    abbr = "zh_Hans";
                    break;
                case SystemLanguage.ChineseTraditional:
                    abbr = "zh_Hant";
                    break;
                case SystemLanguage.Hungarian:
                    // Hungarian is listed after the Chinese variants; case order has no effect on
                    // the result.
                    abbr = "hu";
                    break;
                default:
                    // Unknown and any language without a case above, English included by its own
                    // case, end up as "en".
                    abbr = "en";
                    break;
            }
            return abbr;
        }
    }
}
