/*
 * Loads translation tables from an INI text resource and substitutes %key% markers in strings.
 * Initialize must run first: each INI section becomes a key whose entries map language names to
 * text. GetLocalization replaces each marker with the text for the requested language, falling
 * back to English, and returns the result together with the language actually used. The selected
 * language is stored through SettingHelper via CurLanguage.
 */
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.Utility;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MeldaVik.AssetManagement
{
    /// <summary>
    /// Result of GetLocalization: the substituted text and the language name finally used.
    /// </summary>
    public struct LanguageText
    {
        public string Text;
        public string Language;

        public LanguageText(string text, string language)
        {
            Text = text;
            Language = language;
        }
    }

    public class LocalizationManager
    {
        private const string KEY = "%";

        /// <summary>
        /// Section name to (language name to text); a second Initialize with the same sections
        /// makes Dictionary.Add throw on the duplicate key.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> langDictionary = new Dictionary<string, Dictionary<string, string>>();

        public static SystemLanguage Language = Application.systemLanguage;

        public LocalizationManager() { }

        public static void Initialize()
        {
            TextAsset textAsset = Resources.Load<TextAsset>("Configs/Languages/Language");

            INIHelper.Open(textAsset);

            Dictionary<string, Dictionary<string, string>> sections = INIHelper.GetSections();

            foreach(KeyValuePair<string, Dictionary<string, string>> pair in sections)
            {
                langDictionary.Add(pair.Key, pair.Value);
            }

            INIHelper.Close();
        }

        public static SystemLanguage CurLanguage
        {
            // Stored as an int setting; when unset it defaults to SystemLanguage, which is always
            // English.
            get { return (SystemLanguage)SettingHelper.GetInt(StaticStrings.Language, (int)SystemLanguage); }
            set { SettingHelper.SetInt(StaticStrings.Language,(int)value); }
        }

        public static SystemLanguage SystemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static List<string> FindKeys(string text)
        {
            List<string> keys = new List<string>();

            // Pattern %([^%]*)% matches text between two percent signs; "%a% and %b%" gives the
            // keys "a" and "b", and "%%" gives an empty key.
            MatchCollection matches = Regex.Matches(text, KEY+"([^"+KEY + "]*)"+KEY);

            foreach (var match in matches)
            {
                keys.Add(match.ToString().Replace(KEY, string.Empty));
            }

            return keys;
        }

        public static LanguageText GetLocalization(string text, string language)
        {
            List<string> keys = FindKeys(text);

            if (keys.Count > 0)
            {
                string localText = string.Empty;

                foreach (string key in keys)
                {
                    if (langDictionary.ContainsKey(key))
                    {
                        // The reassigned language carries over to later keys and to the returned
                        // value: with "%a% %b%" and French missing for a, both a and b use
                        // English.
                        if (!langDictionary[key].ContainsKey(language))
                        {
                            //if the langauge is missing, use English instead
                            language = "English";
                        }

                        // Surrounding quotes from the INI value are removed; if English is missing
                        // as well, the dictionary indexer throws KeyNotFoundException.
                        localText = langDictionary[key][language].Trim('"');

                        if (string.IsNullOrEmpty(localText))
                        {
                            //if there is an empty string for the language, use English instead
                            language = "English";

                            localText = langDictionary[key][language].Trim('"');
                        }

                        text = text.Replace(KEY + key + KEY, localText);
                    }
                    else
                    {
                        // An unknown key leaves its marker in the text and reports English.
                        language = "English";
                    }
                }
            }
            else
            {
                // Text without markers is returned unchanged and reported as English.
                language = "English";
            }

            return new LanguageText(text, language);
        }
    }
}
