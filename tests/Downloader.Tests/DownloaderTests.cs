/*
 * Runs the Downloader program's entry point in this process with the console captured. It gives
 * the program file URIs of a five-byte temporary file and checks the target file and the printed
 * messages.
 */
using System;
using System.IO;
using System.Reflection;

public class DownloaderTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Arguments are wrapped in an object array because Invoke takes the entry point's parameter
    /// list; the finally restores the console even if the program throws.
    /// </summary>
    static string Run(params string[] args)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Assembly.Load("Downloader").EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    string Source()
    {
        var source = Path.Combine(_folder, "source.bin");
        File.WriteAllBytes(source, new byte[] { 1, 2, 3, 4, 5 });
        // Handing over a file URI lets the download run without a network.
        return new Uri(source).AbsoluteUri;
    }

    [Fact]
    public void DownloadsFileUriToTarget()
    {
        var target = Path.Combine(_folder, "target.bin");

        var output = Run(Source(), target, "SILENT");

        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(target));
        Assert.Contains("Downloaded 5 bytes", output);
        Assert.Contains("Write successful", output);
    }

    [Fact]
    public void SilentAnywhereAndLastArgumentIsTarget()
    {
        var first = Path.Combine(_folder, "first.bin");
        var last = Path.Combine(_folder, "last.bin");

        // "silent" in lower case comes first and a blank argument sits between the paths; only the
        // last argument is treated as the target.
        Run("silent", Source(), first, " ", last);

        Assert.False(File.Exists(first));
        Assert.True(File.Exists(last));
    }

    [Fact]
    public void FailuresReportAndWriteNothing()
    {
        var target = Path.Combine(_folder, "target.bin");

        // With no target argument, the program should print this message.
        Assert.Contains("The target argument was not correctly specified.", Run(Source(), "SILENT"));
        // A source file that does not exist should report a WebException and leave the target
        // unwritten.
        var missing = Run(new Uri(Path.Combine(_folder, "missing.bin")).AbsoluteUri, target, "SILENT");
        Assert.Contains("An error occured during data downloading", missing);
        Assert.Contains(" T:WebException", missing);
        Assert.False(File.Exists(target));
    }
}
