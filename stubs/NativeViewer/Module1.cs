// Stand-in for the native image viewer (stubs/NativeViewer): a plain renderer compiled into the
// interop assembly so that the wrapper runs without the native library. It keeps each view's
// state from the calls, counts handles up from 1, and draws a capture of the current slice in
// grey through the view's window and level. It has no activity data, so a PET dose range is
// returned unchanged by ConvertPETDoseRangeByUnit.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class Module1
{
	private class View
	{
		public int Kind;
		public SINOIMAGEVIEWER.SIE_Layout Layout;
		public readonly Dictionary<SINOIMAGEVIEWER.SIE_MouseButton, int> MouseActions = new Dictionary<SINOIMAGEVIEWER.SIE_MouseButton, int>();
		public int WindowWidth;
		public int WindowLevel;
		public bool FlipX;
		public bool FlipY;
		public int Rotation;
		public SINOIMAGEVIEWER.SIE_ViewOrientation Orientation;
		public bool Ruler = true;
		public bool Overlay = true;
		public double DoseMin;
		public double DoseMax;
		public SINOIMAGEVIEWER.SIE_PixelWWWLUnit Unit = SINOIMAGEVIEWER.SIE_PixelWWWLUnit.SIE_PIXEL_WWWL_UNIT_SUV;
		public SINOIMAGEVIEWER.SIE_LookupTable LookupTable;
		public byte[] LookupTable2;
		public byte[] FusionLookupTable2;
		public SINOIMAGEVIEWER.SIE_OpacityMode Opacity;
		public double SlabThickness;
		public int SlabStatisticMode;
		public readonly List<SINOIMAGEVIEWER.SIE_ROIType> Rois = new List<SINOIMAGEVIEWER.SIE_ROIType>();
		public int CineBegin;
		public int CineEnd;
		public int CineStep;
		public string CineState = "Stopped";
		public int SliceIndex;
		public bool AxisVisible;
		public bool CrosslineVisible = true;
		public bool Visible;
		public int Left;
		public int Top;
		public int Width;
		public int Height;
		public IntPtr Series;
		public IntPtr FusionSeries;
		public StatusNotifyCallBackDelegate CallBack;
	}

	private static readonly Dictionary<int, View> views = new Dictionary<int, View>();

	private static int nextHandle = 1;

	private static void On(int handle, Action<View> action)
	{
		View view;
		if (views.TryGetValue(handle, out view))
		{
			action(view);
		}
	}

	private static SINOIMAGEVIEWER.MED_STRUCT_SERIES? Header(IntPtr series)
	{
		if (series == IntPtr.Zero)
		{
			return null;
		}
		return (SINOIMAGEVIEWER.MED_STRUCT_SERIES)Marshal.PtrToStructure(series, typeof(SINOIMAGEVIEWER.MED_STRUCT_SERIES));
	}

	private static void DefaultWindow(View view)
	{
		SINOIMAGEVIEWER.MED_STRUCT_SERIES? header = Header(view.Series);
		if (header.HasValue)
		{
			view.WindowWidth = (int)header.Value.WindowWidth;
			view.WindowLevel = (int)header.Value.WindowCenter;
		}
	}

	private static unsafe int Create(HWND__* hwnd, int kind)
	{
		int handle = nextHandle++;
		views[handle] = new View { Kind = kind };
		// The window's own double-click stands in for the native view's mouse handling.
		Control control = Control.FromHandle(new IntPtr(hwnd));
		if (control != null)
		{
			control.DoubleClick += (s, e) => On(handle, v => v.CallBack?.Invoke(SINOIMAGEVIEWER.SIE_StatusNotify.SIEStatus_MouseDBClick, handle, 0, 0));
		}
		return handle;
	}

	internal static int SI_Initialize()
	{
		return 1;
	}

	internal static void SI_RemoveAll()
	{
		views.Clear();
	}

	internal static unsafe int SI_CreateBrowser(HWND__* hwnd)
	{
		return Create(hwnd, 0);
	}

	internal static unsafe int SI_CreateOrthoMPR(HWND__* hwnd)
	{
		return Create(hwnd, 1);
	}

	internal static unsafe int SI_CreateFusionView(HWND__* hwnd)
	{
		return Create(hwnd, 2);
	}

	internal static void SI_RemoveView(int handle)
	{
		views.Remove(handle);
	}

	internal static void SI_SetStatusNotifyCallBack(int handle, StatusNotifyCallBackDelegate callBack)
	{
		On(handle, v => v.CallBack = callBack);
	}

	internal static void SI_MoveView(int handle, int left, int top, int width, int height)
	{
		On(handle, v => { v.Left = left; v.Top = top; v.Width = width; v.Height = height; });
	}

	internal static void SI_ShowView(int handle)
	{
		On(handle, v => v.Visible = true);
	}

	internal static void SI_Render(int handle)
	{
		On(handle, v => v.Visible = true);
	}

	internal static void SI_SetBrowserViewMouseAction(int handle, SINOIMAGEVIEWER.SIE_MouseButton button, SINOIMAGEVIEWER.SIE_BrowserMouseAction action)
	{
		On(handle, v => v.MouseActions[button] = (int)action);
	}

	internal static void SI_SetMPRViewMouseAction(int handle, SINOIMAGEVIEWER.SIE_MouseButton button, SINOIMAGEVIEWER.SIE_MPRMouseAction action)
	{
		On(handle, v => v.MouseActions[button] = (int)action);
	}

	internal static void SI_SetFusionViewMouseAction(int handle, SINOIMAGEVIEWER.SIE_MouseButton button, SINOIMAGEVIEWER.SIE_FusionMouseAction action)
	{
		On(handle, v => v.MouseActions[button] = (int)action);
	}

	internal static void SI_SetLayout(int handle, SINOIMAGEVIEWER.SIE_Layout layout)
	{
		On(handle, v => v.Layout = layout);
	}

	internal static void SI_CreateROI(int handle, SINOIMAGEVIEWER.SIE_ROIType type)
	{
		On(handle, v => v.Rois.Add(type));
	}

	internal static void SI_RemoveSelectedROI(int handle)
	{
		// The last ROI created counts as the selected one.
		On(handle, v => { if (v.Rois.Count > 0) v.Rois.RemoveAt(v.Rois.Count - 1); });
	}

	internal static void SI_RemoveAllROI(int handle)
	{
		On(handle, v => v.Rois.Clear());
	}

	internal static void SI_FlipX(int handle)
	{
		On(handle, v => v.FlipX = !v.FlipX);
	}

	internal static void SI_FlipY(int handle)
	{
		On(handle, v => v.FlipY = !v.FlipY);
	}

	internal static void SI_Rotate(int handle, int angleInDegree)
	{
		On(handle, v => v.Rotation = ((v.Rotation + angleInDegree) % 360 + 360) % 360);
	}

	internal static void SI_SetWWWL(int handle, int ww, int wl)
	{
		On(handle, v => { v.WindowWidth = ww; v.WindowLevel = wl; });
	}

	internal static void SI_SetDefaultWWWL(int handle)
	{
		On(handle, DefaultWindow);
	}

	internal static void SI_SetViewOrientation(int handle, SINOIMAGEVIEWER.SIE_ViewOrientation orientation)
	{
		On(handle, v => v.Orientation = orientation);
	}

	internal static void SI_ResetView(int handle)
	{
		On(handle, v => { v.FlipX = false; v.FlipY = false; v.Rotation = 0; DefaultWindow(v); });
	}

	internal static void SI_ShowRuler(int handle, bool show)
	{
		On(handle, v => v.Ruler = show);
	}

	internal static void SI_ShowOverlay(int handle)
	{
		On(handle, v => v.Overlay = true);
	}

	internal static void SI_HideOverlay(int handle)
	{
		On(handle, v => v.Overlay = false);
	}

	internal static void SI_SetPETDoseRange(int handle, double min, double max)
	{
		On(handle, v => { v.DoseMin = min; v.DoseMax = max; });
	}

	internal static void SI_ConvertPETDoseRangeByUnit(int handle, SINOIMAGEVIEWER.SIE_PixelWWWLUnit inputUnit, double inputMin, double inputMax, SINOIMAGEVIEWER.SIE_PixelWWWLUnit outputUnit, ref double outputMin, ref double outputMax)
	{
		if (views.ContainsKey(handle))
		{
			outputMin = inputMin;
			outputMax = inputMax;
		}
	}

	internal static void SI_SetPixelUnit(int handle, SINOIMAGEVIEWER.SIE_PixelWWWLUnit unit)
	{
		On(handle, v => v.Unit = unit);
	}

	internal static void SI_GetPixelUnit(int handle, ref SINOIMAGEVIEWER.SIE_PixelWWWLUnit unit)
	{
		View view;
		if (views.TryGetValue(handle, out view))
		{
			unit = view.Unit;
		}
	}

	internal static void SI_SetLookupTable(int handle, SINOIMAGEVIEWER.SIE_LookupTable table)
	{
		On(handle, v => v.LookupTable = table);
	}

	internal static void SI_SetLookupTable2(int handle, byte[] table)
	{
		On(handle, v => v.LookupTable2 = (byte[])table.Clone());
	}

	internal static void SI_SetFusionLookupTable2(int handle, byte[] table)
	{
		On(handle, v => v.FusionLookupTable2 = (byte[])table.Clone());
	}

	internal static void SI_SetOpacityMode(int handle, SINOIMAGEVIEWER.SIE_OpacityMode mode)
	{
		On(handle, v => v.Opacity = mode);
	}

	internal static void SI_SetSlabThickness(int handle, double thickness)
	{
		On(handle, v => v.SlabThickness = thickness);
	}

	internal static void SI_SetSlabStatisticMode(int handle, int mode)
	{
		On(handle, v => v.SlabStatisticMode = mode);
	}

	internal static void SI_SetMPRAxisVisibility(int handle, bool show)
	{
		On(handle, v => v.AxisVisible = show);
	}

	internal static void SI_SetFusionCrosslineVisibility(int handle, bool visible)
	{
		On(handle, v => v.CrosslineVisible = visible);
	}

	internal static void SI_CineRange(int handle, int begin, int end, int step)
	{
		On(handle, v => { v.CineBegin = begin; v.CineEnd = end; v.CineStep = step; });
	}

	internal static void SI_CineStart(int handle)
	{
		On(handle, v => v.CineState = "Playing");
	}

	internal static void SI_CineStop(int handle)
	{
		On(handle, v => v.CineState = "Stopped");
	}

	internal static void SI_CinePause(int handle)
	{
		On(handle, v => v.CineState = "Paused");
	}

	internal static void SI_CinePauseResume(int handle)
	{
		On(handle, v => v.CineState = v.CineState == "Paused" ? "Playing" : v.CineState);
	}

	internal static unsafe void SI_SetSeries(int handle, SINOIMAGEVIEWER.MED_STRUCT_SERIES* series)
	{
		On(handle, v => { v.Series = new IntPtr(series); v.SliceIndex = 0; DefaultWindow(v); });
	}

	internal static unsafe void SI_SetFusionSeries(int handle, SINOIMAGEVIEWER.MED_STRUCT_SERIES* series)
	{
		On(handle, v => v.FusionSeries = new IntPtr(series));
	}

	internal static void SI_ClearViewData(int handle)
	{
		On(handle, v => { v.Series = IntPtr.Zero; v.FusionSeries = IntPtr.Zero; v.Rois.Clear(); });
	}

	internal static void SI_SetSliceIndex(int handle, int index)
	{
		On(handle, v =>
		{
			SINOIMAGEVIEWER.MED_STRUCT_SERIES? header = Header(v.Series);
			v.SliceIndex = header.HasValue ? Math.Max(0, Math.Min(index, header.Value.SliceCount - 1)) : 0;
		});
	}

	internal static int SI_GetSliceIndex(int handle)
	{
		View view;
		return views.TryGetValue(handle, out view) ? view.SliceIndex : 0;
	}

	/// <summary>
	/// Fills rgb with width*height grey pixels: the current slice scaled to the capture size
	/// (nearest sample) through the view's window and level. A view with no series stays black.
	/// </summary>
	internal static void SI_CaptureView(int handle, int width, int height, byte[] rgb)
	{
		View view;
		if (!views.TryGetValue(handle, out view))
		{
			return;
		}
		SINOIMAGEVIEWER.MED_STRUCT_SERIES? header = Header(view.Series);
		if (!header.HasValue || header.Value.SliceCount <= 0)
		{
			return;
		}
		SINOIMAGEVIEWER.MED_STRUCT_SERIES series = header.Value;
		double ww = Math.Max(1, view.WindowWidth);
		double low = view.WindowLevel - ww / 2;
		long sliceOffset = (long)view.SliceIndex * series.Rows * series.Columns;
		for (int y = 0; y < height; y++)
		{
			int row = (int)((long)y * series.Rows / height);
			for (int x = 0; x < width; x++)
			{
				int column = (int)((long)x * series.Columns / width);
				short value = Marshal.ReadInt16(series.Pixels, (int)((sliceOffset + (long)row * series.Columns + column) * 2));
				byte grey = (byte)Math.Max(0, Math.Min(255, Math.Round((value - low) / ww * 255)));
				int i = (y * width + x) * 3;
				rgb[i] = grey;
				rgb[i + 1] = grey;
				rgb[i + 2] = grey;
			}
		}
	}

	internal static unsafe void SI_ReleaseMedSeries(SINOIMAGEVIEWER.MED_STRUCT_SERIES* series)
	{
		IntPtr pointer = new IntPtr(series);
		if (pointer == IntPtr.Zero)
		{
			return;
		}
		foreach (View view in views.Values)
		{
			if (view.Series == pointer) view.Series = IntPtr.Zero;
			if (view.FusionSeries == pointer) view.FusionSeries = IntPtr.Zero;
		}
		Marshal.FreeHGlobal(series->Pixels);
		Marshal.FreeHGlobal(pointer);
	}

	internal static unsafe void __ExceptionPtrCopy(void* target, void* source)
	{
		Buffer.MemoryCopy(source, target, 16, 16);
	}

	internal static unsafe void __ExceptionPtrDestroy(void* target)
	{
		*(long*)target = 0;
		*((long*)target + 1) = 0;
	}
}
