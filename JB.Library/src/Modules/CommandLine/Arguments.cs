using System;
using System.Linq;

namespace JB.Modules.CommandLine
{
    /// <summary>
    /// The switches of a command line. A switch is a word starting with "/"; its value is the word after it.
    /// "x" and "/x" name the same switch, and the case of the name does not matter.
    /// </summary>
    public class Arguments
    {
        private static Arguments current;
        private readonly string[] words;

        /// <summary>
        /// The arguments of the running process (cached).
        /// </summary>
        public static Arguments Current
        {
            get
            {
                if (current == null)
                    current = new Arguments();
                return current;
            }
        }

        /// <summary>
        /// Reads the arguments of the running process (without the program name).
        /// </summary>
        public Arguments()
            : this(Environment.GetCommandLineArgs().Skip(1).ToArray())
        {
        }

        /// <summary>
        /// Reads the given argument words.
        /// </summary>
        public Arguments(string[] args)
        {
            words = args ?? new string[0];
        }

        /// <summary>
        /// True if the switch is given.
        /// </summary>
        public bool IsSet(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>
        /// The word after the switch; "" if the switch is the last word, null if it is not given.
        /// </summary>
        public string this[string name]
        {
            get
            {
                int index = IndexOf(name);
                if (index < 0)
                    return null;
                return index + 1 < words.Length ? words[index + 1] : string.Empty;
            }
        }

        private int IndexOf(string name)
        {
            string key = "/" + name.TrimStart('/');
            return Array.FindIndex(words, w => string.Equals(w, key, StringComparison.OrdinalIgnoreCase));
        }
    }
}
