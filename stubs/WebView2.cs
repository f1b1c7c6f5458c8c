// Stand-in for the WinForms WebView2 control of the Microsoft.Web.WebView2 package: the Edge
// browser runtime it drives exists only on Windows. This control renders nothing; it paints
// the HTML it is handed as plain source text.
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        public WebView2()
        {
            BackColor = Color.White;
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
    }
}
