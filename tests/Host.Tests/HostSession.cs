using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

/// <summary>The host example run as a user runs it: its own process, lines typed at its "Command: " prompt.</summary>
sealed class HostSession : IDisposable
{
    readonly Process _process;

    public HostSession(string folder)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        // The node editor keeps its settings and session (the documents it reopens) in the user's folders: here, the test's.
        start.Environment["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
        start.Environment["XDG_DATA_HOME"] = Path.Combine(folder, "data");
        _process = Process.Start(start)!;
        ReadToPrompt();
    }

    /// <summary>Types the line; returns what the host printed until its next prompt.</summary>
    public string Type(string line)
    {
        _process.StandardInput.WriteLine(line);
        return ReadToPrompt();
    }

    string ReadToPrompt()
    {
        var read = Task.Run(() =>
        {
            const string prompt = "Command: ";
            var text = new StringBuilder();
            for (int c; !(text.Length >= prompt.Length && text.ToString(text.Length - prompt.Length, prompt.Length) == prompt) && (c = _process.StandardOutput.Read()) >= 0;)
                text.Append((char)c);
            return text.ToString();
        });
        Assert.True(read.Wait(TimeSpan.FromMinutes(3)), "The host did not come back to its prompt.");
        return read.Result;
    }

    public void Dispose()
    {
        _process.StandardInput.Close();
        if (!_process.WaitForExit(60000))
            _process.Kill(true);
        _process.Dispose();
    }
}
