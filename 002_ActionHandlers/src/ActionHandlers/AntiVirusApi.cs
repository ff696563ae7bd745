namespace ActionHandlers
{
    using System.Collections.Generic;
    using JalviBex.Mobile.AntiVirus;

    /// <summary>
    /// The actions the infected-file screens take on one or several items of the session's list.
    /// </summary>
    internal static class AntiVirusApi
    {
        public static bool CanRemove(IScanSession session, uint id)
        {
            return session.GetResourceGuard().CanRemove(id);
        }

        /// <summary>Releases the item from quarantine.</summary>
        public static void Release(IScanSession session, uint id)
        {
            session.GetResourceGuard().TryQuarantine(id);
        }

        /// <returns>The items that could not be deleted.</returns>
        public static List<uint> Delete(IScanSession session, IList<uint> ids)
        {
            List<uint> failed = new List<uint>();
            foreach (uint id in ids)
            {
                if (session.GetResourceGuard().CanRemove(id))
                {
                    session.GetResourceGuard().Remove(id);
                }
                else
                {
                    failed.Add(id);
                }
            }
            return failed;
        }

        public static void Release(IScanSession session, IList<uint> ids)
        {
            foreach (uint id in ids)
            {
                session.GetResourceGuard().TryQuarantine(id);
            }
        }
    }
}
