using System;
using System.IO;
using System.Windows.Forms;
using Markdig;
using Microsoft.Web.WebView2.WinForms;

namespace WinMdViewer
{
    // The main window: a WebView2 fills it and shows the open Markdown file rendered to HTML.
    internal sealed class MainForm : Form
    {
        private readonly MarkdownPipeline _pipeline = new MarkdownPipelineBuilder().Use<GitHubHeadingIdExtension>().Build();
        private readonly WebView2 _webView = new WebView2 { Dock = DockStyle.Fill };
        private readonly string _startFile;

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
            if (_startFile != null)
            {
                OpenFile(_startFile);
            }
        }

        private void OpenFile(string path)
        {
            _webView.NavigateToString(Markdown.ToHtml(File.ReadAllText(path), _pipeline));
            Text = Path.GetFileName(path);
        }
    }
}
