using System;
using System.Collections.Generic;
using System.Text;

namespace JB.IO
{
    /// <summary>
    /// An INI file ("[Section]" lines followed by "Key=Value" lines). Every read and every write goes
    /// to the file itself, so nothing is cached between calls.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// Path of the INI file.
        /// </summary>
        public string FileName { get; private set; }

        public IniFile(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// One section of the file.
        /// </summary>
        public Section this[string section]
        {
            get { return new Section(this, section); }
        }

        /// <summary>
        /// A section of an <see cref="IniFile"/>; its indexer reads and writes the keys.
        /// </summary>
        public class Section
        {
            private readonly IniFile file;

            /// <summary>
            /// Name of the section.
            /// </summary>
            public string Name { get; private set; }

            internal Section(IniFile file, string name)
            {
                this.file = file;
                Name = name;
            }

            /// <summary>
            /// Value of the key; "" if the file, section or key does not exist. Setting it saves the file.
            /// </summary>
            public string this[string key]
            {
                get { return file.Read(Name, key); }
                set { file.Write(Name, key, value); }
            }
        }

        private List<string> ReadLines()
        {
            if (!System.IO.File.Exists(FileName))
                return new List<string>();
            return new List<string>(System.IO.File.ReadAllLines(FileName, Encoding.UTF8));
        }

        private static bool IsSectionLine(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.EndsWith("]");
        }

        private static bool IsSection(string line, string section)
        {
            return IsSectionLine(line)
                && string.Equals(line.Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Index of the line holding the key in the section, -1 if none. sectionEnd is the index
        /// where a new key of the section is inserted (-1 if the section does not exist).
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsSectionLine(lines[i]))
                {
                    if (inSection)
                        return -1;
                    inSection = IsSection(lines[i], section);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection)
                    continue;
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
                if (lines[i].Trim().Length > 0)
                    sectionEnd = i + 1;
            }
            return -1;
        }

        private string Read(string section, string key)
        {
            List<string> lines = ReadLines();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            if (index < 0)
                return string.Empty;
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        private void Write(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            string line = key + "=" + (value ?? string.Empty);
            if (index >= 0)
                lines[index] = line;
            else if (sectionEnd >= 0)
                lines.Insert(sectionEnd, line);
            else
            {
                if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                    lines.Add(string.Empty);
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            System.IO.File.WriteAllLines(FileName, lines.ToArray(), new UTF8Encoding(false));
        }
    }
}
