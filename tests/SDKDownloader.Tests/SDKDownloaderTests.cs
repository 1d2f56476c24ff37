/*
 * Runs this test assembly as a child program under a virtual X display, with its HTTP proxy
 * variable pointing at a loopback listener that stands in for the download server. The listener
 * task reads the request line, skips the headers and answers with 3,000,000 seeded random bytes.
 * In the child, Main polls for the save dialog, clicks its default button, and runs the
 * downloader's entry point. Afterwards the test checks the request line and that the one saved
 * file holds exactly those bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using SDKDownloader;

public class SDKDownloaderTests
{
    [Fact]
    public void DownloadsTheDocumentationToTheChosenFile()
    {
        // A fresh folder per run is both the child's working folder and HOME, so the Single lookup
        // below sees only this run's file.
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SDKDownloader.Tests." + Guid.NewGuid())).FullName;
        var docs = new byte[3000000];
        // Seed 1 gives the same bytes each run; the check compares against this array, not a fixed
        // value.
        new Random(1).NextBytes(docs);
        // The program's address is outside this machine: its request goes to this proxy on 127.0.0.1.
        var proxy = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system choose a free port, read back when the proxy variable is set.
        proxy.Start();
        var request = Task.Run(() =>
        {
            using (var client = proxy.AcceptTcpClient())
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var line = reader.ReadLine();
                // Headers end at the first empty line; they are read off before the response is
                // written.
                while (reader.ReadLine() != "") { }
                var header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + docs.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(header, 0, header.Length);
                stream.Write(docs, 0, docs.Length);
                // A request sent through a proxy names the absolute URL in its request line, so
                // the task's result shows which file was asked for.
                return line;
            }
        });
        // xvfb-run -a picks a free display number, so the forms can open without a screen.
        var start = new ProcessStartInfo("xvfb-run", "-a mono \"" + typeof(SDKDownloaderTests).Assembly.Location + "\"")
        {
            UseShellExecute = false,
            WorkingDirectory = folder,
        };
        start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;
        start.EnvironmentVariables["HOME"] = folder; // no remembered folder: the save dialog opens in the working folder

        using (var process = Process.Start(start))
        {
            // Two minutes; WaitForExit returns false if the child is still running then, and the
            // assertion fails.
            Assert.True(process.WaitForExit(120000));
            Assert.Equal(0, process.ExitCode);
        }
        proxy.Stop();

        Assert.Equal("GET http://downloads.example/grasshopper/1.0/docs/en/GrasshopperSDK.chm HTTP/1.1", request.Result);
        Assert.Equal(docs, File.ReadAllBytes(Directory.GetFiles(folder, "Grasshopper SDK*").Single()));
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// The child process: accepts the save dialog with the name the program suggests, then runs the program.
    /// </summary>
    static void Main()
    {
        // A Windows Forms timer ticks on this thread's message loop, which the program's own loop
        // and its modal dialog keep running.
        var timer = new Timer { Interval = 200 };
        timer.Tick += (sender, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Save Grasshopper SDK Documentation As...");
            if (dialog == null)
                return;
            // Stopped before the click so a later tick cannot click again.
            timer.Stop();
            dialog.AcceptButton.PerformClick();
        };
        timer.Start();
        // The entry point is invoked with no arguments, on the thread that owns the timer.
        typeof(SDKDownloaderForm).Assembly.EntryPoint.Invoke(null, null);
    }
}
