/*
 * \displaystyle inside an inline formula wraps only the following b in mstyle; the preceding a
 * stays.
 */
using DocumentationPlatform;

public class FormulaStyleTests
{
    [Fact]
    public void StyleSwitchKeepsTheRestOfTheFormula()
    {
        var html = new Database().InlineToHtml("$a \\displaystyle b$");

        Assert.Contains("<math><mrow><mi>a</mi><mstyle displaystyle=\"true\"><mrow><mi>b</mi></mrow></mstyle></mrow></math>", html);
    }
}
