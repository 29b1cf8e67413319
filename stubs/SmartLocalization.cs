// Stand-in for the SmartLocalization plug-in: reads the game's language file, one key=value a line.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        private static LanguageManager instance;
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public static LanguageManager Instance { get { return instance ?? (instance = new LanguageManager()); } }

        /// <summary>
        /// Always reads the English file from disk, whereas the real plug-in loads the chosen
        /// language.
        /// </summary>
        private LanguageManager()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Language.en.txt")))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) { texts[line.Substring(0, eq)] = line.Substring(eq + 1); }
            }
        }

        public string GetTextValue(string key)
        {
            if (texts.TryGetValue(key, out string value)) { return value; }
            Debug.LogError("LanguageManager: no text for " + key);
            return null;
        }
    }
}
