using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;
using ComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace WinMdViewer
{
    public sealed class MainFormTests
    {
        [Fact]
        public void StartFileIsShownWithHeadingIds()
        {
            string path = WriteTemp("Repeats.md", "# Intro\n## Intro\n## Foo!\n## foo\n");

            using (var form = new MainForm(path))
            {
                form.Show();
                string html = form.Controls.OfType<WebView2>().Single().Text;

                Assert.Contains("<h1 id=\"intro\">Intro</h1>", html);
                Assert.Contains("<h2 id=\"intro-1\">Intro</h2>", html);
                Assert.Contains("<h2 id=\"foo\">Foo!</h2>", html);
                Assert.Contains("<h2 id=\"foo-1\">foo</h2>", html);
                Assert.Contains("Repeats.md", form.Text);
            }
        }

        [Fact]
        public void DroppedMarkdownFileOpensAndOtherFilesDoNot()
        {
            string markdown = WriteTemp("Notes.MD", "# Dropped\n");
            string text = WriteTemp("Notes.txt", "# Not Markdown\n");

            using (var form = new MainForm(null))
            {
                form.Show();
                WebView2 webView = form.Controls.OfType<WebView2>().Single();

                DropFiles(webView, markdown);
                Assert.Contains("<h1 id=\"dropped\">Dropped</h1>", webView.Text);
                Assert.Contains("Notes.MD", form.Text);

                DropFiles(webView, text);
                Assert.Contains("<h1 id=\"dropped\">Dropped</h1>", webView.Text);
                Assert.Contains("Notes.MD", form.Text);
            }
        }

        [Fact]
        public void DropOpensOnlyTheFirstFileAndNothingWhenGetDataFails()
        {
            string first = WriteTemp("First.md", "# First\n");
            string second = WriteTemp("Second.md", "# Second\n");
            using (var form = new MainForm(null))
            {
                form.Show();
                DropFiles(form.Controls.OfType<WebView2>().Single(), first, second);
                Assert.Contains("First.md", form.Text);
            }

            bool opened = false;
            var target = new WebView2DropTarget(path => opened = true);
            var data = (ComDataObject)new FailingDataObject().GetTransparentProxy();
            int effect = 0;
            target.Drop(data, 0, new POINTL(), ref effect);
            Assert.False(opened);
        }

        private static string WriteTemp(string name, string content)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, content);
            return path;
        }

        // Hands the files to the WebView2 as Mono's X11 drag and drop does when they are released over it.
        private static void DropFiles(WebView2 webView, params string[] paths)
        {
            var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(webView, new object[] { e });
        }

        // A data object whose every call fails with DV_E_FORMATETC, as one without a file list does.
        private sealed class FailingDataObject : RealProxy
        {
            public FailingDataObject() : base(typeof(ComDataObject))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                return new ReturnMessage(new COMException("No CF_HDROP.", unchecked((int)0x80040064)), (IMethodCallMessage)msg);
            }
        }
    }
}
