/*
 * Holds five values describing a profile: an identifier, name, address, label and enabled flag.
 * The constructor sets all of them, and each can be read or replaced through its own property. No
 * property checks or converts its value, so null strings are kept as given, and any later setter
 * call replaces the constructor's value.
 */
using System;
using System.Runtime.CompilerServices;

namespace ActionHandlers
{
    internal class ProfileInfo
    {
        private UIntPtr identifier;
        private String name;
        private String address;
        private String label;
        private Boolean enabled;

        /// <summary>
        /// Assigns through the setters, each of which stores its argument unchanged in the matching
        /// field.
        /// </summary>
        public ProfileInfo(UIntPtr identifier, String name, String address, String label, Boolean enabled)
        {
            this.Identifier = identifier;
            this.Name = name;
            this.Address = address;
            this.Label = label;
            this.Enabled = enabled;
        }

        /// <summary>
        /// UIntPtr is pointer-sized, so the identifier holds 32 or 64 bits depending on the
        /// process.
        /// </summary>
        public UIntPtr Identifier
        {
            get
            {
                return this.identifier;
            }
            set
            {
                this.identifier = value;
            }
        }

        public String Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public String Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        public String Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }

        public Boolean Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }
    }
}
