using System;
using System.Net;

using Platform2;
using App.Device;
using Model;


namespace App.Shell
{
    public class DeviceInfo : IConfiguration
    {
        private bool isEnabled;

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        private int id;

        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        private AccessFlags station;

        public AccessFlags Station
        {
            get { return this.station; }
            set { this.station = value; }
        }

        private Sensitivity category;

        public Sensitivity Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        private String name;

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private int number;

        public int Number
        {
            get { return this.number; }
            set { this.number = value; }
        }

        private short rank;

        public short Rank
        {
            get { return this.rank; }
            set { this.rank = value; }
        }

        private short weight;

        public short Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        private int level;

        public int Level
        {
            get { return this.level; }
            set { this.level = value; }
        }

        private int slot;

        public int Slot
        {
            get { return this.slot; }
            set { this.slot = value; }
        }

        private FirewallDirection tier;

        public FirewallDirection Tier
        {
            get { return this.tier; }
            set { this.tier = value; }
        }

        private ScanFlags zone;

        public ScanFlags Zone
        {
            get { return this.zone; }
            set { this.zone = value; }
        }

        private ErrorState kind;

        public ErrorState Kind
        {
            get { return this.kind; }
            set { this.kind = value; }
        }

        private ErrorState backupKind;

        public ErrorState BackupKind
        {
            get { return this.backupKind; }
            set { this.backupKind = value; }
        }

        private IPAddress netmask = new IPAddress(0);

        public IPAddress Netmask
        {
            get { return this.netmask; }
            set { this.netmask = value; }
        }

        private IPAddress address = new IPAddress(0);

        public IPAddress Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        private int handle;

        public int Handle
        {
            get { return this.handle; }
            set { this.handle = value; }
        }

        private int version;

        public int Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        private int revision;

        public int Revision
        {
            get { return this.revision; }
            set { this.revision = value; }
        }

        private int speed;

        public int Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        private int depth;

        public int Depth
        {
            get { return this.depth; }
            set { this.depth = value; }
        }

        private int width;

        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        private int height;

        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        private int angle;

        public int Angle
        {
            get { return this.angle; }
            set { this.angle = value; }
        }

        private int offset;

        public int Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        private int length;

        public int Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        private int count;

        public int Count
        {
            get { return this.count; }
            set { this.count = value; }
        }

        private int limit;

        public int Limit
        {
            get { return this.limit; }
            set { this.limit = value; }
        }

        private int index;

        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        private int phase;

        public int Phase
        {
            get { return this.phase; }
            set { this.phase = value; }
        }

        private int step;

        public int Step
        {
            get { return this.step; }
            set { this.step = value; }
        }

        private int gain;

        public int Gain
        {
            get { return this.gain; }
            set { this.gain = value; }
        }

        private int bias;

        public int Bias
        {
            get { return this.bias; }
            set { this.bias = value; }
        }

        private int scale;

        public int Scale
        {
            get { return this.scale; }
            set { this.scale = value; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public int CompareWith(object other)
        {
            DeviceInfo info = other as DeviceInfo;
            if (info != null)
            {
                if (String.Compare(Name, info.Name, StringComparison.Ordinal) == 0)
                {
                    if (Version.CompareTo(info.Version) == 0)
                    {
                        if (Revision.CompareTo(info.Revision) == 0)
                        {
                            if (Depth.CompareTo(info.Depth) == 0)
                            {
                                if (Width.CompareTo(info.Width) == 0)
                                {
                                    if (IsEnabled.CompareTo(info.IsEnabled) == 0 &&
                                        ReferenceEquals(Tier, info.Tier) &&
                                        Kind.CompareTo(info.Kind) == 0 &&
                                        BackupKind.CompareTo(info.BackupKind) == 0)
                                    {
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }

                return -1;
            }

            return -1;
        }
    }
}
