/*
 * Lists the screen sizes reported by the graphics context as distinct modes, sorted by width and
 * then by height. Index order is therefore ascending and the last mode is the largest.
 * EnumerateModes must run before any lookup; until then the list is empty and every getter returns
 * false or -1.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;

namespace aldeTor.Render
{
	public class DisplayMode : IComparable<DisplayMode>
	{
		public int width;
		public int height;

		public DisplayMode(int w, int h)
		{
			width = w;
			height = h;
		}

		public override string ToString()
		{
			return width.ToString() + "x" + height.ToString();
		}

		public int CompareTo(DisplayMode mode)
		{
			// A null mode compares as equal.
			if (mode == null) return 0;

			int rval = this.width.CompareTo(mode.width);
			// Ties on width are broken by height; for example 854x480 sorts before 960x544, and
			// 960x544 before 960x600.
			if (rval == 0) rval = this.height.CompareTo(mode.height);
			return rval;
		}
	}

	public static class Display
	{
		private static List<DisplayMode> modes;

		static Display()
		{
			modes = new List<DisplayMode>();
		}

		/// <summary>
		/// A linear scan drops duplicate sizes, so each width and height pair appears once.
		/// </summary>
		private static void AddMode(int w, int h)
		{
			int a;
			for (a = 0; a < modes.Count; ++a)
			{
				DisplayMode mode = modes[a];

				if ((mode.width == w) && (mode.height == h))
					return;
			}

			// add entry to table
			DisplayMode entry = new DisplayMode(w, h);
			modes.Add(entry);
		}

		public static void EnumerateModes()
		{
			hw_enum_modes();

			modes.Sort();
		}

		public static int GetNumModes()
		{
			return modes.Count;
		}

		public static bool GetMode(int index, out DisplayMode mode)
		{
			mode = null;
			if (index < 0 || index >= modes.Count) return false;
			mode = modes[index];
			return true;
		}

		public static bool GetModeDescr(int index, out string descr)
		{
			descr = "";
			DisplayMode mode;
			if (GetMode(index, out mode) == false) return false;
			descr = mode.ToString();
			return true;
		}

		public static bool GetMode(int w, int h, out int index)
		{
			index = -1;

			for (int i = 0; i < modes.Count; i++) if (modes[i].width == w && modes[i].height == h) { index = i; return true; }

			return false;
		}

		/// <summary>
		/// This relies on the sort in EnumerateModes; it returns false when no modes are known.
		/// </summary>
		public static bool GetLargestMode(out DisplayMode mode)
		{
			mode = null;
			int index = GetNumModes() - 1;
			if (index < 0 || index >= modes.Count) return false;
			mode = modes[index];
			return true;
		}

		static void hw_enum_modes()
		{
			int index = 0;

			// Clearing first keeps repeated enumeration from piling up entries.
			modes.Clear();

			int num_modes = GraphicsContext.ScreenSizes.GetLength(0);
			for (index = 0; index < num_modes; ++index)
			{
				AddMode(GraphicsContext.ScreenSizes[index].Width, GraphicsContext.ScreenSizes[index].Height);
			}
		}

	}
}
