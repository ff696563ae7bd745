namespace Common
{
	/// <summary>
	/// Sees the application's window messages before they are dispatched; true when handled.
	/// </summary>
	public interface IWindowCallback
	{
		bool HandleMessage(ref Microsoft.WindowsCE.Forms.Message message);
	}
}
