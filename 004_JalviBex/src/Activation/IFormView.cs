using System;

namespace Activation
{
    /// <summary>
    /// A screen of the plug-in's flows, as the plug-in drives it.
    /// </summary>
    public interface IFormView
    {
        void AddOnClosed(EventHandler handler);

        void RemoveOnClosed(EventHandler handler);

        IntPtr GetFlowWindowHandle();

        void CloseMain();

        void ShowMessage();
    }
}
