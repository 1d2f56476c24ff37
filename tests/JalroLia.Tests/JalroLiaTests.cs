/*
 * These tests show the report form headlessly and capture standard error, where every call into
 * the missing native library reports its failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Forms;
using JalroLia;

public class JalroLiaTests
{
    /// <summary>
    /// Swaps Console.Error for a writer and restores it in finally, even if the action throws.
    /// </summary>
    static string ErrorOutput(Action action)
    {
        var error = Console.Error;
        var output = new StringWriter();
        Console.SetError(output);
        try { action(); }
        finally { Console.SetError(error); }
        return output.ToString();
    }

    [Theory]
    [InlineData("Send Now", "Send: ")]
    [InlineData("Don't Send", "Cancel: ")]
    public void ReportWindowHandsTheReportToIxroVelLib(string button, string action)
    {
        Eto.Headless.Platform.Start();
        var model = new MainFormViewModel(new[] { "crash.dmp", "model.3dm", "/LANG=1031", "/build=20261122", "/cmd=Line" });
        var form = new MainForm(model);
        form.Show();
        form.Children.OfType<TextArea>().Single().Text = "Drawing a line";

        // Clicks the button whose text matches, then compares the captured output with the
        // expected action prefix.
        var output = ErrorOutput(() => form.Children.OfType<Button>().Single(b => b.Text == button).PerformClick());

        // Either button closes the form and keeps the comment text typed into the model.
        Assert.False(form.Visible);
        Assert.Equal("Drawing a line", model.Comments);
        // Settings are saved on every close; without the native library both calls fail and say so.
        Assert.Contains("SaveSettings: ", output);
        Assert.Contains(action, output);
        Assert.Contains("IxroVelLib", output);
    }

    [Fact]
    public void CleanupRunsWithoutAWindow()
    {
        Eto.Headless.Platform.Start();
        var main = typeof(MainForm).Assembly.EntryPoint;

        // The argument array goes inside an object[], because the entry point takes the whole
        // string[] as its single parameter.
        var output = ErrorOutput(() => main.Invoke(null, new object[] { new[] { "-cleanup" } }));

        Assert.StartsWith("Cleanup: ", output);
        Assert.Contains("IxroVelLib", output);
    }
}
