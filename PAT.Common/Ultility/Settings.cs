/*
 * Keeps options in a text file of key=value lines, where the key is the module and option name
 * joined by "|". Every GetOption call rereads the whole file. Every SetOption call rereads it,
 * changes one entry and rewrites all entries, so the file holds the last value set for each key.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PAT.Common.Ultility.ConfigSettings
{
    /// <summary>
    /// The user's options, one "module|key=value" line each, in PAT.settings beside the program.
    /// </summary>
    public static class Settings
    {
        public static string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PAT.settings");

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int index = line.IndexOf('=');
                    // Lines with no '=' or starting with '=' are skipped. The value is everything
                    // after the first '=', so "M|k=a=b" gives "a=b", and a later duplicate key
                    // overwrites an earlier one.
                    if (index > 0)
                    {
                        options[line.Substring(0, index)] = line.Substring(index + 1);
                    }
                }
            }
            return options;
        }

        public static string GetOption(string module, string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(module + "|" + key, out value) ? value : defaultValue;
        }

        public static void SetOption(string module, string key, string value)
        {
            Dictionary<string, string> options = Read();
            options[module + "|" + key] = value;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in options)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            // The whole file is replaced, so any line skipped while reading is gone after a write.
            File.WriteAllLines(FilePath, lines);
        }
    }
}
