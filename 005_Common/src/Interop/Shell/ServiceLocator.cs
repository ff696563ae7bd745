using System.Collections.Generic;
using Interop.Ui;
using NativeInterop;

namespace Interop.Shell
{
    /// <summary>
    /// The objects a scan session works with: the rules of the reports it gives, the session and the engine service.
    /// </summary>
    internal static class ServiceLocator
    {
        private static readonly IStatusRules rules = new StatusRules();
        private static ISessionEvents session;
        private static IOptionsSource options;

        public static IStatusRules Rules()
        {
            return rules;
        }

        public static ISessionEvents Session()
        {
            lock (rules)
            {
                if (session == null)
                {
                    session = new FileScanner();
                }
                return session;
            }
        }

        public static IOptionsSource Options()
        {
            lock (rules)
            {
                if (options == null)
                {
                    options = new ServiceControlApi();
                }
                return options;
            }
        }

        /// <summary>The report types that are wanted; a report is given when its type is one of them.</summary>
        private class StatusRules : IStatusRules
        {
            private readonly List<FileType> types = new List<FileType>();

            public bool Report(FileType type, params string[] values)
            {
                return Contains(type);
            }

            public void Add(params FileType[] add)
            {
                lock (types)
                {
                    foreach (FileType type in add)
                    {
                        if (!types.Contains(type))
                        {
                            types.Add(type);
                        }
                    }
                }
            }

            public void Remove(params FileType[] remove)
            {
                lock (types)
                {
                    foreach (FileType type in remove)
                    {
                        types.Remove(type);
                    }
                }
            }

            public void Replace(params FileType[] replace)
            {
                Clear();
                Add(replace);
            }

            public void Clear()
            {
                lock (types)
                {
                    types.Clear();
                }
            }

            public bool Contains(FileType type)
            {
                lock (types)
                {
                    return types.Contains(type);
                }
            }
        }
    }
}
