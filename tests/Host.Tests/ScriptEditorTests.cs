using System;
using System.IO;
using System.Threading;

/// <summary>
/// The scripting platform's host plug-in (part 066, with part 003's platform and part 055's editor window) in the host
/// example, through the commands a user types: ScriptEditor, ScriptGarage and RhinoCodeLogs.
/// </summary>
public class ScriptEditorTests
{
    [Fact]
    public void Python3ScriptsRunOnTheMachinesCPythonAndASyntaxErrorGivesItsLine()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var script = Path.Combine(folder, "three.py");
        var broken = Path.Combine(folder, "broken.py");
        File.WriteAllText(script, "import math\nprint('three', int(math.sqrt(9)))\n");
        File.WriteAllText(broken, "x = 6 * 7\ny = = x\n");
        using var host = new HostSession(folder);

        // A .py script without a hash-bang is Python 3's.
        Assert.Contains("three 3" + Environment.NewLine + "ScriptEditor: Success", host.Type("-ScriptEditor Run " + script));
        Assert.Contains("ScriptEditor failed: invalid syntax (broken.py, line 2)", host.Type("-ScriptEditor Run " + broken));
        Assert.Matches(@"Python 3\.13\.13 runs on CPython 3\.\d+", host.Type("RhinoCodeLogs"));
    }

    [Fact]
    public void ScriptEditorOpensAScriptInItsWindowAndRunsCSharpAndIronPythonScripts()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var csharp = Path.Combine(folder, "hello.cs");
        var python = Path.Combine(folder, "hello.py");
        File.WriteAllText(csharp, "using System;\nConsole.WriteLine($\"hello from C# {6 * 7}\");\n");
        // The hash-bang makes a .py script IronPython's (part 059's engine reads Python 3 syntax).
        File.WriteAllText(python, "#! python 2\nprint('hello from IronPython %d' % (6 * 7))\n");
        using var host = new HostSession(folder);

        Assert.Contains("ScriptEditor: Success", host.Type("ScriptEditor"));
        Assert.Contains("ScriptEditor: Success", host.Type("-ScriptEditor Open " + csharp));
        // The editor window opens the script in its code control once the window is up (on the UI thread).
        Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(500); return host.Type("RhinoCodeLogs").Contains("Monaco initialized for hello.cs"); }, TimeSpan.FromMinutes(5)));

        Assert.Contains("hello from C# 42" + Environment.NewLine + "ScriptEditor: Success", host.Type("-ScriptEditor Run " + csharp));
        Assert.Contains("hello from IronPython 42" + Environment.NewLine + "ScriptEditor: Success", host.Type("-ScriptEditor Run " + python));
    }

    // The window's test tray on a folder while a script that is not in it is open: the folder opens in the tray, its
    // tests run and each result is logged ([PASS], or [FAIL] with the error).
    [Fact]
    public void TestTrayRunsTheTestsOfAFolderWhileAnotherScriptIsOpen()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var tests = Directory.CreateDirectory(Path.Combine(folder, "tests")).FullName;
        var script = Path.Combine(folder, "hello.cs");
        File.WriteAllText(script, "System.Console.WriteLine(\"hello\");\n");
        File.WriteAllText(Path.Combine(tests, "test_adds.cs"), "if (6 * 7 != 42) throw new System.Exception(\"wrong product\");\n");
        File.WriteAllText(Path.Combine(tests, "test_fails.cs"), "throw new System.Exception(\"this test fails\");\n");
        using var host = new HostSession(folder);

        Assert.Contains("ScriptEditor: Success", host.Type("-ScriptEditor Open " + script));
        Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(500); return host.Type("RhinoCodeLogs").Contains("Monaco initialized for hello.cs"); }, TimeSpan.FromMinutes(5)));
        Assert.Contains("ScriptEditor: Success", host.Type("-ScriptEditor Test " + tests));
        var log = string.Empty;
        Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(500); return (log = host.Type("RhinoCodeLogs")).Contains("[FAIL] test_fails"); }, TimeSpan.FromMinutes(5)), log);
        Assert.Contains("[PASS] test_adds", log);
        Assert.Contains("this test fails", log);
        Assert.DoesNotContain("Error opening site library", log);
    }

    [Fact]
    public void ScriptGarageShowsItsPanelAndRhinoCodeLogsShowsTheLog()
    {
        using var host = new HostSession(Directory.CreateTempSubdirectory().FullName);

        Assert.Contains("ScriptGarage: Success", host.Type("ScriptGarage"));
        Assert.Contains("ScriptGarage panel is visible. New value: Hide", host.Type("-ScriptGarage\nHide"));
        Assert.Contains("ScriptGarage panel is hidden. New value: _Escape", host.Type("-ScriptGarage\n_Escape"));
        Assert.Matches(@"Info RhinoCode server starting on \S+\s[\s\S]*RhinoCodeLogs: Success", host.Type("RhinoCodeLogs"));
    }

    // The garage panel's body lists the scripts open in the editor; a C# script run at the prompt reads what it shows.
    [Fact]
    public void ScriptGarageShowsTheScriptsOpenInTheEditor()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "first.cs"), "System.Console.WriteLine(1);\n");
        File.WriteAllText(Path.Combine(folder, "second.py"), "#! python 2\nprint(2)\n");
        var look = Path.Combine(folder, "look.cs");
        File.WriteAllText(look, """
            using System;
            using System.Linq;
            var type = Type.GetType("RhinoCodePlugin.Components.ScriptGaragePanel, RhinoCodePlugin");
            var get = typeof(Rhino.UI.Panels).GetMethods().First(m => m.Name == "GetPanel" && m.GetParameters()[0].ParameterType == typeof(uint));
            var body = (Eto.Forms.PixelLayout)((Eto.Forms.Panel)get.MakeGenericMethod(type).Invoke(null, new object[] { 0u })).Content;
            var canvas = body.Children.Single(c => c.GetType().Name == "ScriptGarageCanvas");
            var codes = canvas.GetType().GetProperty("Codes").GetValue(canvas);
            foreach (var item in (System.Collections.IEnumerable)codes.GetType().GetMethod("GetItems", Type.EmptyTypes).Invoke(codes, null))
              Console.WriteLine("garage: " + ((Rhino.Runtime.Code.ICode)item.GetType().GetProperty("Code").GetValue(item)).Title);
            """);
        using var host = new HostSession(folder);

        host.Type("-ScriptEditor Open " + Path.Combine(folder, "first.cs"));
        host.Type("-ScriptEditor Open " + Path.Combine(folder, "second.py"));
        Assert.Contains("ScriptGarage: Success", host.Type("ScriptGarage"));
        // The editor window opens the scripts on the UI thread.
        var shown = "";
        Assert.True(SpinWait.SpinUntil(() => { shown = host.Type("-ScriptEditor Run " + look); return shown.Contains("garage: second.py"); }, TimeSpan.FromMinutes(5)), shown);
        Assert.Contains("garage: first.cs", shown);
    }

    [Fact]
    public void AScriptPathThatDoesNotExistIsReportedAndTheHostGoesOn()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var script = Path.Combine(folder, "later.cs");
        using var host = new HostSession(folder);

        var text = host.Type("-ScriptEditor Run " + script);
        Assert.Contains($"File {script} not found, unable to open", text);
        Assert.Contains("ScriptEditor: Cancel", text);

        File.WriteAllText(script, "System.Console.WriteLine(\"there now\");\n");
        Assert.Contains("there now", host.Type("-ScriptEditor Run " + script));
    }
}
