using Markdig;
using Xunit;

namespace WinMdViewer
{
    public sealed class HeadingIdTests
    {
        private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().Use<GitHubHeadingIdExtension>().Build();

        [Theory]
        // A base seen three times gives a, a-1, a-2; a heading titled "a-1" after those gives a-1-1.
        [InlineData("# a\n# a\n# a\n# a-1", "<h1 id=\"a\">a</h1>\n<h1 id=\"a-1\">a</h1>\n<h1 id=\"a-2\">a</h1>\n<h1 id=\"a-1-1\">a-1</h1>\n")]
        // Case and punctuation are dropped before the slug is made unique.
        [InlineData("# Foo!\n# foo", "<h1 id=\"foo\">Foo!</h1>\n<h1 id=\"foo-1\">foo</h1>\n")]
        // Emphasis, code, link and autolink text are taken; HTML adds nothing.
        [InlineData("# *Em* `Code` [Link](http://x) <http://a.b> <b>x</b>", "id=\"em-code-link-httpab-x\"")]
        // Headings with no text get no id and leave the numbering alone.
        [InlineData("#\n#\n# a\n# a", "<h1></h1>\n<h1></h1>\n<h1 id=\"a\">a</h1>\n<h1 id=\"a-1\">a</h1>\n")]
        // Each space becomes a hyphen.
        [InlineData("# a  b", "<h1 id=\"a--b\">a  b</h1>")]
        public void HeadingsGetGitHubIds(string markdown, string expected)
        {
            Assert.Contains(expected, Markdown.ToHtml(markdown, Pipeline));
        }
    }
}
