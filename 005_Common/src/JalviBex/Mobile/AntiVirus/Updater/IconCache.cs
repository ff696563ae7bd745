namespace JalviBex.Mobile.AntiVirus.Updater
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.IO;
	using System.Drawing;
	using Common;

	/// <summary>
	/// Class used for image resource management.
	/// </summary>
	public class IconCache : IDisposable
	{
		#region Fields
		private static IconCache	instance;

		/// <summary>
		/// Indicates if the class is disposed
		/// </summary>
		private bool disposed	= false;

		/// <summary>
		/// Current assembly
		/// </summary>
		private Assembly assembly = Assembly.GetExecutingAssembly();

		/// <summary>
		/// Bitmap resource hash table id+bitmap
		/// </summary>
		private Hashtable bitmaps		= new Hashtable();

		/// <summary>
		/// 16x16 icon fonts names
		/// </summary>
		private readonly string [] icons16 = new string[]
			{"16x16_statuscriticalwarning.png",
				"16x16_statusinfo.png",
				"16x16_statuserror.png",
				"16x16_statusok.png",
				"16x16_statuswarning.png",
				"16x16_statusprocessing.png"};

		/// <summary>
		/// 22x22 icon fonts names
		/// </summary>
		private readonly string [] icons22 = new string[]
			{"22x22_statuscriticalwarning.png",
				"22x22_statusinfo.png",
				"22x22_statuserror.png",
				"22x22_statusok.png",
				"22x22_statuswarning.png",
				"22x22_statusprocessing.png"};

		/// <summary>
		/// 32x32 icon fonts names
		/// </summary>
		private readonly string [] icons32 = new string[]
			{"32x32_statuscriticalwarning.png",
				"32x32_statusinfo.png",
				"32x32_statuserror.png",
				"32x32_statusok.png",
				"32x32_statuswarning.png",
				"32x32_statusprocessing.png"};
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		private IconCache()
		{
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~IconCache()
		{
			Dispose(false);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Disposes this class
		/// </summary>
		public void Dispose()
		{
			Dispose(true);

			instance = null;
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Disposes unmanaged resources
		/// </summary>
		/// <param name="disposing">Called from Dispose</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Disposing generic objects
					if (bitmaps != null)
					{
						foreach(DictionaryEntry resource in bitmaps)
						{
                            if (resource.Value != null)
                            {
                                (resource.Value as Bitmap).Dispose();
                            }
						}           
						bitmaps.Clear();
						bitmaps = null;
					}
				}
				
				// Disposing native objects
				disposed = true;
			}
		}

		/// <summary>
		/// Returns instance of this class
		/// </summary>
		/// <returns>Instance of the IconCache class</returns>
		public static IconCache GetInstance()
		{
			if (instance == null)
			{
				instance = new IconCache();
			}

			return instance;
		}

		/// <summary>
		/// Disposes this class manually
		/// </summary>
		public static void ReleaseInstance()
		{
			if (instance != null)
			{
				instance.Dispose();
			}
		}

		/// <summary>
		/// Returns the bitmap corresponding to the ID
		/// </summary>
		/// <param name="id">ID of the resource</param>
		/// <returns>Bitmap image</returns>
		public Bitmap GetIcon(IconKind id)
		{
			if (!bitmaps.Contains(id))
			{
				// Gets 16x16, 22x22 or 32x32 dpi icon based on screen DPI
				this.LoadIcon(id);
			}

			return bitmaps[id] as Bitmap; 
		}

		/// <summary>
		/// Loads icons to the bitmap cache
		/// </summary>
		/// <param name="id">Resource id</param>
		private void LoadIcon(IconKind id)
		{
			Bitmap bitmap = null;

			// Main icon
			if (id == IconKind.Main)
			{
				if (TextPainter.GetLogicalDpiX() <= 96)
				{
					bitmap = new Bitmap(16, 16);
				}
				else if (TextPainter.GetLogicalDpiX() <= 128)
				{
					bitmap = new Bitmap(22, 22);
				}
				else
				{
					bitmap = new Bitmap(32, 32);
				}
			}

			// Other icons
			else
			{
				string filename = "";

				if (TextPainter.GetLogicalDpiX() <= 96)
				{
					filename = icons16[(int)id];
				}
				else if (TextPainter.GetLogicalDpiX() <= 128)
				{
					filename = icons22[(int)id];
				}
				else
				{
					filename = this.icons32[(int)id];
				}

				using (Stream stream = assembly.GetManifestResourceStream("JalviBex.Mobile.AntiVirus.Updater.PocketPc.Resource." + filename))
				{
					bitmap = new Bitmap(stream);						
				}
			}

			bitmaps.Add(id, bitmap);			
		}
		#endregion
	}
}
