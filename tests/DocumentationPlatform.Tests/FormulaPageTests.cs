/*
 * Checks that Markdown formulas become MathML. One test saves a whole topic to a temporary folder,
 * loads it through a Database and renders it as a full page; the other renders single snippets
 * with InlineToHtml.
 */
using System.IO;
using DocumentationPlatform;

public class FormulaPageTests
{
    [Fact]
    public void TopicWithFormulasBecomesHtmlPageWithMathMl()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The text holds an inline $…$ formula and a $$ block on lines of its own; the doubled
        // backslashes are C# escapes for \frac and \sqrt.
        var topic = new Topic("Areas", "Maths", "The ratio $\\frac{a}{b}$ holds.\n\n$$\n\\sqrt{x} + 1\n$$\n");
        topic.SaveToFile(topic.SuggestedFilePath(folder));

        var database = new Database();
        database.AddDirectory(folder);
        database.UpdateFiles();
        // The topic is looked up only after UpdateFiles has read the folder.
        var html = Content.CreateFullHtml(database, database.FindTopic("Areas"));

        Assert.StartsWith("<!DOCTYPE html>", html);
        // Equal first and last positions mean the page has exactly one DOCTYPE.
        Assert.Equal(html.IndexOf("<!DOCTYPE"), html.LastIndexOf("<!DOCTYPE"));
        Assert.Contains("<math><mrow><mfrac><mrow><mi>a</mi></mrow><mrow><mi>b</mi></mrow></mfrac></mrow></math>", html);
        Assert.Contains("<math display=\"block\"><mrow><msqrt><mrow><mi>x</mi></mrow></msqrt><mo>+</mo><mn>1</mn></mrow></math>", html);
        Assert.DoesNotContain("class=\"math\"", html);
    }

    [Theory]
    [InlineData("$x$", "<math><mrow><mi>x</mi></mrow></math>")]
    [InlineData("$$x$$", "<math><mstyle displaystyle=\"true\"><mrow><mi>x</mi></mrow></mstyle></math>")]
    [InlineData("$a<b$", "<mo>&lt;</mo>")]
    [InlineData("$\\foo$", "<mtext class=\"formula-error\">\\foo</mtext>")]
    public void InlineFormulaFenceEscapingAndUnknownMacros(string markdown, string expected)
    {
        var html = new Database().InlineToHtml(markdown);

        Assert.Contains(expected, html);
        // For "$a<b$", the "<" must come out as &lt;; otherwise a stray "<b" would appear in the
        // html.
        Assert.DoesNotContain("<b", html);
    }
}
