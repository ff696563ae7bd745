/*
 * Routes the settings list to feature pages. Each Show method either opens a page through the
 * engine session with a ProtectionFeature value, or shows a localized exclamation message box when
 * the dispatcher reports the feature unavailable. That message box is titled with the session's
 * stored FormTitle string. The owner form is kept only for its window handle, which the anti-theft
 * confirmation call needs.
 */
using App.Device;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using System;
using System.Windows.Forms;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
  internal class SettingsNavigator : EngineHolder, IProgressReporter
  {
    private Form m_ownerView;

    public SettingsNavigator(Form ownerView)
    {
      this.m_ownerView = ownerView;
    }

    public void ShowFirewall()
    {
      EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.g, null);
    }

    public void ShowVirusProtection()
    {
      EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.H, null);
    }

    public void ShowAntiTheft()
    {
      if (Dispatcher.GetInstance().IsProtectionActive())
      {
        // The native confirmation must return non-zero before the page opens, and 0 cancels. Its
        // flag argument is 16 when the OS build is at least 21234, and 0 otherwise.
        if (Platform.NativeMethods.ShowConfirmation(Platform.NativeMethods.Signature.ToByteArray(), "", this.m_ownerView.Handle, (uint) ((Environment.OSVersion.Version.Build >= 21234 ? 1 : 0) << 4), IntPtr.Zero) == 0)
          return;
        EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.Alert, null);
      }
      else
      {
        string text = Localizer.GetText("M.AntiTheftNotSupported");
        string title = EngineHolder.GetEngine().GetSession().Storage.GetString("FormTitle");
        EngineHolder.GetEngine().GetSession().ShowMessage(text, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
    }

    /// <summary>
    /// Gated on browsing protection being supported, not on protection being active as in
    /// ShowAntiTheft.
    /// </summary>
    public void ShowBrowsingProtection()
    {
      if (Dispatcher.GetInstance().IsBrowsingProtectionSupported())
      {
        EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.m, null);
      }
      else
      {
        string text = Localizer.GetText("M.AntiTheftNotSupported");
        string title = EngineHolder.GetEngine().GetSession().Storage.GetString("FormTitle");
        EngineHolder.GetEngine().GetSession().ShowMessage(text, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
    }
  }
}
