/*
 * Represents each automatic-update mode as one shared instance, built once into a static list in
 * enum order, so equal modes are the same object. The factory accessors and Get pick an instance
 * by using the enum value as the list index. FromName searches that list by Name, ignoring case,
 * and throws SettingParseException when nothing matches. ToString turns Name into a localization
 * key.
 */
using Localizer = Common.LocalizedText;

namespace App.Platform
{
    using System;
    using System.Collections;

    public class AutomaticUpdatesMode
    {
        private UpdateMode mode;
        /// <summary>
        /// The static initializer fills this before any member of the class runs, so Get can index
        /// it without a null check.
        /// </summary>
        static ArrayList modes = CreateModes();

        [System.Runtime.CompilerServices.SpecialName]
        public static AutomaticUpdatesMode All()
        {
            return Get(UpdateMode.Always);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static AutomaticUpdatesMode InHomeNetwork()
        {
            return Get(UpdateMode.InHomeNetwork);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static AutomaticUpdatesMode Never()
        {
            return Get(UpdateMode.Never);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static ArrayList Values()
        {
            // Hands out the shared list itself, whose order and contents Get and FromName depend
            // on.
            return modes;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string Name()
        {
            string name = null;

            switch (mode)
            {
                case UpdateMode.Always:
                    name = "Always";
                    break;

                case UpdateMode.InHomeNetwork:
                    name = "InHomeNetwork";
                    break;

                case UpdateMode.Never:
                    name = "Never";
                    break;

                default:
                    name = "";
                    break;
            }

            return name;
        }

        public static AutomaticUpdatesMode FromName(string name)
        {
            AutomaticUpdatesMode result = null;

            foreach (AutomaticUpdatesMode candidate in Values())
            {
                // A null name never compares equal to any mode's Name, so it falls through to the
                // exception.
                if (String.Compare(name, candidate.Name(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = candidate;
                    break;
                }
            }

            if (result == null)
            {
                throw new SettingParseException();
            }

            return result;
        }

        public override string ToString()
        {
            // For Never the key becomes Common.AutomaticUpdatesMode.Never.
            string key = "Common.AutomaticUpdatesMode." + Name();
            string text = Localizer.GetText(key);
            return text;
        }

        enum UpdateMode
        {
            Always = 0,
            InHomeNetwork = 1,
            Never = 2,
        }

        private AutomaticUpdatesMode(UpdateMode value)
        {
            mode = value;
        }

        static ArrayList CreateModes()
        {
            ArrayList list = new ArrayList();

            // Stops at the first undefined value, so only values running contiguously from 0 are
            // added. This keeps each mode at the index equal to its enum value, e.g. Never (2) at
            // modes[2].
            for (int index = 0; Enum.IsDefined(typeof(UpdateMode), (UpdateMode)index); index++)
            {
                list.Add(new AutomaticUpdatesMode((UpdateMode)index));
            }

            return list;
        }

        private static AutomaticUpdatesMode Get(UpdateMode value)
        {
            return (AutomaticUpdatesMode)modes[(int)value];
        }
    }
}
