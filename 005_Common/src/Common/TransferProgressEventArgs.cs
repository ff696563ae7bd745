namespace Common
{
	using System;

	/// <summary>
	/// Progress of a web transfer: the number of bytes moved so far.
	/// </summary>
	public class TransferProgressEventArgs : EventArgs
	{
		private int progress;

		public TransferProgressEventArgs(int progress)
		{
			this.progress = progress;
		}

		public int Progress()
		{
			return progress;
		}
	}
}
