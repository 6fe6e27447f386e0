using System;
using System.Reflection;
using System.Windows.Forms;

namespace JB.Collections.Reporting.FlowDocumentReader.ZoomableDocumentReaderControl
{
    /// <summary>
    /// WinForms web browser (Navigate, Print, Url) that can zoom its page.
    /// </summary>
    public class ZoomWinFormBrowserControl : WebBrowser
    {
        // IWebBrowser2.ExecWB(OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, percent, null)
        private const int OLECMDID_OPTICAL_ZOOM = 63;
        private const int OLECMDEXECOPT_DONTPROMPTUSER = 2;
        private int zoom = 100;

        /// <summary>Zooms the page to the given percent; kept for pages loaded later.</summary>
        public void Zoom(int percent)
        {
            zoom = percent;
            ApplyZoom();
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            ApplyZoom();
        }

        private void ApplyZoom()
        {
            object browser = ActiveXInstance;
            if (browser == null || ReadyState < WebBrowserReadyState.Interactive)
                return;
            try
            {
                browser.GetType().InvokeMember("ExecWB", BindingFlags.InvokeMethod, null, browser,
                    new object[] { OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, zoom, null });
            }
            catch (TargetInvocationException)
            {
                // The shown document (e.g. one opened by a plug-in) does not support zooming.
            }
        }
    }
}
