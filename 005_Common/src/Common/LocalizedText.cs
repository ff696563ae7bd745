namespace Common {
	using System.Globalization;
	using System.Resources;
	using System.Windows.Forms;

	public sealed class LocalizedText {

		private static System.Resources.ResourceManager resourceMan;

		private static System.Globalization.CultureInfo resourceCulture;

		private LocalizedText() {
		}

		public static System.Resources.ResourceManager ResourceManager {
			get {
				return resourceMan;
			}
			set {
				resourceMan = value;
			}
		}

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		public static System.Globalization.CultureInfo Culture {
			get {
				if ((resourceCulture == null)) {
					resourceCulture = Language.GetCurrentLanguage();
				}
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		public static System.Globalization.CultureInfo GetCulture() {
			return Culture;
		}

		public static void AddResources(System.Resources.ResourceManager resources) {
			resourceMan = resources;
		}

		public static string GetText(string resName) {
			return resourceMan.GetString(resName, Culture);
		}

		public static string GetTextFrom(string resName, IPanelRenderer renderer) {
			string res = renderer.Localize(resName);
			if (res == null) {
				res = resourceMan.GetString(resName, Culture);
			}
			return res;
		}

		/// <summary>
		/// Iterates through the form controls and replaces them with their localized equivalents
		/// </summary>
		/// <param name="resourceID">The resource identifier. This is a unique string that identifies this particular form and its translations in the .resx file</param>
		/// <param name="frm">The form that's being localized</param>
		public static void LocalizeControls(string resourceID, Control frm) {
			for (int i = 0; i < frm.Controls.Count; i++) {
				Control ctl = frm.Controls[i];
				string ctlName;

				ctlName = resourceID != null ? resourceID + "." + ctl.Text : ctl.Text;

				string localizedText = GetText(ctlName);
				if (localizedText != null) {
					ctl.Text = localizedText;
				}

				if (ctl.Controls.Count > 0) {
					LocalizeControls(resourceID, ctl);
				}
			}
		}

		public static void LocalizeMenus(string resourceID, Menu frm) {
			for (int i = 0; i < frm.MenuItems.Count; i++) {
				MenuItem ctl = frm.MenuItems[i];

				if (ctl.Text != "-") {
					string ctlName;
					ctlName = resourceID != null ? resourceID + "." + ctl.Text : ctl.Text;

					string localizedText = GetText(ctlName);
					if (localizedText != null && localizedText.Length != 0) {
						ctl.Text = localizedText;
					}

					if (ctl.MenuItems.Count > 0) {
						LocalizeMenus(resourceID, ctl);
					}
				}
			}
		}
	}
}
