/*
 * A WinForms user control that owns one native image view, known by an integer handle, and
 * forwards every display command to ImageViewerWrapper with that handle. The constructor gets the
 * handle from the overridable CreateImageView, shows the view, then runs the ShowImageInit hook.
 * Each load method builds a native series with MedSeriesManager on a background task, attaches it
 * to the view after the await, and most then set a slice, start an optional callback and post a
 * "HideLoading" message. Fusion loads attach a second series to the same view. ClearAll removes
 * the view and then releases the primary series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DicomViewer.Common;
using DicomViewer.Logic;
using DicomViewer.ViewModel;
using DicomViewerInterop;

namespace DicomViewer.ImageHost
{
    public class ImageHost : UserControl        
    {
        /// <summary>
        /// Starts at -1, which means no view. OnSizeChanged resizes the native view only while this
        /// is above zero, so the base class, whose CreateImageView returns -1, never resizes
        /// anything.
        /// </summary>
        protected int viewHandle = -1;
        /// <summary>
        /// Native series handles come from MedSeriesManager. A new load overwrites them, and the
        /// base ReleaseMedSeries hands back only seriesPtr.
        /// </summary>
        public IntPtr seriesPtr=IntPtr.Zero;
        public IntPtr petSeriesPtr=IntPtr.Zero;

        public Action MouseRightDoubleClick;

        private IContainer components;

        /// <summary>
        /// InitImage calls the virtual CreateImageView from here. An override therefore runs before
        /// the derived constructor body, and it sees only that class's field initializers.
        /// </summary>
        public ImageHost()
        {
            InitializeComponent();

            InitImage();
        }

        #region 初始化和数据加载
        /// <summary>
        /// Static and tied to no view handle. It returns whatever the wrapper's global
        /// initialization reports.
        /// </summary>
        public static bool Init()
        {
            return ImageViewerWrapper.Initialize();
        }

        /// <summary>
        /// A missing folder returns quietly and leaves seriesPtr as it was. LoadSeries runs on a
        /// pool thread. SetSeries runs after the await on the caller's context, the UI thread when
        /// called from the form. This overload sets no slice and posts no HideLoading.
        /// </summary>
        public async Task LoadFromFolderAsync(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            seriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
               return MedSeriesManager.Instance.LoadSeries(folder);
            });
            ImageViewerWrapper.SetSeries(viewHandle, seriesPtr);
        }

        /// <summary>
        /// The same load path, but the slice index is applied only after SetSeries, so it refers to
        /// the newly attached series.
        /// </summary>
        public async Task LoadFromFolderAsync(string folder,int index,Action LoadSerirsCompleted=null)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            seriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
                return MedSeriesManager.Instance.LoadSeries(folder);
            });
            ImageViewerWrapper.SetSeries(viewHandle, seriesPtr);
            this.SetSliceIndex(index);
            // BeginInvoke runs the callback asynchronously on a pool thread, so it must not touch
            // controls directly. This method does not wait for it.
            LoadSerirsCompleted?.BeginInvoke(null, null);
            // Early returns skip this message, so a loading indicator shown for a missing folder
            // is not hidden here.
            MessageManager.SendMsg<DBNull>(null, "HideLoading");
        }

        /// <summary>
        /// Both folders must exist, or nothing changes. The two series load one after the other.
        /// Neither is attached until both have loaded, and then the primary is set before the
        /// fusion series.
        /// </summary>
        public async Task LoadFusionFromFolderAsync(string CTfolder, string PETfolder,int index = 0, Action LoadSerirsCompleted = null)
        {
            if (!Directory.Exists(CTfolder))
            {
                return;
            }
            if (!Directory.Exists(PETfolder))
            {
                return;
            }
            seriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
                return MedSeriesManager.Instance.LoadSeries(CTfolder);
            });
            petSeriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
                return MedSeriesManager.Instance.LoadSeries(PETfolder);
            });
            ImageViewerWrapper.SetSeries(viewHandle, seriesPtr);
            ImageViewerWrapper.SetFusionSeries(viewHandle, petSeriesPtr);
            LoadSerirsCompleted?.BeginInvoke(null, null);
            MessageManager.SendMsg<DBNull>(null, "HideLoading");
        }

        /// <summary>
        /// A null or empty list returns without loading or messaging. Otherwise it works like the
        /// indexed folder overload, using the LoadSeries overload that takes file paths.
        /// </summary>
        public async Task LoadDicomFileListAsync(List<string> filePaths, int index, Action LoadSerirsCompleted=null)
        {
            if (filePaths==null||filePaths.Count<=0)
            {
                return;
            }
            seriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
                return MedSeriesManager.Instance.LoadSeries(filePaths);
            });
            ImageViewerWrapper.SetSeries(viewHandle, seriesPtr);
            this.SetSliceIndex(index);
            LoadSerirsCompleted?.BeginInvoke(null, null);
            MessageManager.SendMsg<DBNull>(null, "HideLoading");
        }

        /// <summary>
        /// Both lists must be non-empty. The loading and attach order matches
        /// LoadFusionFromFolderAsync.
        /// </summary>
        public async Task LoadFusionDicomFileListAsync(List<string> filePaths,List<string> petFilePaths, int index, Action LoadSerirsCompleted = null)
        {
            if (filePaths == null || filePaths.Count <= 0)
            {
                return;
            }
            if (petFilePaths == null || petFilePaths.Count <= 0)
            {
                return;
            }
            seriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
                return MedSeriesManager.Instance.LoadSeries(filePaths);
            });
            petSeriesPtr = await Task<IntPtr>.Factory.StartNew(() =>
            {
                return MedSeriesManager.Instance.LoadSeries(petFilePaths);
            });
            ImageViewerWrapper.SetSeries(viewHandle, seriesPtr);
            ImageViewerWrapper.SetFusionSeries(viewHandle, petSeriesPtr);
            LoadSerirsCompleted?.BeginInvoke(null, null);
            MessageManager.SendMsg<DBNull>(null, "HideLoading");
        }

        #endregion

        #region 业务相关
        /// <summary>
        /// Empty in the base class. Derived hosts supply the browser mouse mapping.
        /// </summary>
        public virtual void SetMouseAction(SIEMouseButton button, SIEBrowserMouseAction action)
        {

        }

        /// <summary>
        /// Empty hook for hosts that support the MPR mouse actions.
        /// </summary>
        public virtual void SetMPRMouseAction(SIEMouseButton button, SIEMPRMouseAction action)
        {

        }

        public void ShowImage()
        {
            ImageViewerWrapper.ShowView(viewHandle);
        }
        
        public void SetLayout(SIELayout layout)
        {
            ImageViewerWrapper.SetLayout(viewHandle, layout);
        }

        public void SetWwwl(int ww,int wl)
        {
            ImageViewerWrapper.SetWWWL(viewHandle, ww, wl);
        }

        public void CreateRoi(SIEROIType roi)
        {
            ImageViewerWrapper.CreateROI(viewHandle, roi);
        }

        public void SetViewOrientation(SIEViewOrientation orientation)
        {
            ImageViewerWrapper.SetViewOrientation(viewHandle, orientation);
        }

        public void FlipX()
        {
            ImageViewerWrapper.FlipX(viewHandle);
        }

        public void FlipY()
        {
            ImageViewerWrapper.FlipY(viewHandle);
        }

        public void ResetView()
        {
            ImageViewerWrapper.ResetView(viewHandle);
        }

        public void Rotate(int angle)
        {
            ImageViewerWrapper.Rotate(viewHandle, angle);
        }

        public void ShowRuler(bool show)
        {
            ImageViewerWrapper.ShowRuler(viewHandle, show);
        }

        public void ShowOverlay(bool show)
        {
            ImageViewerWrapper.ShowOverlay(viewHandle, show);
        }

        public void SetPETDoseRange(double min, double max)
        {
            ImageViewerWrapper.SetPETDoseRange(viewHandle, min, max);
        }

        public void SetLookupTable(SIELookupTable table)
        {
            ImageViewerWrapper.SetLookupTable(viewHandle, table);
        }

        public void SetLookupTable2(byte[] table)
        {
            ImageViewerWrapper.SetLookupTable2(viewHandle, table);
        }

        public void SetFusionLookupTable2(byte[] table)
        {
            ImageViewerWrapper.SetFusionLookupTable2(viewHandle, table);
        }

        public void SetOpacityMode(SIEOpacityMode mode)
        {
            ImageViewerWrapper.SetOpacityMode(viewHandle, mode);
        }

        public void SetPixelWWWLUnit(SIEPixelWWWLUnit unit)
        {
            ImageViewerWrapper.SetPixelWWWLUnit(viewHandle, unit);
        }

        public void SetSliceIndex(int index)
        {
            ImageViewerWrapper.SetSliceIndex(viewHandle, index);
        }

        public void SetSlabThickness(double thickness)
        {
            ImageViewerWrapper.SetSlabThickness(viewHandle, thickness);
        }

        public void SetSlabStatisticMode(int mode)
        {
            ImageViewerWrapper.SetSlabStatisticMode(viewHandle, mode);
        }

        public void SetDefaultWWWL()
        {
            ImageViewerWrapper.SetDefaultWWWL(viewHandle);
        }

        public void RemoveSelectedRoi()
        {
            ImageViewerWrapper.RemoveSelectedRoi(viewHandle);
        }

        public void RemoveAllRoi()
        {
            ImageViewerWrapper.RemoveAllRoi(viewHandle);
        }

        /// <summary>
        /// Forwards the frame range and step for movie playback. MoviePlay and the other controls
        /// below act on that range.
        /// </summary>
        public void MovieRange(int begin,int end,int step)
        {
            ImageViewerWrapper.MovieRange(viewHandle, begin, end, step);
        }

        public void MoviePlay()
        {
            ImageViewerWrapper.MoviePlay(viewHandle);
        }

        public void MovieStop()
        {
            ImageViewerWrapper.MovieStop(viewHandle);
        }

        public void MoviePause()
        {
            ImageViewerWrapper.MoviePause(viewHandle);
        }

        public void MoviePauseResume()
        {
            ImageViewerWrapper.MoviePauseResume(viewHandle);
        }

        /// <summary>
        /// The view is removed before its series is released, so the native view is gone by the
        /// time the series is freed.
        /// </summary>
        public void ClearAll()
        {
            this.RemoveView();
            this.ReleaseMedSeries();
        }
        #endregion

        #region 基本操作
        public void RemoveView()
        {
            ImageViewerWrapper.RemoveView(viewHandle);
        }

        /// <summary>
        /// Releases only seriesPtr. Overrides decide what happens to petSeriesPtr.
        /// </summary>
        public virtual void ReleaseMedSeries()
        {
            MedSeriesManager.Instance.ReleaseSeries(seriesPtr);
        }

        public int GetSilceIndex()
        {
            return ImageViewerWrapper.GetSliceIndex(viewHandle);
        }
        #endregion

        /// <summary>
        /// The base call comes first so SizeChanged handlers still fire. The native view is then
        /// stretched to cover the whole client area starting at (0,0).
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (viewHandle > 0)
            {
                ImageViewerWrapper.MoveView(viewHandle, 0, 0, this.Width, this.Height);

            }
        }
        /// <summary>
        /// The handle must exist before ShowImage, because ShowImage passes viewHandle.
        /// ShowImageInit runs last so overrides can configure a visible view.
        /// </summary>
        protected void InitImage()
        {
            viewHandle = CreateImageView();
            ShowImage();
            this.ShowImageInit();
        }

        protected virtual void ShowImageInit()
        {

        }

        /// <summary>
        /// Results come back through the ref parameters, so callers must initialise both outputs
        /// before the call.
        /// </summary>
        public void ConvertPETDoseRangeByUnit(SIEPixelWWWLUnit inputUnit,double inputMin,double inputMax, SIEPixelWWWLUnit outputUnit, ref double outputMin, ref double outputMax)
        {
            ImageViewerWrapper.ConvertPETDoseRangeByUnit(viewHandle, inputUnit, inputMin, inputMax, outputUnit, ref outputMin, ref outputMax);
        }

        public void GetPixelWWWLUnit(ref SIEPixelWWWLUnit unit)
        {
            ImageViewerWrapper.GetPixelWWWLUnit(viewHandle, ref unit);
        }

        public void Render()
        {
            ImageViewerWrapper.Render(viewHandle);
        }
       

        /// <summary>
        /// Overrides return the new native view handle. The base returns -1, meaning no view.
        /// </summary>
        protected virtual int CreateImageView()
        {
            return -1;
        }   

        /// <summary>
        /// Captures the native view at the size of the given control, not this host, and writes it
        /// as PNG whatever extension filename has. Any failure shows the full exception text in a
        /// message box, logs it and returns false.
        /// </summary>
        public bool ExportImage(Control control, string filename)
        {
            try
            {
                SISCaptureView view = new SISCaptureView();
                view.width = control.Width;
                view.height = control.Height;

                // width and height are set before this call as the requested capture size. The
                // bitmap is built from the values in view after the call.
                DicomViewerInterop.ImageViewerWrapper.CaptureView(viewHandle, ref view);


                using (Bitmap bmp = new Bitmap(view.width, view.height))
                {
                    for (int y = 0; y < view.height; y++)
                    {
                        for (int x = 0; x < view.width; x++)
                        {
                            // pixel is row-major: for width 512, point (3,2) is at 3 + 2*512 =
                            // 1027.
                            SISColor temp = view.pixel[x + y * view.width];
                            // The three-argument FromArgb always makes pixels fully opaque, so the
                            // PNG carries no transparency.
                            System.Drawing.Color c = System.Drawing.Color.FromArgb(temp.Red, temp.Green, temp.Blue);
                            bmp.SetPixel(x, y, c);
                        }
                    }
                    bmp.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                DicomViewer.Logic.Common.LogHelper.WriteLog(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Empty in the base class; MPR hosts override it to show or hide their axes.
        /// </summary>
        public virtual void SetMPRAxisVisibility(bool show)
        {

        }
        /// <summary>
        /// Fusion-only hooks; they do nothing unless a derived host overrides them.
        /// </summary>
        public virtual void SetFusionViewMouseAction(SIEMouseButton button, SIEFusionMouseAction action)
        {

        }
        public virtual void SetFusionCrosslineVisibility(bool show)
        {

        }

        /// <summary>
        /// Only the designer container is disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the designer component container and font-based autoscaling.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
