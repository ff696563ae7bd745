/*
 * Moves one rule between a stored configuration entry and a scan profile. The constructor keeps
 * the entry and a clone of it. CopyToEntry loads the entry's fields and two formatted number
 * ranges into the profile. ApplyAndSchedule validates the profile, writes its values back, and
 * creates and appends an entry when none was given. Each range is stored as a first number, a last
 * number and a mode code from GetRangeMode, and FormatRange turns it back into text.
 */
using System;
using System.Globalization;
using JalviBex.Mobile.AntiVirus;

using App.Platform;
using Platform;
using App.Shell;
using Platform2;
using App.Device;
using Commands;

namespace ActionHandlers
{
    class SignatureUpdater : EngineHolder, IRecordMatcher
    {
        private const int DefaultPriority = 5;
        private const int RangeMax = 65535;
        private const int RangeMin = 0;

        private IScanProfile profile;
        private IConfiguration entry;
        private IConfiguration originalEntry;
        private ILayoutMetrics metrics;
        private String key;

        public int MaxPort()
        {
            return RangeMax;
        }
        public int Priority()
        {
            return DefaultPriority;
        }

        public SignatureUpdater(IScanProfile scanProfile, ILayoutMetrics layoutMetrics, IConfiguration configuration, String entryKey)
        {
            profile = scanProfile;
            metrics = layoutMetrics;
            entry = configuration;
            key = entryKey;

            // The clone is a snapshot for the later CompareWith check. It stays null for a new
            // rule, where isNew decides flagging on its own.
            if (configuration != null)
                originalEntry = (IConfiguration) configuration.Clone();
        }

        private SignatureUpdater()
        {
        }

        public void CopyToEntry()
        {
            if (CurrentEntry() == null)
                return;

            // Passes true only when the AccessFlags.B bit is set in the Station bitmask.
            profile.FieldsEnabled = (CurrentEntry().Station & AccessFlags.B) == AccessFlags.B;
            profile.EnableRule = CurrentEntry().IsEnabled;
            profile.RuleName = CurrentEntry().Name;
            profile.Protocol = CurrentEntry().Kind;
            profile.Direction = CurrentEntry().Tier;

            // FormatRange assigns both refs in every branch, so the second range call can reuse
            // these variables.
            String low = String.Empty;
            String high = String.Empty;

            FormatRange((Category) CurrentEntry().Handle, CurrentEntry().Version, CurrentEntry().Revision, ref low, ref high);
            profile.StartPort = low;
            profile.EndPort = high;
            profile.ExistingProtocol = CurrentEntry().BackupKind;

            FormatRange((Category) CurrentEntry().Speed, CurrentEntry().Depth, CurrentEntry().Width, ref low, ref high);
            profile.ExistingStartPort = low;
            profile.ExistingEndPort = high;
        }
        
        public bool ApplyAndSchedule()
        {
            // Rejects an empty profile.RuleName, which is later stored as Name, before any range check,
            // so only profile.ShowRuleNameError runs.
            if (profile.RuleName.Length == 0)
            {
                profile.ShowRuleNameError();
                return false;
            }
            // A null profile.ExistingStartPort is accepted and leaves Depth unchanged, but empty text is rejected.
            if (profile.StartPort.Length == 0 || (profile.ExistingStartPort != null && profile.ExistingStartPort.Length == 0))
            {
                profile.ShowPortsError();
                return false;
            }

            bool isNew = (entry == null);

		    if (isNew) 
            {
                entry = new DeviceInfo();
                // The zone flags of a new entry depend on profile.IsEditable, which adds ScanFlags.F to
                // ScanFlags.b.
                if (profile.IsEditable)
                    entry.Zone = ScanFlags.b | ScanFlags.F;
                else
                    entry.Zone = ScanFlags.b;
		    }

		    CurrentEntry().IsEnabled = profile.EnableRule;
            CurrentEntry().Name = profile.RuleName;
		    CurrentEntry().Kind = profile.Protocol;
		    CurrentEntry().Tier = profile.Direction;
		    CurrentEntry().Version = Convert.ToInt32(profile.StartPort, CultureInfo.InvariantCulture);
		    CurrentEntry().Revision = Convert.ToInt32(profile.EndPort, CultureInfo.InvariantCulture);
		    // The mode comes from the parsed values: 10 and 10 give 1, 0 and 65535 give 0, and 10
		    // and 20 give 4.
		    CurrentEntry().Handle = GetRangeMode(CurrentEntry().Version, CurrentEntry().Revision);
		    CurrentEntry().BackupKind = profile.ExistingProtocol;
		    
            if (profile.ExistingStartPort != null)
            {
			    CurrentEntry().Depth = Convert.ToInt32(profile.ExistingStartPort, CultureInfo.InvariantCulture);
		    }
		    if (profile.ExistingEndPort != null)
            {
			    CurrentEntry().Width = Convert.ToInt32(profile.ExistingEndPort, CultureInfo.InvariantCulture);
		    }
		    // Uses the current Depth and Width, which keep their earlier values when profile.ExistingStartPort or
		    // profile.ExistingEndPort is null.
		    CurrentEntry().Speed = GetRangeMode(CurrentEntry().Depth, CurrentEntry().Width);

		    // Appends only after every field is set, so the stored item is complete.
		    if (isNew)
			    AppendEntry();

		    // A new entry always flags the collection; an edited one flags it only when it differs
		    // from the snapshot.
		    if (isNew || (originalEntry != null && originalEntry.CompareWith(entry) != 0)) 
            {
                App.Device.Dispatcher.GetInstance().GetRules(key, (byte) metrics.MaxTextWidth).Save(true);
		    }
		    return true;
        }

        public bool IsRangeValid(String from, String to)
        {
            // Empty text on either side fails, and otherwise equal values pass: "5","5" gives true
            // and "7","3" gives false.
            if (from.Length == 0 || to.Length == 0)
			    return false;

		    return Convert.ToInt32(from, CultureInfo.InvariantCulture) <= Convert.ToInt32(to, CultureInfo.InvariantCulture);
        }

        private IConfiguration CurrentEntry()
        {
            return entry;
        }

        private static void FormatRange(Category mode, int first, int last, ref String low, ref String high)
        {
		    // Category.E ignores first and last and always shows 0 to 65535.
		    if (mode == Category.E) 
            {
			    low = 0.ToString(CultureInfo.CurrentCulture);
			    high = 65535.ToString(CultureInfo.CurrentCulture);
			
		    } 
            else if (mode == Category.a) 
            {
                high = first.ToString(CultureInfo.CurrentCulture);
                low = high;

		    } 
            else
            {
                low = first.ToString(CultureInfo.CurrentCulture);
                high = last.ToString(CultureInfo.CurrentCulture);
		    }
	    }

        private static int GetRangeMode(int first, int last)
        {
		    // Tested first, so a 0..0 range returns 1, not 0.
		    if (first == last)
			    return 1;

		    if (first == 0 && last == 65535)
			    return 0;

		    return 4;
	    }

        private void AppendEntry()
        {
		    try 
            {
			    ItemCollection items = App.Device.Dispatcher.GetInstance().GetRules(key, (byte) metrics.MaxTextWidth);
			    // Numbers the entry one past the last item, so a last Number of 12 gives 13.
			    entry.Number = items[items.Count - 1].Number + 1;
			    items.Add(entry);

		    } 
            catch (Exception)
            {
                // Any failure in the lookup or append ends here, and ApplyAndSchedule still
                // returns true.
                EngineHolder.GetEngine().GetSession().ReportError(ScanState.D);
            }
	    }
    }
}
