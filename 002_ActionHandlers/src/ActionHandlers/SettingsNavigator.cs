using App.Device;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using System;
using System.Windows.Forms;

namespace ActionHandlers
{
  internal class SettingsNavigator : EngineHolder, IProgressReporter
  {
    private Form m_ownerView;

    public SettingsNavigator(Form ownerView)
    {
      this.m_ownerView = ownerView;
    }

    public void GetEngine()
    {
      EngineHolder.GetEngine().B().f(ProtectionFeature.g, null);
    }

    public void ShowVirusProtection()
    {
      EngineHolder.GetEngine().B().f(ProtectionFeature.H, null);
    }

    public void ShowAntiTheft()
    {
      if (RuleStore.A().A())
      {
        if (Platform.NativeMethods.A(Platform.NativeMethods.Signature.ToByteArray(), "", this.m_ownerView.Handle, (uint) ((Environment.OSVersion.Version.Build >= 21234 ? 1 : 0) << 4), IntPtr.Zero) == 0)
          return;
        EngineHolder.GetEngine().B().f(ProtectionFeature.Alert, null);
      }
      else
      {
        string text = Localizer.A("M.AntiTheftNotSupported");
        string title = EngineHolder.GetEngine().B().A().b("FormTitle");
        EngineHolder.GetEngine().B().e(text, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
    }

    public void ShowBrowsingProtection()
    {
      if (RuleStore.A().C())
      {
        EngineHolder.GetEngine().B().f(ProtectionFeature.m, null);
      }
      else
      {
        string text = Localizer.A("M.AntiTheftNotSupported");
        string title = EngineHolder.GetEngine().B().A().b("FormTitle");
        EngineHolder.GetEngine().B().e(text, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
      }
    }
  }
}
