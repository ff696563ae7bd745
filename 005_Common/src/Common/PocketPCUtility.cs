/*
 * Declares the update phase values and the contract for a panel renderer that draws indexed,
 * selectable text items, measures them, localizes keys and builds priority images.
 */
using System;
using System.Drawing;

namespace Common
{
	public enum UpdatePhase
	{
		Idle = 0,
		Checking = 1,
		Downloading = 2,
		Installing = 3,
		Completed = 4,
		Failed = 5,
		Cancelled = 6,
		Restarting = 7
	}

	public interface IPanelRenderer : IDisposable
	{
		void Draw(Graphics graphics, Point location, int index, string text, bool selected);

		Size GetPreferredSize(bool selected);

		Rectangle GetBounds(Graphics graphics);

		string Localize(string key);

		Bitmap CreateImage(Priority priority, Size size);
	}
}
