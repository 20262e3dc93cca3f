using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SyreVia
{
    /// <summary>
    /// Reads a Windows INI file in the ANSI code page (1252): [sections], key=value lines and ';'
    /// comments. Sections and keys are matched without regard to case; the first value of a key is
    /// the one kept. A file that can't be read throws.
    /// </summary>
    public class IniParser
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniParser(string iniPath)
        {
            string section = string.Empty;
            foreach (string linha in File.ReadAllLines(iniPath, Encoding.GetEncoding(1252)))
            {
                string line = linha.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int igual = line.IndexOf('=');
                if (igual < 0)
                    continue;
                string key = section + "\n" + line.Substring(0, igual).Trim();
                if (!settings.ContainsKey(key))
                    settings[key] = line.Substring(igual + 1).Trim();
            }
        }

        public string GetSetting(string section, string key)
        {
            string value;
            return settings.TryGetValue(section + "\n" + key, out value) ? value : null;
        }
    }
}
