/*
 * Hosts the anti-theft status page. The shared StatusView base builds the form. This subclass
 * attaches an AntiTheftStatusPresenter, which fills the form on each activation, and reports a
 * fixed ProtectionFeature value through Kind.
 */
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using System.ComponentModel;
using System.Windows.Forms;

namespace ActionHandlers
{
  public class AntiTheftStatusView : StatusView, IScanSource
  {
    private System.ComponentModel.IContainer components;

    public ProtectionFeature Kind
    {
      get
      {
        return ProtectionFeature.Restore;
      }
    }

    public AntiTheftStatusView(IRenderer textSource, IImageSource imageSource, IThemeColors appearance, ILayoutMetrics layout)
      : base(textSource, imageSource, appearance, layout)
    {
      this.InitializeComponent();
      // The presenter's constructor writes the view's Title, which works because the base
      // constructor has already built the header.
      this.Presenter = new AntiTheftStatusPresenter(this);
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
