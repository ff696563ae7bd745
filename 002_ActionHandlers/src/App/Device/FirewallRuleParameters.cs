/*
 * Supplies the choice objects that a firewall rule edit dialog lists for traffic direction and
 * protocol, and each object's label comes from ToString. Direction objects are shared single
 * instances fetched by numeric code. Protocol objects are created freely around an ErrorState
 * value.
 */
using System;
using System.Collections;
using App.Platform;
using Model;
using Localizer = Common.LocalizedText;
namespace App.Device
{
    /// <summary>
    /// For firewall rule edit dialog.
    /// </summary>
    public class FirewallDirection
    {
        /// <summary>
        /// Private, so only CreateInstances builds objects, which keeps exactly one per kind.
        /// </summary>
        private FirewallDirection(DirectionKind value)
        { kind = value; }
        private DirectionKind kind = 0;
        public int Code
        { get { return (int)kind; } }
        public static FirewallDirection GetOutgoing
        { get { return FromCode((int)DirectionKind.Outgoing); } }
        public static FirewallDirection GetIncoming
        { get { return FromCode((int)DirectionKind.Incoming); } }
        public static FirewallDirection GetBoth
        { get { return FromCode((int)DirectionKind.Both); } }
        /// <summary>
        /// Undefined codes fall back to Outgoing, so FromCode(5) yields the code 0 instance. A
        /// valid code always returns the same shared object.
        /// </summary>
        public static FirewallDirection FromCode(int code)
        {
            if(Enum.IsDefined(typeof(DirectionKind), (DirectionKind)code))
            {
                // The list index equals the code because CreateInstances adds one instance per
                // enum value, in order from 0.
                return (FirewallDirection)instances[code];
            }
            else return GetOutgoing;
        }
        private enum DirectionKind { Outgoing, Incoming, Both }
        private static ArrayList CreateInstances()
        {
            ArrayList list = new ArrayList();
            int i = 0;
            // Stops at the first undefined value, which relies on the enum values running 0, 1, 2
            // without gaps.
            while(Enum.IsDefined(typeof(DirectionKind), (DirectionKind)i))
            {
                list.Add(new FirewallDirection((DirectionKind)i));
                i++;
            }
            return list;
        }
        private static ArrayList instances = CreateInstances();
        public override string ToString()
        {
            switch(kind)
            {
                case DirectionKind.Outgoing:
                    return Localizer.GetText("F.FirewallRuleEdit.Outgoing");
                case DirectionKind.Incoming:
                    return Localizer.GetText("F.FirewallRuleEdit.Incoming");
                case DirectionKind.Both:
                    return Localizer.GetText("F.FirewallRuleEdit.Both");
            }
            // Reached only for a kind outside the three cases, giving an empty label.
            return "";
        }
    }

    /// <summary>
    /// For firewall rule edit dialog.
    /// </summary>
    public class ProtocolSelection
    {
        public ProtocolSelection(ErrorState value)
        {
            Value = value;
        }
        private ErrorState protocol;
        public ErrorState Value
        { get { return protocol; } set { protocol = value; } }
        public override string ToString()
        {
            // Any other value gets an empty label.
            switch(Value)
            {
                case ErrorState.Tcp:
                    return "TCP";
                case ErrorState.Udp:
                    return "UDP";
            }
            return "";
        }
    }
}
