// Stand-in for the native image viewer (stubs/NativeViewer): the native enums the wrapper casts
// to, numbered as the managed SIE* enums, and the series structure the viewer reads.
using System;
using System.Runtime.InteropServices;

namespace SINOIMAGEVIEWER
{
	public enum SIE_StatusNotify { SIEStatus_None = 0, SIEStatus_MouseDBClick = 1 }

	internal enum SIE_MouseButton { Left = 0, Middle = 1, Right = 2 }

	internal enum SIE_BrowserMouseAction { None = 0, Position = 1, Scout = 2, Paging = 3, Pan = 4, Zoom = 5, WindowLevel = 6, Rotate = 7 }

	internal enum SIE_Layout { L1x1 = 0, L1x2 = 1, L2x1 = 2, L2x2 = 3, L2x3 = 4, L3x2 = 5, L3x3 = 6, Horizontal3 = 7, Vertical3 = 8, Double1 = 9, Double2 = 10, Double3 = 11 }

	internal enum SIE_ROIType { Line = 0, Circle = 1, Mark = 2 }

	internal enum SIE_ViewOrientation { Axial = 0, Coronal = 1, Sagittal = 2 }

	internal enum SIE_LookupTable { Gray = 0 }

	internal enum SIE_OpacityMode { Linear = 0, Log = 1 }

	internal enum SIE_PixelWWWLUnit { SIE_PIXEL_WWWL_UNIT_UPTAKE = 1, SIE_PIXEL_WWWL_UNIT_SUV = 3, SIE_PIXEL_WWWL_UNIT_SUL = 4, SIE_PIXEL_WWWL_UNIT_SUVBSA = 5 }

	internal enum SIE_MPRMouseAction { None = 0, Locate = 1, Pan = 2, Zoom = 3, WindowLevel = 4, Rotate = 5, Roi = 6, Window = 7 }

	internal enum SIE_FusionMouseAction { Paging = 0, Select = 1, SelectCrossPoint = 2, Translate = 3, Zoom = 4, WindowLevel = 5, LevelRotate = 6, FusePercent = 7 }

	/// <summary>
	/// A series as the viewer reads it: the header, then a pointer to SliceCount slices of
	/// Rows*Columns 16-bit values in slice order. The structure and its pixels are allocated with
	/// Marshal.AllocHGlobal and freed by ReleaseMedSeries.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MED_STRUCT_SERIES
	{
		public int Rows;
		public int Columns;
		public int SliceCount;
		public double WindowCenter;
		public double WindowWidth;
		public IntPtr Pixels;
	}
}
