/*
 * Loads PNG images embedded in a native module and picks, for each requested image kind and pixel
 * size, the resource whose registered size is closest. The constructor fills two lookup pairs
 * (kind to candidate resource names, and groups of names to their pixel size), then maps the
 * module with LoadLibraryEx. Lookups go from GetResourceName (nearest size) to LoadPng (copy the
 * resource bytes into a MemoryStream). GetBitmap caches each stream and bitmap by resource name.
 * Dispose closes those cached objects and frees the module, so the instance must stay alive while
 * its bitmaps are in use.
 */
using HandleNative = DeviceState.Kernel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using App.Crypto;


namespace App.Platform
{
	/// <summary>
	/// This class provides functionality to get an Icon (for now) from an DLL
	/// or EXE module.
	/// </summary>
	internal class IconCache :
		IImageSource,
		IDisposable
	{

		/// <summary>
		/// Gets an Icon from the specified module.
		/// </summary>
		/// <param name="ID">Icon resource ID</param>
		/// <param name="size">Size for icon</param>
		public Stream LoadStyleStream(ScanPhase ID, Size size)
		{
			// Each call copies the resource again into a new, uncached stream, so the caller owns
			// and should close it.
			return LoadPng(GetResourceName(ID, size));
		}

		public virtual Stream LoadTypeStream(ImageKind ID, Size size)
		{
			return LoadPng(GetResourceName(ID, size));
		}

		/// <summary>
		/// Results are cached by resource name, so two different sizes that resolve to the same
		/// resource share one Bitmap; callers must not dispose it, since ReleaseResources does.
		/// </summary>
		public virtual Bitmap GetBitmap(ImageKind img, Size size)
		{
			string key = GetResourceName(img, size);
			if (!hash.Keys.Contains(key))
			{
				// The stream is kept alongside the bitmap because a GDI+ Bitmap built from a
				// stream needs that stream open for the bitmap's whole lifetime.
				hash.Add(key, LoadPng(key));
				hashBitmap.Add(key, new Bitmap(hash[key]));
			}
			return hashBitmap[key];
		}

		#region Initialization

		/// <summary>
		/// Win32 flag that maps the module only for resource access, without running its code.
		/// </summary>
		private const uint LOAD_LIBRARY_AS_DATAFILE = 2;

		/// <summary>
		/// Maps a ScanPhase to its candidate resource names; GetResourceName(ScanPhase, Size) reads
		/// it together with gb_sameResolutions64.
		/// </summary>
		private Dictionary<ScanPhase, List<string>> gb_64Icons = new Dictionary<ScanPhase, List<string>>();
		/// <summary>
		/// Keys are list instances, which compare by reference, so code finds a name's size by
		/// scanning every entry with Contains rather than by key lookup.
		/// </summary>
		private Dictionary<IList<string>, Size> gb_sameResolutions64 = new Dictionary<IList<string>, Size>();
		/// <summary>
		/// Maps an ImageKind to its candidate names; a name in a list but absent from every
		/// gb_sameResolutions group is never chosen.
		/// </summary>
		private Dictionary<ImageKind, List<string>> gb_icons = new Dictionary<ImageKind, List<string>>();
		private Dictionary<IList<string>, Size> gb_sameResolutions = new Dictionary<IList<string>, Size>();
		/// <summary>
		/// Keyed by the same resource name as hashBitmap; both are filled together in GetBitmap and
		/// emptied together on dispose.
		/// </summary>
		private IDictionary<string, Stream> hash = new Dictionary<string, Stream>();
		private IDictionary<string, Bitmap> hashBitmap = new Dictionary<string, Bitmap>();
		public IconCache(string fileName)
		{
			gb_64Icons.Add(ScanPhase.StatusOk, new List<string>() { "#124", "#125", "#126" });
			gb_64Icons.Add(ScanPhase.StatusWarning, new List<string>() { "#127", "#128", "#129" });
			gb_64Icons.Add(ScanPhase.StatusAlert, new List<string>() { "#130", "#131", "#132" });
			gb_64Icons.Add(ScanPhase.Logo, new List<string>() { "#179", "#180", "#181" });

			gb_sameResolutions64.Add(new List<string> { "#124", "#127", "#130" }, new Size(32, 32));
			gb_sameResolutions64.Add(new List<string> { "#125", "#128", "#131" }, new Size(44, 44));
			gb_sameResolutions64.Add(new List<string> { "#126", "#129", "#132" }, new Size(64, 64));
			gb_sameResolutions64.Add(new List<string> { "#179" }, new Size(35, 30));
			gb_sameResolutions64.Add(new List<string> { "#180" }, new Size(48, 41));
			gb_sameResolutions64.Add(new List<string> { "#181" }, new Size(70, 60));
			gb_sameResolutions64.Add(new List<string> { "#182" }, new Size(96, 83));

			gb_icons.Add(ImageKind.VirusProtectionIcon, new List<string>() { "#133", "#134", "#135", "#136", "#183" });
			gb_icons.Add(ImageKind.FirewallIcon, new List<string>() { "#137", "#138", "#139", "#140", "#184" });
			gb_icons.Add(ImageKind.AntiTheftIcon, new List<string>() { "#141", "#142", "#143", "#144", "#185" });
			gb_icons.Add(ImageKind.BrowsingProtectionIcon, new List<string>() { "#200", "#201", "#202", "#203", "#204" });
			gb_icons.Add(ImageKind.BackupIcon, new List<string>() { "#205", "#206", "#207", "#208", "#209" });
			gb_icons.Add(ImageKind.SettingsIcon, new List<string>() { "#145", "#146", "#147", "#148" });
			gb_icons.Add(ImageKind.BuyIcon, new List<string>() { "#149", "#150", "#151", "#152" });
			gb_icons.Add(ImageKind.LearnMoreIcon, new List<string>() { "#153", "#154", "#155", "#156" });
			gb_icons.Add(ImageKind.Image8, new List<string>() { "#157", "#158", "#159", "#160" });
			gb_sameResolutions.Add(new List<string> { "#133", "#137", "#141", "#145", "#149", "#153", "#157", "#200", "#205" }, new Size(35, 35));
			gb_sameResolutions.Add(new List<string> { "#134", "#138", "#142", "#146", "#150", "#154", "#158", "#201", "#206" }, new Size(48, 48));
			gb_sameResolutions.Add(new List<string> { "#135", "#139", "#143", "#147", "#151", "#155", "#159", "#202", "#207" }, new Size(70, 70));
			gb_sameResolutions.Add(new List<string> { "#136", "#140", "#144", "#148", "#152", "#156", "#160", "#203", "#208" }, new Size(96, 96));
			gb_icons.Add(ImageKind.Header, new List<string>() { "#161", "#162", "#163", "#164", "#165", "#166", "#195" });
			gb_sameResolutions.Add(new List<string> { "#161" }, new Size(240, 50));
			gb_sameResolutions.Add(new List<string> { "#162" }, new Size(320, 25));
			gb_sameResolutions.Add(new List<string> { "#163" }, new Size(480, 100));
			gb_sameResolutions.Add(new List<string> { "#164" }, new Size(640, 50));
			gb_sameResolutions.Add(new List<string> { "#165" }, new Size(240, 25));
			gb_sameResolutions.Add(new List<string> { "#166" }, new Size(176, 18));
			gb_sameResolutions.Add(new List<string> { "#195" }, new Size(800, 50));
			gb_icons.Add(ImageKind.Background, new List<string>() { "#210", "#211", "#212", "#213", "#214", "#215", "#216" });
			gb_sameResolutions.Add(new List<string> { "#210" }, new Size(240, 50));
			gb_sameResolutions.Add(new List<string> { "#211" }, new Size(320, 25));
			gb_sameResolutions.Add(new List<string> { "#212" }, new Size(480, 100));
			gb_sameResolutions.Add(new List<string> { "#213" }, new Size(640, 50));
			gb_sameResolutions.Add(new List<string> { "#214" }, new Size(240, 25));
			gb_sameResolutions.Add(new List<string> { "#215" }, new Size(176, 18));
			gb_sameResolutions.Add(new List<string> { "#216" }, new Size(800, 50));
			gb_icons.Add(ImageKind.InfectedFile, new List<string>() { "#167", "#168", "#169" });
			gb_icons.Add(ImageKind.QuarantinedFile, new List<string>() { "#170", "#171", "#172" });
			gb_icons.Add(ImageKind.Image13, new List<string>() { "#173", "#174", "#175" });
			gb_icons.Add(ImageKind.Image14, new List<string>() { "#176", "#177", "#178" });
			gb_sameResolutions.Add(new List<string> { "#167", "#170", "#173", "#176" }, new Size(32, 32));
			gb_sameResolutions.Add(new List<string> { "#168", "#171", "#174", "#177" }, new Size(44, 44));
			gb_sameResolutions.Add(new List<string> { "#169", "#172", "#175", "#178" }, new Size(64, 64));
			gb_sameResolutions.Add(new List<string> { "#183", "#184", "#185", "#204", "#209" }, new Size(24, 24));
			gb_icons.Add(ImageKind.IncomingRule, new List<string>() { "#186", "#187", "#188" });
			gb_icons.Add(ImageKind.OutgoingRule, new List<string>() { "#189", "#190", "#191" });
			gb_icons.Add(ImageKind.BidirectionalRule, new List<string>() { "#192", "#193", "#194" });
			gb_sameResolutions.Add(new List<string> { "#186", "#189", "#192" }, new Size(32, 32));
			gb_sameResolutions.Add(new List<string> { "#187", "#190", "#193" }, new Size(44, 44));
			gb_sameResolutions.Add(new List<string> { "#188", "#191", "#194" }, new Size(64, 64));

			gb_64Icons.Add(ScanPhase.EnabledBy, new List<string>() { "#196", "#198" });
			gb_64Icons.Add(ScanPhase.TwoLineEnabledBy, new List<string>() { "#197", "#199" });
			gb_sameResolutions64.Add(new List<string> { "#196" }, new Size(115, 10));
			gb_sameResolutions64.Add(new List<string> { "#197" }, new Size(80, 20));
			gb_sameResolutions64.Add(new List<string> { "#198" }, new Size(230, 20));
			gb_sameResolutions64.Add(new List<string> { "#199" }, new Size(160, 40));

			// The lookup tables are filled before this call, so a failure here throws after they
			// are built, leaving hModule zero.
			this.hModule = HandleNative.LoadLibraryEx(fileName, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
			if (this.hModule == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
		#endregion
		#region Instance variables

		private bool disposed;
		private IntPtr hModule;

		#endregion
		#region Destructor

		/// <summary>
		/// The finalizer passes false, so only the native module is freed; the cached managed
		/// streams and bitmaps may already be finalized and are not touched.
		/// </summary>
		~IconCache()
		{
			ReleaseResources(false);
		}

		#endregion

		#region Public methods

		public void Dispose()
		{
			ReleaseResources(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Safe to call repeatedly: the disposed flag skips all work after the first call, and
		/// hModule is zeroed after FreeLibrary so it is never freed twice.
		/// </summary>
		protected virtual void ReleaseResources(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					foreach (Stream stream in hash.Values)
					{
						if (stream != null)
						{
							stream.Close();
						}
					}
					hash.Clear();
					foreach (Bitmap bitmap in hashBitmap.Values)
					{
						if (bitmap != null)
						{
							bitmap.Dispose();
						}
					}
					hashBitmap.Clear();
				}

				if (this.hModule != IntPtr.Zero)
				{
					HandleNative.FreeLibrary(this.hModule);
					this.hModule = IntPtr.Zero;
				}
			}
			disposed = true;
			// Keeps the object reachable until the native FreeLibrary call has finished.
			GC.KeepAlive(this);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Returns the name whose registered size has the smallest CalSimilar distance to size; on
		/// a tie the earlier name in the kind's list wins because the comparison is strict. For
		/// VirusProtectionIcon at 50x50 the distances are #133 30, #134 4, #135 40, #136 92, #183
		/// 52, so #134 is returned. With Size.Empty every distance is 0, so the first name that has
		/// a size entry wins. It returns an empty string if no candidate has a size entry, and
		/// throws KeyNotFoundException for a kind missing from gb_icons.
		/// </summary>
		private string GetResourceName(ImageKind img, Size size)
		{
			// if size is empty, get the first icon;
			// otherwise get the nearest icon
			string retval = string.Empty;

			int min = 0;
			int diff;
			foreach (string resName in gb_icons[img])
			{
				foreach (KeyValuePair<IList<string>, Size> resol in gb_sameResolutions)
				{
					if (resol.Key.Contains(resName))
					{
						if (string.IsNullOrEmpty(retval))
						{
							retval = resName;
							min = CalSimilar(resol.Value, size);
						}
						else
						{
							diff = 0;
							diff = CalSimilar(resol.Value, size);
							if (diff < min)
							{
								retval = resName;
								min = diff;
							}
						}
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Same nearest-size search as the ImageKind overload, but over gb_64Icons and
		/// gb_sameResolutions64.
		/// </summary>
		private string GetResourceName(ScanPhase img, Size size)
		{
			// if size is empty, get the first icon;
			// otherwise get the nearest icon
			string retval = string.Empty;

			int min = 0;
			int diff;
			foreach (string resName in gb_64Icons[img])
			{
				foreach (KeyValuePair<IList<string>, Size> resol in gb_sameResolutions64)
				{
					if (resol.Key.Contains(resName))
					{
						if (string.IsNullOrEmpty(retval))
						{
							retval = resName;
							min = CalSimilar(resol.Value, size);
						}
						else
						{
							diff = 0;
							diff = CalSimilar(resol.Value, size);
							if (diff < min)
							{
								retval = resName;
								min = diff;
							}
						}
					}
				}
			}
			return retval;
		}
		/// <summary>
		/// Sum of the absolute width and height differences, where any dimension that is zero on
		/// either side is ignored; for example, (48,48) against (0,40) gives 0 + 8 = 8.
		/// </summary>
		private static int CalSimilar(Size s1, Size s2)
		{
			int retval = 0;
			if (s1.Width != 0 && s2.Width != 0)
			{
				retval += Math.Abs(s1.Width - s2.Width);
			}
			if (s1.Height != 0 && s2.Height != 0)
			{
				retval += Math.Abs(s1.Height - s2.Height);
			}
			return retval;
		}

		private Stream LoadPng(string name)
		{

			// Win32 treats a name beginning with "#" as a numeric resource ID, and "PNG" is
			// matched as a custom resource type name.
			IntPtr handle = HandleNative.FindResource(this.hModule, name, "PNG");

			uint size = HandleNative.SizeofResource(this.hModule, handle);
			IntPtr result = HandleNative.LoadResource(this.hModule, handle);
			// The bytes are copied out because the loaded resource memory belongs to the module
			// and becomes invalid after FreeLibrary; the MemoryStream stays usable after the
			// module is freed.
			byte[] buffer = new byte[size];
			System.Runtime.InteropServices.Marshal.Copy(result, buffer, 0, (int) size);
			
			Stream stream = new MemoryStream(buffer);
			// Keeps this instance, and so its module handle, reachable until the native reads
			// above have completed.
			GC.KeepAlive(this);

			return stream;
		}
		#endregion
	}
}
