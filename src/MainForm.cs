/*
 * Shows a Markdown file as HTML in a WebView2 that fills the window. The constructor stores the
 * start path and hooks Load. Load waits for the WebView2 core, registers a drop target on the
 * content window, then opens the start file if one was given. Opening a file reads it whole,
 * converts it with the shared pipeline and puts the file name in the title.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Markdig;
using Microsoft.Web.WebView2.WinForms;

namespace WinMdViewer
{
    // The main window: a WebView2 fills it and shows the open Markdown file rendered to HTML.
    internal sealed class MainForm : Form
    {
        /// <summary>
        /// Built once and reused for every file; the heading-id extension gives headings the ids
        /// the tests check.
        /// </summary>
        private readonly MarkdownPipeline _pipeline = new MarkdownPipelineBuilder().Use<GitHubHeadingIdExtension>().Build();
        private readonly WebView2 _webView = new WebView2 { Dock = DockStyle.Fill };
        private readonly string _startFile;
        private WebView2DropTarget _dropTarget;

        [DllImport("ole32.dll")]
        private static extern int RegisterDragDrop(IntPtr hwnd, IDropTarget pDropTarget);

        public MainForm(string startFile)
        {
            _startFile = startFile;
            Text = "WinMdViewer";
            Controls.Add(_webView);
            Load += MainForm_Load;
        }

        private async void MainForm_Load(object sender, EventArgs e)
        {
            await _webView.EnsureCoreWebView2Async();
            // A file dropped on the content area opens as the start file does.
            Application.OleRequired();
            _dropTarget = new WebView2DropTarget(OpenFile);
            RegisterDragDrop(_webView.Handle, _dropTarget);
            if (_startFile != null)
            {
                OpenFile(_startFile);
            }
        }

        private void OpenFile(string path)
        {
            // If the read throws, the page and the title keep their previous contents.
            _webView.NavigateToString(Markdown.ToHtml(File.ReadAllText(path), _pipeline));
            Text = Path.GetFileName(path);
        }
    }
}
