/*
 * Holds a flat key-to-string table for the current language, read from .ini-style files in the
 * Lang folder under the config folder. Load rebuilds the table: it reads English first as a base,
 * then reads the current language over it, so keys missing from a translation keep their English
 * text. Lookups return the raw string or the result of string.Format.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.SC.UnityExtention;
using DALRITRO.UnityExtention;
using DALRITRO.Basic.Logging;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.BundleResource;

namespace DALRITRO.Localization
{
    public class LocalizationService
    {
        public static LocalizationService Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new LocalizationService();
                }
                return sInstance;
            }
        }

        public SystemLanguage CurrentLanguage { get { return mCurrentLanguage; } set { mCurrentLanguage = value; } }

        public Dictionary<string, string>.KeyCollection Keys { get { return mKeyValueMap.Keys; } }

        /// <summary>
        /// On a missing key, TryGetValue overwrites result with null, so null is returned, not the
        /// empty string; a null key throws.
        /// </summary>
        public string GetStringByKey(string key)
        {
            string result = string.Empty;

            mKeyValueMap.TryGetValue(key, out result);

            return result;
        }

        public string GetStringByKey(string key, params object[] param)
        {
            string result = string.Empty;

            // Format throws FormatException when the text refers to more arguments than param
            // holds; a missing key yields null, as above.
            if (mKeyValueMap.TryGetValue(key, out result))
            {
                return string.Format(result, param);
            }

            return result;
        }

        public void Load()
        {
            mKeyValueMap.Clear();
            if (mCurrentLanguage != SystemLanguage.English)
            {
                loadLanguage(SystemLanguage.English);
            }
            loadLanguage(mCurrentLanguage);
            return;
        }

        private void loadLanguage(SystemLanguage language)
        {
            string strLanguage = language.GetLanguageAbbr();

            string path = string.Format("{0}Lang/{1}.ini", Resource.configFolder, strLanguage);
            TextFileReader fileReader = new TextFileReader(path);
            // A missing or unreadable file leaves the table as it was, with nothing reported.
            if (!fileReader.Load())
            {
                return;
            }

            string[] arrayLine = fileReader.Content.Split('\n');
            foreach (string line in arrayLine)
            {
                // Splits on the first '=', so "a=b=c" gives key "a" and value "b=c". Lines without
                // '=', or starting with it, are skipped, and nothing is trimmed.
                int iPosSeparator = line.IndexOf('=');
                if (iPosSeparator <= 0)
                {
                    continue;
                }

                string strKey = line.Substring(0, iPosSeparator);
                string strValue = line.Substring(iPosSeparator + 1, line.Length - iPosSeparator - 1);

                // Indexer assignment lets a later line or language replace an earlier value
                // instead of throwing.
                mKeyValueMap[strKey] = strValue;
            }

        }

        private static LocalizationService sInstance = null;
        /// <summary>
        /// Defaults to the device language, read when the singleton is first created.
        /// </summary>
        private SystemLanguage mCurrentLanguage = Application.systemLanguage;
        private Dictionary<string, string> mKeyValueMap = new Dictionary<string, string>();
        private LocalizationService()
        {

        }

    }

}
