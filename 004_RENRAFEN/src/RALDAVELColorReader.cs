/*
 * Reads colour entries from an INI-style text file into an observable list of ColorGroup items,
 * each holding one colour code and the name of the section it appeared under. getCollection parses
 * the file once and caches the result in List. If any exception occurs while reading, it closes
 * the file and instead returns a fixed list of 40 built-in colours in three groups. The colour
 * picker shows this list grouped by GroupName.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;

// Farben als ColorCode aus Ini-Datei auslesen

namespace RENRAFEN
{

    /// <summary>
    /// The parse state (reader, current group and code, current line) is kept in fields and carried
    /// from one line to the next inside getCollection.
    /// </summary>
    public class RALDAVELColorReader
    {
        // privates Feld
        System.IO.TextReader reader;

        string FileName;

        // zugrunde liegende Felder unseres Private Colors
        private string groupName;
        /// <summary>
        /// The last colour code seen in the current section, or null right after a section header;
        /// while it is non-null, every line read adds an entry with it.
        /// </summary>
        private string colorCode;

        // Line to be read
        String line;

        /// <summary>
        /// One instance is one colour: ColorCode is the raw text of a "#" line and GroupName is the
        /// section it appeared under, which the picker uses for grouping.
        /// </summary>
        public class ColorGroup
        {
            public string ColorCode { get; set; }
            public string GroupName { get; set; }

            public ColorGroup()
            { }
        }

        /// <summary>
        /// A cache filled by getCollection; once it has entries, later calls return this same
        /// instance.
        /// </summary>
        ObservableCollection<ColorGroup> List = new ObservableCollection<ColorGroup>();

        /// <summary>
        /// Only stores the path; the file is not opened until getCollection runs.
        /// </summary>
        public RALDAVELColorReader(string _FileName)
        {
            // Readfilename setzen
            FileName = _FileName;
        }

        /// <summary>
        /// Returns the cached list, the parsed file or the built-in list. A readable file with no
        /// "#" lines returns an empty list, not the defaults; because the cache is then still
        /// empty, the next call reads the file again.
        /// </summary>
        public ObservableCollection<ColorGroup> getCollection()
        {
            if (List.Count > 0)
                return List;

            reader = null;
            try
            {
                reader = System.IO.File.OpenText(FileName);
                line = reader.ReadLine();
                while (line != null)
                {
                    if (line.StartsWith("["))
                    {
                        // The name is the text between the first and last character, so "[Warm]"
                        // gives "Warm"; a lone "[" leads to Substring(1, -1), which throws and
                        // sends the whole read to the default list.
                        groupName = line.Substring(1, line.Length - 2);
                        // Resetting the code means the header line itself adds no entry, and the
                        // new section stays empty until its first "#" line.
                        colorCode = null;
                    }
                    if (line.StartsWith("#"))
                    {
                        // The whole line, including any trailing text or spaces, becomes the code;
                        // it is not checked here, so an invalid code only shows up when the picker
                        // fails to parse it.
                        colorCode = line;
                    }
                    // The code is not cleared after use, so after a "#" line every later line in
                    // the section, blank ones included, adds another entry with that same code:
                    // "[A]", "#FF0000", "" gives two "#FF0000" entries in group "A". Lines before
                    // the first header carry a null group name.
                    if (colorCode != null)
                    {
                        //Farben lesen der einzelnen Kategorien
                        ColorGroup newColor = new ColorGroup();
                        newColor.ColorCode = colorCode;
                        newColor.GroupName = groupName; List.Add(newColor);
                    }

                    line = reader.ReadLine();
                }
                reader.Close();
                return List;
            }
            catch 
            {
                // reader is still null if OpenText itself failed, for example for a missing file,
                // so only an opened reader is closed.
                if (reader != null)
                    reader.Close();
            }
            // Entries added before the failure stay in the cached List, so a later call returns
            // those entries, while this call returns a separate default list.
            return getDefaultList();
        }


        /// <summary>
        /// Builds a new list on every call and does not store it in the cache, so a later
        /// getCollection tries the file again.
        /// </summary>
        private ObservableCollection<ColorGroup> getDefaultList()
        {
            // This local List hides the field of the same name.
            ObservableCollection<ColorGroup> List = new ObservableCollection<ColorGroup>();

            // The first group holds twelve entries; the codes are six-digit #RRGGBB, which
            // ColorConverter reads as fully opaque.
            ColorGroup newColor1 = new ColorGroup();
            newColor1.ColorCode = "#FFB2B2";
            newColor1.GroupName = "Helle Pastelfarben";
            List.Add(newColor1);

            ColorGroup newColor2 = new ColorGroup();
            newColor2.ColorCode = "#FFD9B2";
            newColor2.GroupName = "Helle Pastelfarben";
            List.Add(newColor2);

            ColorGroup newColor3 = new ColorGroup();
            newColor3.ColorCode = "#FFFFB2";
            newColor3.GroupName = "Helle Pastelfarben";
            List.Add(newColor3);

            ColorGroup newColor4 = new ColorGroup();
            newColor4.ColorCode = "#D9FFB2";
            newColor4.GroupName = "Helle Pastelfarben";
            List.Add(newColor4);

            ColorGroup newColor5 = new ColorGroup();
            newColor5.ColorCode = "#B2FFB2";
            newColor5.GroupName = "Helle Pastelfarben";
            List.Add(newColor5);

            ColorGroup newColor6 = new ColorGroup();
            newColor6.ColorCode = "#B2FFD9";
            newColor6.GroupName = "Helle Pastelfarben";
            List.Add(newColor6);

            ColorGroup newColor7 = new ColorGroup();
            newColor7.ColorCode = "#B2FFFF";
            newColor7.GroupName = "Helle Pastelfarben";
            List.Add(newColor7);

            ColorGroup newColor8 = new ColorGroup();
            newColor8.ColorCode = "#B2D9FF";
            newColor8.GroupName = "Helle Pastelfarben";
            List.Add(newColor8);

            ColorGroup newColor9 = new ColorGroup();
            newColor9.ColorCode = "#B2B2FF";
            newColor9.GroupName = "Helle Pastelfarben";
            List.Add(newColor9);

            ColorGroup newColor10 = new ColorGroup();
            newColor10.ColorCode = "#D9B2FF";
            newColor10.GroupName = "Helle Pastelfarben";
            List.Add(newColor10);

            ColorGroup newColor11 = new ColorGroup();
            newColor11.ColorCode = "#FFB2FF";
            newColor11.GroupName = "Helle Pastelfarben";
            List.Add(newColor11);

            ColorGroup newColor12 = new ColorGroup();
            newColor12.ColorCode = "#FFB2D9";
            newColor12.GroupName = "Helle Pastelfarben";
            List.Add(newColor12);


            // Entries 13 to 24 form the second group of twelve.
            ColorGroup newColor13 = new ColorGroup();
            newColor13.ColorCode = "#B24747";
            newColor13.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor13);

            ColorGroup newColor14 = new ColorGroup();
            newColor14.ColorCode = "#B27D47";
            newColor14.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor14);

            ColorGroup newColor15 = new ColorGroup();
            newColor15.ColorCode = "#B2B247";
            newColor15.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor15);

            ColorGroup newColor16 = new ColorGroup();
            newColor16.ColorCode = "#7DB247";
            newColor16.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor16);

            ColorGroup newColor17 = new ColorGroup();
            newColor17.ColorCode = "#47B247";
            newColor17.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor17);

            ColorGroup newColor18 = new ColorGroup();
            newColor18.ColorCode = "#47B27D";
            newColor18.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor18);

            ColorGroup newColor19 = new ColorGroup();
            newColor19.ColorCode = "#47B2B2";
            newColor19.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor19);

            ColorGroup newColor20 = new ColorGroup();
            newColor20.ColorCode = "#477DB2";
            newColor20.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor20);

            ColorGroup newColor21 = new ColorGroup();
            newColor21.ColorCode = "#4747B2";
            newColor21.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor21);

            ColorGroup newColor22 = new ColorGroup();
            newColor22.ColorCode = "#7D47B2";
            newColor22.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor22);

            ColorGroup newColor23 = new ColorGroup();
            newColor23.ColorCode = "#B247B2";
            newColor23.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor23);

            ColorGroup newColor24 = new ColorGroup();
            newColor24.ColorCode = "#B2477D";
            newColor24.GroupName = "Dunkle Pastelfarben";
            List.Add(newColor24);


            // Entries 25 to 40, sixteen codes, form the third group.
            ColorGroup newColor25 = new ColorGroup();
            newColor25.ColorCode = "#002B36";
            newColor25.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor25);

            ColorGroup newColor26 = new ColorGroup();
            newColor26.ColorCode = "#073642";
            newColor26.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor26);

            ColorGroup newColor27 = new ColorGroup();
            newColor27.ColorCode = "#586E75";
            newColor27.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor27);

            ColorGroup newColor28 = new ColorGroup();
            newColor28.ColorCode = "#657B83";
            newColor28.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor28);

            ColorGroup newColor29 = new ColorGroup();
            newColor29.ColorCode = "#839496";
            newColor29.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor29);

            ColorGroup newColor30 = new ColorGroup();
            newColor30.ColorCode = "#93A1A1";
            newColor30.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor30);

            ColorGroup newColor31 = new ColorGroup();
            newColor31.ColorCode = "#EEE8D5";
            newColor31.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor31);

            ColorGroup newColor32 = new ColorGroup();
            newColor32.ColorCode = "#FDF6E3";
            newColor32.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor32);

            ColorGroup newColor33 = new ColorGroup();
            newColor33.ColorCode = "#B58900";
            newColor33.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor33);

            ColorGroup newColor34 = new ColorGroup();
            newColor34.ColorCode = "#CB4B16";
            newColor34.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor34);

            ColorGroup newColor35 = new ColorGroup();
            newColor35.ColorCode = "#DC322F";
            newColor35.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor35);

            ColorGroup newColor36 = new ColorGroup();
            newColor36.ColorCode = "#D33682";
            newColor36.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor36);

            ColorGroup newColor37 = new ColorGroup();
            newColor37.ColorCode = "#6C71C4";
            newColor37.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor37);

            ColorGroup newColor38 = new ColorGroup();
            newColor38.ColorCode = "#268BD2";
            newColor38.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor38);

            ColorGroup newColor39 = new ColorGroup();
            newColor39.ColorCode = "#2AA198";
            newColor39.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor39);

            ColorGroup newColor40 = new ColorGroup();
            newColor40.ColorCode = "#859900";
            newColor40.GroupName = "Solarisierte Pastelfarben";
            List.Add(newColor40);

            return List;
        }

    }
}
