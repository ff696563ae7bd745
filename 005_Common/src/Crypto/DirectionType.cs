/*
 * Holds a rule direction as one of three shared instances, one per DirectionKind value, built once
 * when the type initialises. Callers get instances from the static factories because the
 * constructor is private. FromValue maps a number to its instance and falls back to Outgoing, and
 * ToString yields localized text. Since each value has a single instance, two DirectionType
 * objects can be compared with ==.
 */
using System;
using System.Collections;//arraylist
using Common;

namespace Crypto
{
    public class DirectionType
    {
        private enum DirectionKind 
        { 
            Outgoing, 
            Incoming, 
            Both 
        }
    
        private DirectionKind kind;

        /// <summary>
        /// Gives the same instance as Outgoing(). Both has no named factory and is reached only
        /// through FromValue(2).
        /// </summary>
        public static DirectionType Default()
        {
            return FromValue((int)DirectionKind.Outgoing);
        }

        public static DirectionType Outgoing()
        {
            return FromValue((int)DirectionKind.Outgoing);
        }

        public static DirectionType Incoming()
        {
            return FromValue((int)DirectionKind.Incoming);
        }

        public int Value() 
        { 
            return (int)kind; 
        }

        public static DirectionType FromValue(int value)
        {
            // Undefined numbers such as 5 or -1 fall through to Default(), so this never returns
            // null.
            if(Enum.IsDefined(typeof(DirectionKind),(DirectionKind)value))
                return (DirectionType)instances[value];
            return Default();
        }

        public override String ToString()
        {
            switch (kind)
            {
                case DirectionKind.Outgoing:
                    return LocalizedText.GetText("F.FirewallRuleEdit.Outgoing");
                case DirectionKind.Incoming:
                    return LocalizedText.GetText("F.FirewallRuleEdit.Incoming");
                case DirectionKind.Both:
                    return LocalizedText.GetText("F.FirewallRuleEdit.Both");
                default:
                    return "";
            }
        }

        private DirectionType(DirectionKind value)
        {
            kind = value;
        }

        private static System.Collections.ArrayList CreateInstances()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            // Stops at the first undefined value, so the list index equals the enum value (0, 1,
            // 2), which FromValue's lookup depends on. The kinds must stay contiguous from zero.
            for (int index = 0; Enum.IsDefined(typeof(DirectionKind), (DirectionKind)index); index++)
            {
                list.Add(new DirectionType((DirectionKind)index));
            }
            return list;
        }
        private static System.Collections.ArrayList instances = CreateInstances();
    }
}
