/*
 * Hosts the virus protection status page. It builds on the shared StatusView form, attaches a
 * VirusProtectionStatusPresenter that fills the rows on each activation, and reports a fixed
 * ProtectionFeature value through Kind.
 */
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using System.ComponentModel;
using System.Windows.Forms;

namespace ActionHandlers
{
  public class VirusProtectionStatusView : StatusView, IScanSource
  {
    private System.ComponentModel.IContainer components;

    public ProtectionFeature Kind
    {
      get
      {
        return ProtectionFeature.B;
      }
    }

    public VirusProtectionStatusView(IRenderer textSource, IImageSource imageSource, IThemeColors appearance, ILayoutMetrics layout)
      : base(textSource, imageSource, appearance, layout)
    {
      // The presenter is attached before InitializeComponent here. Its Title write still works
      // because the base constructor has already built the header.
      this.Presenter = new VirusProtectionStatusPresenter(this);
      this.InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      this.AutoScaleMode = AutoScaleMode.Dpi;
    }
  }
}
