/*
 * Exposes typed settings read through one shared IPreferenceStore provider. A lazily created
 * singleton holds the provider. SetProvider must run before any read, and Reset drops both the
 * provider and the instance, so the next Instance() call starts empty. The public GetString,
 * GetInt and GetBool look values up by name under KeyCode.A, while the private readers take a
 * KeyCode and no name. The nested classes expose static properties that call Instance() and one
 * private reader on every access, so no value is cached and every failed read throws
 * ArgumentException.
 */
using System;
namespace Common
{
	internal class FeatureFlags
	{
		/// <summary>
		/// The same 256 limit is passed as a literal to every ReadTextWithLength call below.
		/// </summary>
		private const uint MaxStringLength = 256u;

		/// <summary>
		/// Created on the first Instance() call and cleared only by Reset.
		/// </summary>
		private static FeatureFlags instance;

		/// <summary>
		/// Null until SetProvider runs, and null again after ClearProvider or Reset; a read in that
		/// state throws NullReferenceException at the provider call.
		/// </summary>
		private global::DeviceState.IPreferenceStore provider;

		/// <summary>
		/// Private, so Instance() is the only way to obtain an object.
		/// </summary>
		private FeatureFlags()
		{
		}

		/// <summary>
		/// Every call returns the same object until Reset sets the field back to null.
		/// </summary>
		public static FeatureFlags Instance()
		{
			if (FeatureFlags.instance == null)
			{
				FeatureFlags.instance = new FeatureFlags();
			}
			return FeatureFlags.instance;
		}

		/// <summary>
		/// Does nothing when no instance exists. Otherwise the old object loses its provider too,
		/// so any reference still held to it can no longer read.
		/// </summary>
		public static void Reset()
		{
			if (FeatureFlags.instance != null)
			{
				FeatureFlags.instance.ClearProvider();
				FeatureFlags.instance = null;
			}
		}

		/// <summary>
		/// Replaces any earlier provider; passing null has the same effect as ClearProvider.
		/// </summary>
		public void SetProvider(global::DeviceState.IPreferenceStore store)
		{
			this.provider = store;
		}

		public void ClearProvider()
		{
			this.provider = null;
		}

		/// <summary>
		/// Two conditions must hold: the provider returns true and also hands back non-null text;
		/// otherwise ArgumentException is thrown with no message.
		/// </summary>
		public string GetString(string name)
		{
			string text;
			if (this.provider.ReadTextWithLength(KeyCode.A, name, out text, 256u))
			{
				if (text != null)
				{
					return text;
				}
			}
			throw new ArgumentException();
		}

		/// <summary>
		/// The out value is returned only when GetTextNumber reports success; a false result throws
		/// instead of returning a default.
		/// </summary>
		public int GetInt(string name)
		{
			int result;
			if (!this.provider.GetTextNumber(KeyCode.A, name, out result))
			{
				throw new ArgumentException();
			}
			return result;
		}

		public bool GetBool(string name)
		{
			bool result;
			if (!this.provider.GetTextFlag(KeyCode.A, name, out result))
			{
				throw new ArgumentException();
			}
			return result;
		}

		/// <summary>
		/// Used by the nested accessors: the KeyCode alone selects the value, and the name argument
		/// is passed as null.
		/// </summary>
		private string GetStringValue(KeyCode key)
		{
			string text;
			if (this.provider.ReadTextWithLength(key, null, out text, 256u))
			{
				if (text != null)
				{
					return text;
				}
			}
			throw new ArgumentException();
		}

		/// <summary>
		/// Integer counterpart of GetStringValue; it fails with ArgumentException when
		/// GetTextNumber returns false.
		/// </summary>
		private int GetIntValue(KeyCode key)
		{
			int result;
			if (!this.provider.GetTextNumber(key, null, out result))
			{
				throw new ArgumentException();
			}
			return result;
		}

		private bool GetBoolValue(KeyCode key)
		{
			bool result;
			if (!this.provider.GetTextFlag(key, null, out result))
			{
				throw new ArgumentException();
			}
			return result;
		}

		/// <summary>
		/// In every accessor group, the private constructor blocks instantiation and leaves only
		/// the static properties.
		/// </summary>
		public class RetryCountSetting
		{
			private RetryCountSetting()
			{
			}

			/// <summary>
			/// Each access makes a fresh provider read, so two reads can differ if the provider's
			/// data changes between them.
			/// </summary>
			public static int GetRetryCount
			{
				get
				{
					return FeatureFlags.Instance().GetIntValue(KeyCode.j1);
				}
			}
		}

		public class SecurityFlags
		{
			private SecurityFlags()
			{
			}

			/// <summary>
			/// An unresolved key surfaces as ArgumentException, not as false.
			/// </summary>
			public static bool IsSecureMode
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.k1);
				}
			}

			/// <summary>
			/// The nesting only groups names; StrictModeFlag reads from the same singleton as its
			/// enclosing class.
			/// </summary>
			public class StrictModeFlag
			{
				private StrictModeFlag()
				{
				}

				public static bool IsStrictMode
				{
					get
					{
						return FeatureFlags.Instance().GetBoolValue(KeyCode.K1);
					}
				}
			}

			public class ServerNameSetting
			{
				private ServerNameSetting()
				{
				}

				/// <summary>
				/// String properties like this one never return null, because GetStringValue throws
				/// when the text is null.
				/// </summary>
				public static string GetServerName
				{
					get
					{
						return FeatureFlags.Instance().GetStringValue(KeyCode.L1);
					}
				}
			}
		}

		/// <summary>
		/// GetTimeout reads through GetIntValue, while the other properties here use GetBoolValue.
		/// </summary>
		public class LoggingFlags
		{
			private LoggingFlags()
			{
			}

			public static bool IsLoggingEnabled
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.M1);
				}
			}

			public static bool IsTracingEnabled
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.m1);
				}
			}

			public static int GetTimeout
			{
				get
				{
					return FeatureFlags.Instance().GetIntValue(KeyCode.N1);
				}
			}

			public class CacheFlag
			{
				private CacheFlag()
				{
				}

				public static bool IsCacheEnabled
				{
					get
					{
						return FeatureFlags.Instance().GetBoolValue(KeyCode.l1);
					}
				}
			}
		}

		/// <summary>
		/// Has no properties of its own; the values live in PortSettings and CompressionFlag.
		/// </summary>
		public class ConnectionSettings
		{
			private ConnectionSettings()
			{
			}

			public class PortSettings
			{
				private PortSettings()
				{
				}

				/// <summary>
				/// All three PortSettings properties are integer reads that throw ArgumentException
				/// when GetTextNumber fails.
				/// </summary>
				public static int GetMaxConnections
				{
					get
					{
						return FeatureFlags.Instance().GetIntValue(KeyCode.O1);
					}
				}

				public static int GetBufferSize
				{
					get
					{
						return FeatureFlags.Instance().GetIntValue(KeyCode.o1);
					}
				}

				public static int GetRetryDelay
				{
					get
					{
						return FeatureFlags.Instance().GetIntValue(KeyCode.P1);
					}
				}
			}

			public class CompressionFlag
			{
				private CompressionFlag()
				{
				}

				public static bool IsCompressionEnabled
				{
					get
					{
						return FeatureFlags.Instance().GetBoolValue(KeyCode.p1);
					}
				}
			}
		}

		/// <summary>
		/// DebugFlag, VerboseFlag, SandboxFlag and AuditFlag each wrap a single GetBoolValue call
		/// with their own key code.
		/// </summary>
		public class DebugFlag
		{
			private DebugFlag()
			{
			}

			public static bool IsDebugMode
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.Q1);
				}
			}
		}

		public class VerboseFlag
		{
			private VerboseFlag()
			{
			}

			public static bool IsVerbose
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.q1);
				}
			}
		}

		public class SandboxFlag
		{
			private SandboxFlag()
			{
			}

			public static bool IsSandboxed
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.R1);
				}
			}
		}

		public class AuditFlag
		{
			private AuditFlag()
			{
			}

			public static bool IsAuditEnabled
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.r1);
				}
			}
		}

		/// <summary>
		/// This level has two string reads and one boolean read, and the nested SyncSettings,
		/// EncryptionSettings and ProxySettings groups hold only boolean reads.
		/// </summary>
		public class EndpointSettings
		{
			private EndpointSettings()
			{
			}

			public static string GetEndpoint
			{
				get
				{
					return FeatureFlags.Instance().GetStringValue(KeyCode.S1);
				}
			}

			public static string GetAuthToken
			{
				get
				{
					return FeatureFlags.Instance().GetStringValue(KeyCode.s1);
				}
			}

			public static bool IsEndpointEnabled
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.T1);
				}
			}

			public class SyncSettings
			{
				private SyncSettings()
				{
				}

				public class PrefetchFlag
				{
					private PrefetchFlag()
					{
					}

					public static bool IsPrefetchEnabled
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.t1);
						}
					}
				}

				public class SyncFlags
				{
					private SyncFlags()
					{
					}

					public static bool IsSyncEnabled
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.U1);
						}
					}

					public static bool IsBackupEnabled
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.u1);
						}
					}
				}
			}

			public class EncryptionSettings
			{
				private EncryptionSettings()
				{
				}

				public class EncryptionFlag
				{
					private EncryptionFlag()
					{
					}

					public static bool IsEncryptionRequired
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.V1);
						}
					}
				}
			}

			public class ProxySettings
			{
				private ProxySettings()
				{
				}

				public class ProxyFlag
				{
					private ProxyFlag()
					{
					}

					public static bool IsProxyEnabled
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.v1);
						}
					}
				}

				public class LegacyFlags
				{
					private LegacyFlags()
					{
					}

					public static bool IsCompressedLegacy
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.W1);
						}
					}

					public static bool IsLegacyMode
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.w1);
						}
					}
				}

				public class TelemetryFlag
				{
					private TelemetryFlag()
					{
					}

					public static bool IsTelemetryEnabled
					{
						get
						{
							return FeatureFlags.Instance().GetBoolValue(KeyCode.X1);
						}
					}
				}
			}
		}

		/// <summary>
		/// GetLicenseKey is the only string read here, GetCheckInterval and GetMaxSessions are
		/// integer reads, and the rest are booleans.
		/// </summary>
		public class UpdateSettings
		{
			private UpdateSettings()
			{
			}

			public static bool IsUpdateEnabled
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.x1);
				}
			}

			public static bool IsAutoInstallEnabled
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.Y1);
				}
			}

			public static int GetCheckInterval
			{
				get
				{
					return FeatureFlags.Instance().GetIntValue(KeyCode.y1);
				}
			}

			public static bool IsHttpsOnly
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.A2);
				}
			}

			public static bool IsStrictTls
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.a2);
				}
			}

			public static string GetLicenseKey
			{
				get
				{
					return FeatureFlags.Instance().GetStringValue(KeyCode.B2);
				}
			}

			public static bool IsTrialMode
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.b2);
				}
			}

			public static int GetMaxSessions
			{
				get
				{
					return FeatureFlags.Instance().GetIntValue(KeyCode.C2);
				}
			}

			public static bool IsMaintenance
			{
				get
				{
					return FeatureFlags.Instance().GetBoolValue(KeyCode.n1);
				}
			}
		}

		/// <summary>
		/// Only LocaleAccessor carries a value; the outer class just groups it.
		/// </summary>
		public class LocaleSettings
		{
			private LocaleSettings()
			{
			}

			public class LocaleAccessor
			{
				private LocaleAccessor()
				{
				}

				public static string GetLocale
				{
					get
					{
						return FeatureFlags.Instance().GetStringValue(KeyCode.c2);
					}
				}
			}
		}

		/// <summary>
		/// GetRegion and the nested TimeZoneAccessor.GetTimeZone are both string reads that reach
		/// the provider with different key codes.
		/// </summary>
		public class RegionSettings
		{
			private RegionSettings()
			{
			}

			public static string GetRegion
			{
				get
				{
					return FeatureFlags.Instance().GetStringValue(KeyCode.D2);
				}
			}

			public class TimeZoneSettings
			{
				private TimeZoneSettings()
				{
				}

				public class TimeZoneAccessor
				{
					private TimeZoneAccessor()
					{
					}

					public static string GetTimeZone
					{
						get
						{
							return FeatureFlags.Instance().GetStringValue(KeyCode.E2);
						}
					}
				}
			}
		}
	}
}
