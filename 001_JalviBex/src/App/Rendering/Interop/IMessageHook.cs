/*
 * Hook contract: HandleMessage receives a window Message by reference and returns a bool.
 */
using Microsoft.WindowsCE.Forms;

namespace App.Rendering.Interop
{
    public interface IMessageHook
    {
        bool HandleMessage(ref Message message);
    }
}
