// Stand-in for the WinForms WebView2 control of the Microsoft.Web.WebView2 package: the Edge
// browser runtime it drives exists only on Windows. This control renders nothing; it paints
// the HTML it is handed as plain source text. As the content area's window, it takes files
// dropped on it (Mono's X11 drag and drop) and hands them to OLE, the ole32 stand-in, as a
// CF_HDROP data object, the way Windows delivers a drop to the window's registered target.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        [DllImport("ole32.dll")]
        private static extern int DeliverDrop(IntPtr hwnd, System.Runtime.InteropServices.ComTypes.IDataObject dataObject, int x, int y);

        public WebView2()
        {
            BackColor = Color.White;
            AllowDrop = true;
        }

        // There is no browser to start, so it is ready at once.
        public Task EnsureCoreWebView2Async()
        {
            return Task.CompletedTask;
        }

        public void NavigateToString(string htmlContent)
        {
            Text = htmlContent;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            DeliverDrop(Handle, new FileDropDataObject((string[])e.Data.GetData(DataFormats.FileDrop)), e.X, e.Y);
        }
    }
}
