/*
 * Managed front end for a native image viewer: every static method of ImageViewerWrapper forwards
 * its arguments to a matching Module1.SI_ function. Along the way it turns bools into one-byte
 * values, managed enums into SINOIMAGEVIEWER enums by numeric value, and IntPtr values into typed
 * native pointers. The Create methods take a native window pointer and return an int, and the
 * per-view methods all take an int windowHandle. CaptureView fills an SISCaptureView whose width
 * and height the caller sets beforehand. An instance registers a status callback through
 * SetCallBack, and a double-click status raises OnMouseDBClicked.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace DicomViewerInterop
{
	/// <summary>
	/// Holds one color as three 0–255 byte channels.
	/// </summary>
	public class SISRGB
	{
		public byte Red;

		public byte Green;

		public byte Blue;
	}

	public class SISLookupTable
	{
		/// <summary>
		/// new SISRGB[256] allocates references only, so every entry stays null until the caller
		/// assigns an SISRGB to it.
		/// </summary>
		public SISLookupTable()
		{
			this.table = new SISRGB[256];
		}

		public SISRGB[] table;
	}

	public class SISColor
	{
		public byte Red;

		public byte Green;

		public byte Blue;
	}

	/// <summary>
	/// Carries the capture size in and the pixels out: the caller sets width and height, and
	/// CaptureView fills count and pixel.
	/// </summary>
	public class SISCaptureView
	{
		public SISCaptureView()
		{
			this.width = 0;
			this.height = 0;
			this.count = 0;
			this.pixel = null;
		}

		public SISColor[] pixel;

		public int width;

		public int height;

		public int count;
	}

	public class ImageViewerWrapper
	{
		/// <summary>
		/// The native int result maps to true for any nonzero value and to false for zero, and U1
		/// marshals the bool as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool Initialize()
		{
			return Module1.SI_Initialize() != 0;
		}

		public static void RemoveAll()
		{
			Module1.SI_RemoveAll();
		}

		/// <summary>
		/// The IntPtr is reinterpreted as an HWND__ pointer and passed on as is, with no check here
		/// for IntPtr.Zero.
		/// </summary>
		public static unsafe int CreateBrowser(IntPtr windowSafeHWND)
		{
			return Module1.SI_CreateBrowser((HWND__*)windowSafeHWND.ToPointer());
		}

		/// <summary>
		/// Every move is followed by SI_ShowView, so callers of MoveView do not call ShowView
		/// themselves.
		/// </summary>
		public static void MoveView(int windowHandle, int left, int top, int width, int height)
		{
			Module1.SI_MoveView(windowHandle, left, top, width, height);
			Module1.SI_ShowView(windowHandle);
		}

		public static void ShowView(int windowHandle)
		{
			Module1.SI_ShowView(windowHandle);
		}

		/// <summary>
		/// The enum casts keep only the numeric value, so each managed enum member must have the
		/// same number as its SINOIMAGEVIEWER counterpart, or the native side receives a different
		/// member. The same rule applies to every enum cast below.
		/// </summary>
		public static void SetBrowserViewMouseAction(int windowHandle, SIEMouseButton button, SIEBrowserMouseAction action)
		{
			Module1.SI_SetBrowserViewMouseAction(windowHandle, (SINOIMAGEVIEWER.SIE_MouseButton)button, (SINOIMAGEVIEWER.SIE_BrowserMouseAction)action);
		}

		public static void SetLayout(int windowHandle, SIELayout layout)
		{
			Module1.SI_SetLayout(windowHandle, (SINOIMAGEVIEWER.SIE_Layout)layout);
		}

		public static void CreateROI(int windowHandle, SIEROIType type)
		{
			Module1.SI_CreateROI(windowHandle, (SINOIMAGEVIEWER.SIE_ROIType)type);
		}

		public static void FlipX(int windowHandle)
		{
			Module1.SI_FlipX(windowHandle);
		}

		public static void FlipY(int windowHandle)
		{
			Module1.SI_FlipY(windowHandle);
		}

		public static void Rotate(int windowHandle, int angleInDegree)
		{
			Module1.SI_Rotate(windowHandle, angleInDegree);
		}

		public static void SetWWWL(int windowHandle, int ww, int wl)
		{
			Module1.SI_SetWWWL(windowHandle, ww, wl);
		}

		public static void SetViewOrientation(int windowHandle, SIEViewOrientation orientation)
		{
			Module1.SI_SetViewOrientation(windowHandle, (SINOIMAGEVIEWER.SIE_ViewOrientation)orientation);
		}

		public static void ResetView(int windowHandle)
		{
			Module1.SI_ResetView(windowHandle);
		}

		/// <summary>
		/// U1 marshals the flag as one byte, the same as the other bool parameters in this class.
		/// </summary>
		public static void ShowRuler(int windowHandle, [MarshalAs(UnmanagedType.U1)] bool show)
		{
			Module1.SI_ShowRuler(windowHandle, show);
		}

		/// <summary>
		/// The flag picks one of two native calls, show or hide, instead of being passed through.
		/// </summary>
		public static void ShowOverlay(int windowHandle, [MarshalAs(UnmanagedType.U1)] bool show)
		{
			if (show)
			{
				Module1.SI_ShowOverlay(windowHandle);
			}
			else
			{
				Module1.SI_HideOverlay(windowHandle);
			}
		}

		public static void SetPETDoseRange(int windowHandle, double min, double max)
		{
			Module1.SI_SetPETDoseRange(windowHandle, min, max);
		}

		public static void SetLookupTable(int windowHandle, SIELookupTable table)
		{
			Module1.SI_SetLookupTable(windowHandle, (SINOIMAGEVIEWER.SIE_LookupTable)table);
		}

		public static void SetOpacityMode(int windowHandle, SIEOpacityMode mode)
		{
			Module1.SI_SetOpacityMode(windowHandle, (SINOIMAGEVIEWER.SIE_OpacityMode)mode);
		}

		/// <summary>
		/// Forwards to SI_SetPixelUnit, whose name differs from this method's.
		/// </summary>
		public static void SetPixelWWWLUnit(int windowHandle, SIEPixelWWWLUnit unit)
		{
			Module1.SI_SetPixelUnit(windowHandle, (SINOIMAGEVIEWER.SIE_PixelWWWLUnit)unit);
		}

		public static void SetSlabThickness(int windowHandle, double thickness)
		{
			Module1.SI_SetSlabThickness(windowHandle, thickness);
		}

		public static void SetSlabStatisticMode(int windowHandle, int mode)
		{
			Module1.SI_SetSlabStatisticMode(windowHandle, mode);
		}

		public static void RemoveSelectedRoi(int windowHandle)
		{
			Module1.SI_RemoveSelectedROI(windowHandle);
		}

		public static void RemoveAllRoi(int windowHandle)
		{
			Module1.SI_RemoveAllROI(windowHandle);
		}

		/// <summary>
		/// The IntPtr is reinterpreted as MED_STRUCT_SERIES* without any check, so it must point to
		/// memory laid out as that native struct.
		/// </summary>
		public static unsafe void SetSeries(int windowHandle, IntPtr intPtr)
		{
			SINOIMAGEVIEWER.MED_STRUCT_SERIES* ptr = (SINOIMAGEVIEWER.MED_STRUCT_SERIES*)intPtr.ToPointer();
			Module1.SI_SetSeries(windowHandle, ptr);
		}

		public static void MoviePlay(int windowHandle)
		{
			Module1.SI_CineStart(windowHandle);
		}

		public static void MovieStop(int windowHandle)
		{
			Module1.SI_CineStop(windowHandle);
		}

		public static void MoviePause(int windowHandle)
		{
			Module1.SI_CinePause(windowHandle);
		}

		public static void MoviePauseResume(int windowHandle)
		{
			Module1.SI_CinePauseResume(windowHandle);
		}

		public static void MovieRange(int windowHandle, int begin, int end, int step)
		{
			Module1.SI_CineRange(windowHandle, begin, end, step);
		}

		public static void ClearViewData(int windowHandle)
		{
			Module1.SI_ClearViewData(windowHandle);
		}

		public static void SetSliceIndex(int windowHandle, int index)
		{
			Module1.SI_SetSliceIndex(windowHandle, index);
		}

		public static void RemoveView(int windowHandle)
		{
			Module1.SI_RemoveView(windowHandle);
		}

		/// <summary>
		/// Takes the same pointer type that SetSeries and SetFusionSeries pass to the native side.
		/// </summary>
		public static unsafe void ReleaseMedSeries(IntPtr seriesPtr)
		{
			Module1.SI_ReleaseMedSeries((SINOIMAGEVIEWER.MED_STRUCT_SERIES*)seriesPtr.ToPointer());
		}

		/// <summary>
		/// Forwards to SI_CreateOrthoMPR and returns its int the same way CreateBrowser does.
		/// </summary>
		public static unsafe int CreateMPRBrowser(IntPtr windowSafeHWND)
		{
			return Module1.SI_CreateOrthoMPR((HWND__*)windowSafeHWND.ToPointer());
		}

		public static void SetMPRBrowserViewMouseAction(int windowHandle, SIEMouseButton button, SIEMPRMouseAction action)
		{
			Module1.SI_SetMPRViewMouseAction(windowHandle, (SINOIMAGEVIEWER.SIE_MouseButton)button, (SINOIMAGEVIEWER.SIE_MPRMouseAction)action);
		}

		public static void SetMPRAxisVisibility(int windowHandle, [MarshalAs(UnmanagedType.U1)] bool show)
		{
			Module1.SI_SetMPRAxisVisibility(windowHandle, show);
		}

		public static unsafe int CreateFusionBrowser(IntPtr windowSafeHWND)
		{
			return Module1.SI_CreateFusionView((HWND__*)windowSafeHWND.ToPointer());
		}

		public static void SetFusionViewMouseAction(int windowHandle, SIEMouseButton button, SIEFusionMouseAction action)
		{
			Module1.SI_SetFusionViewMouseAction(windowHandle, (SINOIMAGEVIEWER.SIE_MouseButton)button, (SINOIMAGEVIEWER.SIE_FusionMouseAction)action);
		}

		public static unsafe void SetFusionSeries(int windowHandle, IntPtr intPtr)
		{
			SINOIMAGEVIEWER.MED_STRUCT_SERIES* ptr = (SINOIMAGEVIEWER.MED_STRUCT_SERIES*)intPtr.ToPointer();
			Module1.SI_SetFusionSeries(windowHandle, ptr);
		}

		public static void SetDefaultWWWL(int windowHandle)
		{
			Module1.SI_SetDefaultWWWL(windowHandle);
		}

		public static void SetFusionCrosslineVisibility(int windowHandle, [MarshalAs(UnmanagedType.U1)] bool visible)
		{
			Module1.SI_SetFusionCrosslineVisibility(windowHandle, visible);
		}

		public static void Render(int windowHandle)
		{
			Module1.SI_Render(windowHandle);
		}

		/// <summary>
		/// Tables are 768 bytes: 256 red entries, then 256 green, then 256 blue.
		/// </summary>
		public static void SetLookupTable2(int windowHandle, byte[] table)
		{
			Module1.SI_SetLookupTable2(windowHandle, table);
		}

		/// <summary>
		/// Forwards the byte array to the fusion variant in the same way SetLookupTable2 does.
		/// </summary>
		public static void SetFusionLookupTable2(int windowHandle, byte[] table)
		{
			Module1.SI_SetFusionLookupTable2(windowHandle, table);
		}

		public static int GetSliceIndex(int windowHandle)
		{
			return Module1.SI_GetSliceIndex(windowHandle);
		}

		/// <summary>
		/// The converted range is returned through the two ref parameters, which the native call
		/// writes to.
		/// </summary>
		public static void ConvertPETDoseRangeByUnit(int windowHandle, SIEPixelWWWLUnit inputUnit, double inputMin, double inputMax, SIEPixelWWWLUnit outputUnit, ref double outputMin, ref double outputMax)
		{
			Module1.SI_ConvertPETDoseRangeByUnit(windowHandle, (SINOIMAGEVIEWER.SIE_PixelWWWLUnit)inputUnit, inputMin, inputMax, (SINOIMAGEVIEWER.SIE_PixelWWWLUnit)outputUnit, ref outputMin, ref outputMax);
		}

		public static void GetPixelWWWLUnit(int windowHandle, ref SIEPixelWWWLUnit unit)
		{
			// Copies the caller's value into a native enum local so that it can be passed by ref,
			// then casts the result back, which makes the parameter both input and output.
			SINOIMAGEVIEWER.SIE_PixelWWWLUnit nativeUnit = (SINOIMAGEVIEWER.SIE_PixelWWWLUnit)unit;
			Module1.SI_GetPixelUnit(windowHandle, ref nativeUnit);
			unit = (SIEPixelWWWLUnit)nativeUnit;
		}

		/// <summary>
		/// Captures the view at the requested width and height; the native side fills one RGB
		/// triple per pixel, row by row.
		/// </summary>
		public static void CaptureView(int windowHandle, ref SISCaptureView view)
		{
			// Three bytes per pixel, in the order red, green, blue. For example, width 4 and
			// height 2 give a 24-byte buffer and 8 pixels, and pixel 5 reads bytes 15, 16 and 17.
			// A zero width or height gives empty arrays, and the loop does not run.
			byte[] rgb = new byte[view.width * view.height * 3];
			Module1.SI_CaptureView(windowHandle, view.width, view.height, rgb);
			// count is set only after the native call has filled rgb, and it bounds the loop
			// below.
			view.count = view.width * view.height;
			view.pixel = new SISColor[view.count];
			for (int i = 0; i < view.count; i++)
			{
				view.pixel[i] = new SISColor { Red = rgb[i * 3], Green = rgb[i * 3 + 1], Blue = rgb[i * 3 + 2] };
			}
		}

		/// <summary>
		/// Kept in a field so the delegate the native side calls lives as long as this wrapper.
		/// </summary>
		private StatusNotifyCallBackDelegate statusNotifyCallBack;

		public void SetCallBack(int windowHandle)
		{
			// Each call stores a new delegate in the one field, replacing any delegate kept from
			// an earlier call.
			this.statusNotifyCallBack = new StatusNotifyCallBackDelegate(this.StatusNotifyCallBack);
			Module1.SI_SetStatusNotifyCallBack(windowHandle, this.statusNotifyCallBack);
		}

		public event Action OnMouseDBClicked;

		[SpecialName]
		protected void raise_OnMouseDBClicked()
		{
			// Copying the event to a local before the null check keeps a concurrent unsubscribe
			// from nulling it between the check and the call.
			Action onMouseDBClicked = this.OnMouseDBClicked;
			if (onMouseDBClicked != null)
			{
				onMouseDBClicked();
			}
		}

		/// <summary>
		/// Only SIEStatus_MouseDBClick raises OnMouseDBClicked, and every other status returns
		/// without action.
		/// </summary>
		private void StatusNotifyCallBack(SINOIMAGEVIEWER.SIE_StatusNotify status, int windowHandle, ulong param, ulong additionalParam)
		{
			if (status == SINOIMAGEVIEWER.SIE_StatusNotify.SIEStatus_MouseDBClick)
			{
				Action onMouseDBClicked = this.OnMouseDBClicked;
				if (onMouseDBClicked != null)
				{
					onMouseDBClicked();
				}
			}
		}
	}
}
