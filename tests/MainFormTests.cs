/*
 * Runs MainForm end to end in a shown form, reading the rendered HTML from the WebView2's Text and
 * the file name from the window title. Drops go through the control's protected OnDragDrop,
 * reached by reflection, so they pass through the registered drop target as a real drop would. The
 * last test also calls WebView2DropTarget.Drop directly with RealProxy-backed COM data objects, to
 * check a failing GetData and how a returned medium with a release owner is handled.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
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
            // The repeated titles sit at different levels, so the ids show that numbering runs
            // over the whole document: the h2 "Intro" gets intro-1.
            string path = WriteTemp("Repeats.md", "# Intro\n## Intro\n## Foo!\n## foo\n");

            using (var form = new MainForm(path))
            {
                // EnsureCoreWebView2Async returns a completed task, so the await in Load continues
                // at once and the file is open before Show returns.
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
            // The extension is upper case, and the test still expects this file to open.
            string markdown = WriteTemp("Notes.MD", "# Dropped\n");
            string text = WriteTemp("Notes.txt", "# Not Markdown\n");

            using (var form = new MainForm(null))
            {
                form.Show();
                WebView2 webView = form.Controls.OfType<WebView2>().Single();

                DropFiles(webView, markdown);
                Assert.Contains("<h1 id=\"dropped\">Dropped</h1>", webView.Text);
                Assert.Contains("Notes.MD", form.Text);

                // A .txt drop must leave both the page and the title from the previous drop
                // unchanged.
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
                // Two paths in one drop; only the first is expected in the title.
                DropFiles(form.Controls.OfType<WebView2>().Single(), first, second);
                Assert.Contains("First.md", form.Text);
            }

            bool opened = false;
            var target = new WebView2DropTarget(path => opened = true);
            // The proxy passes for the COM interface and sends every call to Invoke.
            var data = (ComDataObject)new FailingDataObject().GetTransparentProxy();
            int effect = 0;
            target.Drop(data, 0, new POINTL(), ref effect);
            Assert.False(opened);

            // A source that keeps its file list and names a release owner: the file opens, the medium's
            // reference to the owner is given back, and the block, which would lose its header if freed,
            // still starts with pFiles 20.
            var owning = new OwningDataObject(WriteTemp("Kept.md", "# Kept\n"));
            target.Drop((ComDataObject)owning.GetTransparentProxy(), 0, new POINTL(), ref effect);
            Assert.True(opened);
            // The count that AddRef returns shows that the target gave back the reference the
            // medium held; the Release below undoes this AddRef.
            Assert.Equal(1, Marshal.AddRef(owning.Owner));
            Assert.Equal(20, Marshal.ReadInt32(owning.Block));
            // The test owns both the reference and the block, so it frees them itself.
            Marshal.Release(owning.Owner);
            Marshal.FreeHGlobal(owning.Block);
        }

        private static string WriteTemp(string name, string content)
        {
            // Fixed names in the temp folder, so each run overwrites the same files.
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, content);
            return path;
        }

        // Hands the files to the WebView2 as Mono's X11 drag and drop does when they are released over it.
        private static void DropFiles(WebView2 webView, params string[] paths)
        {
            // Key state and coordinates are zero; OnDragDrop only reads the FileDrop data.
            var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            // Invoking Control's virtual method dispatches to the WebView2 override.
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
                // A ReturnMessage built from an exception makes the proxied call throw it, with
                // the same code FileDropDataObject uses.
                return new ReturnMessage(new COMException("No CF_HDROP.", unchecked((int)0x80040064)), (IMethodCallMessage)msg);
            }
        }

        // A data object that keeps one CF_HDROP block (DROPFILES: pFiles 20, pt, fNC, fWide 1; then the
        // path) and hands it out with itself as the release owner, a reference to which the medium holds.
        private sealed class OwningDataObject : RealProxy
        {
            public readonly IntPtr Block;
            public IntPtr Owner;

            public OwningDataObject(string path) : base(typeof(ComDataObject))
            {
                byte[] files = Encoding.Unicode.GetBytes(path + "\0\0");
                var dropFiles = new byte[20 + files.Length];
                // Only pFiles and fWide are set; pt and fNC stay zero in the 20-byte header.
                dropFiles[0] = 20;
                dropFiles[16] = 1;
                files.CopyTo(dropFiles, 20);
                Block = Marshal.AllocHGlobal(dropFiles.Length);
                Marshal.Copy(dropFiles, 0, Block, dropFiles.Length);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // GetIUnknownForObject adds a reference of its own, which the test later counts
                // and releases.
                Owner = Marshal.GetIUnknownForObject(this);
                var medium = new STGMEDIUM { tymed = TYMED.TYMED_HGLOBAL, unionmember = Block, pUnkForRelease = this };
                // Answers each call as GetData would: no return value, and two out arguments, the
                // caller's format and the medium.
                return new ReturnMessage(null, new object[] { call.Args[0], medium }, 2, null, call);
            }
        }
    }
}
