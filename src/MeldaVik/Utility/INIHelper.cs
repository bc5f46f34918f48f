/*
 * Holds one text in static state between Open and Close, and GetSections parses it again on each
 * call into a map from section name to key-value map. The calls must run in the order Open,
 * GetSections, Close; the shared field means only one text can be read at a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.Utility
{
    /// <summary>
    /// Reads an INI text: "[Section]" lines, then "key=value" lines; ';' or '#' starts a comment line.
    /// </summary>
    public static class INIHelper
    {
        private static string _text;

        public static void Open(TextAsset textAsset)
        {
            _text = textAsset.text;
        }

        public static Dictionary<string, Dictionary<string, string>> GetSections()
        {
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> section = null;

            // Trimming each piece also drops the '\r' of Windows line endings.
            foreach (string raw in _text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                {
                    continue;
                }

                // A line like "[ Audio ]" starts section "Audio"; a '[' line with no closing ']'
                // is treated as a key line.
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header merges into the first section of that name.
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>();
                        sections.Add(name, section);
                    }
                }
                else if (section != null)
                {
                    int equals = line.IndexOf('=');
                    // Lines before any header, lines without '=', and lines starting with '=' are
                    // ignored. "a = b=c" gives key "a" and value "b=c", and a repeated key keeps
                    // the last value.
                    if (equals > 0)
                    {
                        section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            return sections;
        }

        public static void Close()
        {
            _text = null;
        }
    }
}
