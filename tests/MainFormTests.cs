using System.IO;
using System.Linq;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace WinMdViewer
{
    [Collection("Windows")]
    public sealed class MainFormTests
    {
        [Fact]
        public void StartFileIsShownWithHeadingIds()
        {
            string path = Path.Combine(Path.GetTempPath(), "Repeats.md");
            File.WriteAllText(path, "# Intro\n## Intro\n## Foo!\n## foo\n");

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
    }
}
