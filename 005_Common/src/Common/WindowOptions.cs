/*
 * Window behaviour flags that can be combined, each value being its own bit.
 */
using System;

namespace Common
{
	[Flags]
	public enum WindowOptions
	{
		Closable = 1,
		Movable = 2,
		Scrollable = 4,
		Centered = 8
	}
}
