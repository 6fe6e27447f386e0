using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JB.Modules.WindowPositioning
{
    /// <summary>
    /// The stored values of one window (its bounds and whatever the window stores, e.g. expander states or
    /// column widths). Values are kept as invariant text and written to the storage at once.
    /// </summary>
    public class WindowPosition
    {
        private readonly Dictionary<string, string> properties;
        private readonly Action save;

        internal WindowPosition(Dictionary<string, string> properties, Action save)
        {
            this.properties = properties;
            this.save = save;
        }

        /// <summary>
        /// The stored value converted to T, or defaultValue when nothing is stored or the stored value is no T.
        /// </summary>
        public T GetWindowProperty<T>(string name, T defaultValue)
        {
            string text;
            if (!properties.TryGetValue(name, out text))
                return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>Stores the value (null removes it).</summary>
        public void SetWindowProperty(string name, object value)
        {
            if (value == null)
                properties.Remove(name);
            else
                properties[name] = TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
            save();
        }
    }
}
