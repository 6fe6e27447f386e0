using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace JB.Modules.WindowPositioning
{
    /// <summary>
    /// Per-user store of window positions and window properties, one entry per window class, kept in
    /// %APPDATA%\JB\&lt;program&gt;\WindowPositions.xml.
    /// </summary>
    public class WindowPositionStorage
    {
        private static WindowPositionStorage current;
        private readonly string fileName;
        private readonly Dictionary<string, Dictionary<string, string>> windows = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The store of the current user and program.</summary>
        public static WindowPositionStorage Current
        {
            get
            {
                if (current == null)
                {
                    Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    current = new WindowPositionStorage(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "JB", program.GetName().Name, "WindowPositions.xml"));
                }
                return current;
            }
        }

        internal WindowPositionStorage(string fileName)
        {
            this.fileName = fileName;
            if (!File.Exists(fileName))
                return;
            try
            {
                foreach (XElement window in XDocument.Load(fileName).Root.Elements("Window"))
                    windows[(string)window.Attribute("Name")] = window.Elements("Property")
                        .ToDictionary(p => (string)p.Attribute("Name"), p => (string)p.Attribute("Value"));
            }
            catch (Exception)
            {
                // A damaged file starts the store afresh.
                windows.Clear();
            }
        }

        /// <summary>
        /// The stored values of the window. The first call for a window puts it back where it was last
        /// closed and keeps its position when it closes again.
        /// </summary>
        public WindowPosition this[Window window]
        {
            get
            {
                new WindowPositioning(window);
                return Get(window.GetType().FullName);
            }
        }

        internal WindowPosition Get(string windowName)
        {
            Dictionary<string, string> properties;
            if (!windows.TryGetValue(windowName, out properties))
                windows[windowName] = properties = new Dictionary<string, string>();
            return new WindowPosition(properties, Save);
        }

        /// <summary>Forgets every stored position and window property.</summary>
        public void ResetWindowPositions()
        {
            windows.Clear();
            Save();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            new XDocument(new XElement("WindowPositions", windows.Select(w => new XElement("Window",
                new XAttribute("Name", w.Key),
                w.Value.Select(p => new XElement("Property", new XAttribute("Name", p.Key), new XAttribute("Value", p.Value))))))).Save(fileName);
        }
    }
}
