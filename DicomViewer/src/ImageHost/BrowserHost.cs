/*
 * Three ImageHost subclasses place a native image view on this control's window handle: a fusion
 * browser, an MPR browser and a plain browser. Each creates its view in CreateImageView and
 * registers its own ImageViewerWrapper instance for callbacks on the new view id. It then forwards
 * the wrapper's double-click notice as the MouseRightDoubleClick event. ShowImageInit sets the
 * layout and a default action for each mouse button. The public overrides pass later changes
 * straight to static ImageViewerWrapper calls keyed by the inherited viewHandle.
 */
using DicomViewer.Logic;
using DicomViewerInterop;

namespace DicomViewer.ImageHost
{
    public class FusionBrowserHost : ImageHost
    {
        /// <summary>
        /// Instance wrapper used only for callbacks. It is held in a field so the wrapper and its
        /// subscription stay alive as long as the host.
        /// </summary>
        ImageViewerWrapper callbackWrapper = new ImageViewerWrapper();
        protected override int CreateImageView()
        {
            int viewID = ImageViewerWrapper.CreateFusionBrowser(this.Handle);
            // SetCallBack binds the wrapper to this view id before the handler is attached, so
            // notices from the new view reach this host.
            callbackWrapper.SetCallBack(viewID);
            callbackWrapper.OnMouseDBClicked += CallbackWrapper_OnMouseDBClicked;
            return viewID;
        }

        private void CallbackWrapper_OnMouseDBClicked()
        {
            // BeginInvoke raises the event asynchronously, so the wrapper's callback returns
            // without waiting for handlers. With no subscriber, the null check skips it.
            MouseRightDoubleClick?.BeginInvoke(null, null);
        }

        protected override void ShowImageInit()
        {
            // A single pane. Middle and left drag change the fusion blend percentage, and right
            // drag changes window/level.
            ImageViewerWrapper.SetLayout(viewHandle, SIELayout.SIE_1x1_LAYOUT);
            ImageViewerWrapper.SetFusionViewMouseAction(viewHandle, SIEMouseButton.SIE_MIDDLE,
                SIEFusionMouseAction.SIE_FUSION_MOUSE_ADJUST_FUSE_PERCENT);

            ImageViewerWrapper.SetFusionViewMouseAction(viewHandle, SIEMouseButton.SIE_RIGHT,
                SIEFusionMouseAction.SIE_FUSION_MOUSE_ADJUST_WINDOWLEVEL);

            ImageViewerWrapper.SetFusionViewMouseAction(viewHandle, SIEMouseButton.SIE_LEFT,
                SIEFusionMouseAction.SIE_FUSION_MOUSE_ADJUST_FUSE_PERCENT);
        }

        /// <summary>
        /// Replaces, for one button, the default set in ShowImageInit.
        /// </summary>
        public override void SetFusionViewMouseAction(SIEMouseButton button, SIEFusionMouseAction action)
        {
            ImageViewerWrapper.SetFusionViewMouseAction(viewHandle, button, action);
        }

        public override void ReleaseMedSeries()
        {
            // Both the primary series and the PET series are handed back to the shared
            // MedSeriesManager instance.
            MedSeriesManager.Instance.ReleaseSeries(seriesPtr);
            MedSeriesManager.Instance.ReleaseSeries(petSeriesPtr);
        }

        public override void SetFusionCrosslineVisibility(bool show)
        {
            ImageViewerWrapper.SetFusionCrosslineVisibility(viewHandle, show);
        }
    }

    public class MPRBrowserHost : ImageHost
    {
        ImageViewerWrapper callbackWrapper = new ImageViewerWrapper();
        protected override int CreateImageView()
        {
            int viewID = ImageViewerWrapper.CreateMPRBrowser(this.Handle);
            callbackWrapper.SetCallBack(viewID);
            callbackWrapper.OnMouseDBClicked += CallbackWrapper_OnMouseDBClicked;
            return viewID;
        }

        private void CallbackWrapper_OnMouseDBClicked()
        {
            MouseRightDoubleClick?.BeginInvoke(null, null);
        }

        protected override void ShowImageInit()
        {
            // Four panes with MPR axes shown. Middle and left drag adjust window, and right drag
            // adjusts window/level.
            ImageViewerWrapper.SetLayout(viewHandle, SIELayout.SIE_2x2_LAYOUT);
            SetMPRAxisVisibility(true);

            ImageViewerWrapper.SetMPRBrowserViewMouseAction(viewHandle, SIEMouseButton.SIE_MIDDLE,
                SIEMPRMouseAction.SIE_MPR_MOUSE_ADJUST_WINDOW);
            ImageViewerWrapper.SetMPRBrowserViewMouseAction(viewHandle, SIEMouseButton.SIE_RIGHT,
                SIEMPRMouseAction.SIE_MPR_MOUSE_ADJUST_WINDOWLEVEL);
            ImageViewerWrapper.SetMPRBrowserViewMouseAction(viewHandle, SIEMouseButton.SIE_LEFT,
                SIEMPRMouseAction.SIE_MPR_MOUSE_ADJUST_WINDOW);
        }

        /// <summary>
        /// Replaces, for one button, the MPR default set in ShowImageInit.
        /// </summary>
        public override void SetMPRMouseAction(SIEMouseButton button, SIEMPRMouseAction action)
        {
            ImageViewerWrapper.SetMPRBrowserViewMouseAction(viewHandle, button, action);
        }

        public override void SetMPRAxisVisibility(bool show)
        {
            ImageViewerWrapper.SetMPRAxisVisibility(viewHandle, show);
        }
    }

    public class BrowserHost : ImageHost
    {
        ImageViewerWrapper callbackWrapper = new ImageViewerWrapper();
        protected override int CreateImageView()
        {
            int viewID = ImageViewerWrapper.CreateBrowser(this.Handle);
            callbackWrapper.SetCallBack(viewID);
            callbackWrapper.OnMouseDBClicked += CallbackWrapper_OnMouseDBClicked;
            return viewID;
        }

        private void CallbackWrapper_OnMouseDBClicked()
        {
            MouseRightDoubleClick?.BeginInvoke(null, null);
        }

        protected override void ShowImageInit()
        {
            // Unlike the other two hosts, no layout is set here. Left and middle drag zoom, and
            // right drag adjusts window/level.
            ImageViewerWrapper.SetBrowserViewMouseAction(viewHandle, SIEMouseButton.SIE_LEFT,
                SIEBrowserMouseAction.SIE_BROWSER_MOUSE_ZOOM);
            ImageViewerWrapper.SetBrowserViewMouseAction(viewHandle, SIEMouseButton.SIE_MIDDLE,
                SIEBrowserMouseAction.SIE_BROWSER_MOUSE_ZOOM);
            ImageViewerWrapper.SetBrowserViewMouseAction(viewHandle, SIEMouseButton.SIE_RIGHT,
                SIEBrowserMouseAction.SIE_BROWSER_MOUSE_ADJUST_WINDOWLEVEL);
        }

        public override void SetMouseAction(SIEMouseButton button,
            SIEBrowserMouseAction action)
        {
            ImageViewerWrapper.SetBrowserViewMouseAction(viewHandle, button, action);
        }
    }
}
