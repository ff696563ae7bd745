/*
 * Provides a fixed set of three shared instances standing for the update choices, built once from
 * the private Choice enum when the class is first used. The static list is both the lookup table
 * for the Always, InHomeNetwork and Never properties and the search space for Parse. Name gives
 * the text that Parse matches. ToString gives display text looked up in LocalizedText under an id
 * built from Name.
 */
using System;
using System.Collections;

namespace Common
{
    public class AutomaticUpdatesMode
    {
        enum Choice { Always, InHomeNetwork, Never }
        Choice Mode;

        private AutomaticUpdatesMode(Choice value) { Mode = value; }

        private static ArrayList FModes = AutomaticUpdatesMode.CreateList();

        private static ArrayList CreateList()
        {
            ArrayList list = new ArrayList();
            // The loop starts at Always and runs while the cast value is still a defined Choice,
            // so Choice must stay contiguous from its first member. With the current three members
            // it adds instances for 0, 1 and 2, and stops at 3.
            for (int value = (int)Choice.Always; Enum.IsDefined(typeof(Choice), (Choice)value); value++)
            {
                list.Add(new AutomaticUpdatesMode((Choice)value));
            }
            return list;
        }

        public static AutomaticUpdatesMode Always { get { return Get(Choice.Always); } }
        public static AutomaticUpdatesMode InHomeNetwork { get { return Get(Choice.InHomeNetwork); } }
        public static AutomaticUpdatesMode Never { get { return Get(Choice.Never); } }
        /// <summary>
        /// Returns the same list that Get indexes, not a copy, so any change a caller makes to it
        /// changes what the static properties return.
        /// </summary>
        public static ArrayList Items { get { return FModes; } }

        private static AutomaticUpdatesMode Get(Choice value)
        {
            // Works only because CreateList adds the instances in enum order, which makes each
            // list index equal the Choice value.
            return (AutomaticUpdatesMode)FModes[(int)value];
        }

        public string Name
        {
            get
            {
                string name = null;
                switch (this.Mode)
                {
                    case Choice.Always:
                        name = "Always";
                        break;
                    case Choice.InHomeNetwork:
                        name = "InHomeNetwork";
                        break;
                    case Choice.Never:
                        name = "Never";
                        break;
                    default:
                        name = "";
                        break;
                }
                return name;
            }
        }

        public static AutomaticUpdatesMode Parse(string s)
        {
            AutomaticUpdatesMode result = null;
            foreach (AutomaticUpdatesMode item in AutomaticUpdatesMode.Items)
            {
                // Compares ordinally and ignores case, so "never" and "NEVER" both give Never. A
                // null or unknown s matches no item and falls through to the throw.
                if (string.Compare(s, item.Name, StringComparison.OrdinalIgnoreCase) == 0) { result = item; break; }
            }
            if (result == null) { throw new ErrorCodeException(); }
            return result;
        }

        public override string ToString()
        {
            // For example, Never looks up the id "Common.AutomaticUpdatesMode.Never".
            string id = "Common.AutomaticUpdatesMode." + this.Name;
            string text = LocalizedText.GetText(id);
            return text;
        }
    }
}
