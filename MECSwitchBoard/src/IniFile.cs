/*
 * Parses the whole file once, in the constructor, into one key/value dictionary per section. It
 * also keeps the section names in the order they first appear. Read and GetSectionNames only query
 * that snapshot, so later changes to the file are not seen. A read failure is traced instead of
 * thrown, so the object can still be used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MECSwitchBoard
{
    /// <summary>
    /// Reads a Windows-style INI file: [section] headers, key=value lines and ';' comments.
    /// Section and key names are matched ignoring case; a missing file reads as empty.
    /// </summary>
    internal class IniFile
    {
        private const string CATEGORY = "Switchboard";
        /// <summary>
        /// The dictionary keeps no order, so this list records first-seen order; a repeated header
        /// is added only once.
        /// </summary>
        private readonly List<string> sectionNames = new List<string>();
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        internal IniFile(string path)
        {
            try
            {
                // Stays null until the first header, so key lines above every section are dropped.
                Dictionary<string, string> current = null;
                foreach (string rawLine in File.ReadAllLines(path))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith(";"))
                    {
                        continue;
                    }
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        // A repeated header, matched ignoring case, reopens the existing section
                        // and merges its keys.
                        if (!sections.TryGetValue(name, out current))
                        {
                            current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            sections.Add(name, current);
                            sectionNames.Add(name);
                        }
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    // eq > 0 drops lines without '=' and lines whose key would be empty, such as
                    // "=x".
                    if (current != null && eq > 0)
                    {
                        string key = line.Substring(0, eq).Trim();
                        // The first value wins: "a=1" then "A=2" in one section makes Read return
                        // "1".
                        if (!current.ContainsKey(key))
                        {
                            // Everything after the first '=' is the value, so "k=a=b" stores
                            // "a=b".
                            current.Add(key, line.Substring(eq + 1).Trim());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Reading INI file [{0}] failed: {1}", path, e.Message), CATEGORY);
            }
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the stored names.
        /// </summary>
        internal string[] GetSectionNames()
        {
            return sectionNames.ToArray();
        }

        /// <summary>
        /// The value of key in section, or an empty string when either is missing.
        /// </summary>
        internal string Read(string section, string key)
        {
            Dictionary<string, string> values;
            string value;
            if (sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
            {
                return value;
            }
            return string.Empty;
        }
    }
}
