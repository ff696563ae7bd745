/*
 * Gives typed read access to settings through one shared LicenseState instance that wraps an
 * IFilterRule reader supplied from outside. Callers either use GetBool, GetInt and GetString with
 * a relative path, always under StatusCode.A, or call one of the nested static accessors, each of
 * which fetches the shared instance and reads one fixed StatusCode with no path. SetStore must run
 * before any read, and ResetInstance discards both the instance and its reader. Every read the
 * reader reports as failed, and every null string, surfaces as an ArgumentException without a
 * message.
 */
namespace App.Platform
{
    using App.Process;
    using System;
    using System.Runtime.CompilerServices;

    internal class LicenseState
    {
        /// <summary>
        /// The limit, 256, passed to every ReadText call, for both path-based and selector-based
        /// string reads.
        /// </summary>
        private const uint MaxStringSize = 0x100;
        /// <summary>
        /// Shared instance, created lazily by GetInstance and dropped by ResetInstance.
        /// </summary>
        private static LicenseState policy;
        /// <summary>
        /// Source of every value; null until SetStore is called and again after ClearStore, so
        /// every Get and Read method needs it set first.
        /// </summary>
        private IFilterRule reader;

        /// <summary>
        /// Private so that instances come only from GetInstance.
        /// </summary>
        private LicenseState()
        {
        }

        /// <summary>
        /// Replaces any earlier reader; later reads, including those through the nested accessors,
        /// go to this one.
        /// </summary>
        public void SetStore(IFilterRule outsidepolicy)
        {
            this.reader = outsidepolicy;
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards until
        /// ResetInstance drops it.
        /// </summary>
        public static LicenseState GetInstance()
        {
            if (policy == null)
            {
                policy = new LicenseState();
            }
            return policy;
        }

        /// <summary>
        /// Detaches the reader before dropping the instance, so the next GetInstance yields a fresh
        /// object with no reader and SetStore must be called again; with no instance it does
        /// nothing.
        /// </summary>
        public static void ResetInstance()
        {
            if (policy != null)
            {
                policy.ClearStore();
                policy = null;
            }
        }

        /// <summary>
        /// Unlike ResetInstance, the shared instance survives; only its reader is detached until
        /// the next SetStore.
        /// </summary>
        public void ClearStore()
        {
            this.reader = null;
        }

        /// <summary>
        /// Reads a yes/no value at relativePath under StatusCode.A through TryWriteCheck; a false
        /// return becomes an ArgumentException, so the out value is returned only on success.
        /// </summary>
        public bool GetBool(string relativePath)
        {
            bool enabled;
            if (this.reader.TryWriteCheck(StatusCode.A, relativePath, out enabled))
            {
                return enabled;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Same pattern as GetBool for numbers, through TryWriteCount: failure throws, success
        /// returns the filled-in value.
        /// </summary>
        public int GetInt(string relativePath)
        {
            int num;
            if (!this.reader.TryWriteCount(StatusCode.A, relativePath, out num))
            {
                throw new ArgumentException();
            }
            return num;
        }

        /// <summary>
        /// Passes MaxStringSize as the limit to ReadText; the call must report success and also
        /// yield a non-null string, otherwise an ArgumentException is thrown, so callers never
        /// receive null.
        /// </summary>
        public string GetString(string relativePath)
        {
            string str;
            if (this.reader.ReadText(StatusCode.A, relativePath, out str, MaxStringSize) && (str != null))
            {
                return str;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Private counterparts of the Get methods, used by the nested accessors: the selector
        /// alone picks the value and the path argument is always null. For example,
        /// ReadBool(StatusCode.k1) calls TryWriteCheck(StatusCode.k1, null, out enabled) and
        /// returns enabled only when that call reports true.
        /// </summary>
        private bool ReadBool(StatusCode selector)
        {
            bool enabled;
            if (!this.reader.TryWriteCheck(selector, null, out enabled))
            {
                throw new ArgumentException();
            }
            return enabled;
        }

        /// <summary>
        /// Number read for a selector; a false return from TryWriteCount throws ArgumentException.
        /// </summary>
        private int ReadInt(StatusCode selector)
        {
            int num;
            if (!this.reader.TryWriteCount(selector, null, out num))
            {
                throw new ArgumentException();
            }
            return num;
        }

        /// <summary>
        /// Text read for a selector, under the same failure and null rule as GetString.
        /// </summary>
        private string ReadString(StatusCode selector)
        {
            string str;
            if (this.reader.ReadText(selector, null, out str, MaxStringSize) && (str != null))
            {
                return str;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// The nested classes below are static-only: private constructors prevent instances, and
        /// each method fetches the shared instance through GetInstance and reads one fixed
        /// selector, so all of them depend on SetStore having been called.
        /// </summary>
        public class IntSettingAccessor
        {
            private IntSettingAccessor()
            {
            }

            [SpecialName]
            public static int Value()
            {
                // Returns whatever number the reader reports for StatusCode.j1; nothing is cached,
                // so each call reaches the reader again.
                return LicenseState.GetInstance().ReadInt(StatusCode.j1);
            }
        }

        public class BoolSettingAccessor
        {
            private BoolSettingAccessor()
            {
            }

            [SpecialName]
            public static bool Flag()
            {
                // Yes/no value under StatusCode.k1; the nested classes below use their own
                // selectors and share only the instance with this method.
                return LicenseState.GetInstance().ReadBool(StatusCode.k1);
            }

            /// <summary>
            /// Reads StatusCode.K1, which differs from the outer Flag's k1 only in letter case; the
            /// two are separate selectors.
            /// </summary>
            public class NestedFlagAccessor
            {
                private NestedFlagAccessor()
                {
                }

                [SpecialName]
                public static bool Flag()
                {
                    return LicenseState.GetInstance().ReadBool(StatusCode.K1);
                }
            }

            /// <summary>
            /// Text under StatusCode.L1; a null from the reader throws rather than reaching the
            /// caller.
            /// </summary>
            public class StringSettingAccessor
            {
                private StringSettingAccessor()
                {
                }

                [SpecialName]
                public static string Text()
                {
                    return LicenseState.GetInstance().ReadString(StatusCode.L1);
                }
            }
        }

        /// <summary>
        /// Two yes/no reads (M1, m1) and one number read (N1), each a separate call to the reader.
        /// </summary>
        public class IntegrityChecker
        {
            private IntegrityChecker()
            {
            }

            [SpecialName]
            public static bool Enabled()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.M1);
            }

            [SpecialName]
            public static bool Visible()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.m1);
            }

            [SpecialName]
            public static int Count()
            {
                return LicenseState.GetInstance().ReadInt(StatusCode.N1);
            }

            /// <summary>
            /// Reads StatusCode.l1, distinct from the M1 and m1 reads of the enclosing class.
            /// </summary>
            public class FlagAccessorAe
            {
                private FlagAccessorAe()
                {
                }

                [SpecialName]
                public static bool Active()
                {
                    return LicenseState.GetInstance().ReadBool(StatusCode.l1);
                }
            }
        }

        /// <summary>
        /// Has no members of its own; its nested classes hold three number reads and one yes/no
        /// read.
        /// </summary>
        public class GroupB
        {
            private GroupB()
            {
            }

            public class IntGroupA
            {
                private IntGroupA()
                {
                }

                /// <summary>
                /// Width, Height and Depth read StatusCode.O1, o1 and P1 in turn, each through
                /// ReadInt.
                /// </summary>
                [SpecialName]
                public static int Width()
                {
                    return LicenseState.GetInstance().ReadInt(StatusCode.O1);
                }

                [SpecialName]
                public static int Height()
                {
                    return LicenseState.GetInstance().ReadInt(StatusCode.o1);
                }

                [SpecialName]
                public static int Depth()
                {
                    return LicenseState.GetInstance().ReadInt(StatusCode.P1);
                }
            }

            public class BoolGroupA
            {
                private BoolGroupA()
                {
                }

                [SpecialName]
                public static bool Selected()
                {
                    return LicenseState.GetInstance().ReadBool(StatusCode.p1);
                }
            }
        }

        /// <summary>
        /// FlagC, FlagLower, FlagD and FlagLowerD each expose one yes/no read, of Q1, q1, R1 and r1
        /// respectively; a failed read throws ArgumentException rather than returning false.
        /// </summary>
        public class FlagC
        {
            private FlagC()
            {
            }

            [SpecialName]
            public static bool Ready()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.Q1);
            }
        }

        public class FlagLower
        {
            private FlagLower()
            {
            }

            [SpecialName]
            public static bool Locked()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.q1);
            }
        }

        public class FlagD
        {
            private FlagD()
            {
            }

            [SpecialName]
            public static bool Hidden()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.R1);
            }
        }

        public class FlagLowerD
        {
            private FlagLowerD()
            {
            }

            [SpecialName]
            public static bool Frozen()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.r1);
            }
        }

        /// <summary>
        /// Mixes two text reads (S1, s1) with a yes/no read (T1); the text reads go through
        /// ReadString and so never return null.
        /// </summary>
        public class TextGroupE
        {
            private TextGroupE()
            {
            }

            [SpecialName]
            public static string Title()
            {
                return LicenseState.GetInstance().ReadString(StatusCode.S1);
            }

            [SpecialName]
            public static string Subtitle()
            {
                return LicenseState.GetInstance().ReadString(StatusCode.s1);
            }

            [SpecialName]
            public static bool Dirty()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.T1);
            }

            /// <summary>
            /// Holds only nested classes: ItemAf reads t1, and FlagsAf reads U1 and u1.
            /// </summary>
            public class GroupAf
            {
                private GroupAf()
                {
                }

                public class ItemAf
                {
                    private ItemAf()
                    {
                    }

                    [SpecialName]
                    public static bool Pinned()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.t1);
                    }
                }

                public class FlagsAf
                {
                    private FlagsAf()
                    {
                    }

                    [SpecialName]
                    public static bool Tag()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.U1);
                    }

                    [SpecialName]
                    public static bool Marked()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.u1);
                    }
                }
            }

            /// <summary>
            /// Its only member reads StatusCode.V1 as a yes/no value.
            /// </summary>
            public class ArchiveGroup
            {
                private ArchiveGroup()
                {
                }

                public class ArchiveItem
                {
                    private ArchiveItem()
                    {
                    }

                    [SpecialName]
                    public static bool Archived()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.V1);
                    }
                }
            }

            /// <summary>
            /// Every method in these nested classes reads a yes/no value through ReadBool, over
            /// selectors v1, W1, w1 and X1.
            /// </summary>
            public class TextGroupB
            {
                private TextGroupB()
                {
                }

                public class TextItemB
                {
                    private TextItemB()
                    {
                    }

                    [SpecialName]
                    public static bool Approved()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.v1);
                    }
                }

                public class TextFlagsB
                {
                    private TextFlagsB()
                    {
                    }

                    [SpecialName]
                    public static bool Editable()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.W1);
                    }

                    [SpecialName]
                    public static bool Printable()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.w1);
                    }
                }

                public class TextFlagAh
                {
                    private TextFlagAh()
                    {
                    }

                    [SpecialName]
                    public static bool Exported()
                    {
                        return LicenseState.GetInstance().ReadBool(StatusCode.X1);
                    }
                }
            }
        }

        /// <summary>
        /// The widest group: yes/no, number and text reads over selectors x1 through C2 plus n1,
        /// each a separate reader call.
        /// </summary>
        public class FlagGroupE
        {
            private FlagGroupE()
            {
            }

            [SpecialName]
            public static bool Allowed()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.x1);
            }

            [SpecialName]
            public static bool Required()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.Y1);
            }

            /// <summary>
            /// For example, Level() calls GetInstance, then ReadInt(StatusCode.y1), which calls
            /// TryWriteCount(StatusCode.y1, null, out num) and returns num only when that call
            /// reports true.
            /// </summary>
            [SpecialName]
            public static int Level()
            {
                return LicenseState.GetInstance().ReadInt(StatusCode.y1);
            }

            [SpecialName]
            public static bool Sealed()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.A2);
            }

            [SpecialName]
            public static bool Protected()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.a2);
            }

            [SpecialName]
            public static string Label()
            {
                return LicenseState.GetInstance().ReadString(StatusCode.B2);
            }

            [SpecialName]
            public static bool Checked()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.b2);
            }

            [SpecialName]
            public static int Priority()
            {
                return LicenseState.GetInstance().ReadInt(StatusCode.C2);
            }

            /// <summary>
            /// Reads StatusCode.n1, not m1, so it does not share a value with
            /// IntegrityChecker.Visible.
            /// </summary>
            [SpecialName]
            public static bool Visible2()
            {
                return LicenseState.GetInstance().ReadBool(StatusCode.n1);
            }
        }

        /// <summary>
        /// Sole path to the c2 text value; FormatItemF.Format returns a non-null string or throws.
        /// </summary>
        public class FormatGroupF
        {
            private FormatGroupF()
            {
            }

            public class FormatItemF
            {
                private FormatItemF()
                {
                }

                [SpecialName]
                public static string Format()
                {
                    return LicenseState.GetInstance().ReadString(StatusCode.c2);
                }
            }
        }

        /// <summary>
        /// Caption reads D2 directly; the two nested levels below lead to a single text read of E2.
        /// </summary>
        public class LabelGroupF
        {
            private LabelGroupF()
            {
            }

            [SpecialName]
            public static string Caption()
            {
                return LicenseState.GetInstance().ReadString(StatusCode.D2);
            }

            public class LabelItemAi
            {
                private LabelItemAi()
                {
                }

                public class LabelLeafAi
                {
                    private LabelLeafAi()
                    {
                    }

                    /// <summary>
                    /// Like every accessor it calls GetInstance instead of keeping a reference, so
                    /// after ResetInstance it reads through the new instance and needs SetStore
                    /// again.
                    /// </summary>
                    [SpecialName]
                    public static string Tooltip()
                    {
                        return LicenseState.GetInstance().ReadString(StatusCode.E2);
                    }
                }
            }
        }
    }
}
