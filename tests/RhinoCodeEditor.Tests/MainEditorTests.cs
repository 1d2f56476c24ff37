using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

// The jobs of the script editor window (part 055's MainEditor on part 039's editor core), as a user does them:
// a new C# script is made from the "New" prompt, its text is typed into the editor control, and the window's run,
// save and open commands are used; the window's console and problems views show what happened.
public class MainEditorTests
{
  // File > New, then the C# language picked in the prompt of new scripts (its search box typed into until "New C#"
  // is the prompt's current item, then Enter): the new script is the window's current one,
  // shown in the editor control.
  static async Task<(ICodeEditItem item, Ed.Eto.Ed control)> NewCSharpScript(EditorWindow window)
  {
    var creating = window.Execute(window.Model.Commands.CodeNewCommand);
    var prompt = await window.Prompt<SiteGroupsCommandSelector>();
    var field = OnUI(() => prompt.Children.OfType<TextBox>().First());
    var choices = await Until(() => prompt.DataContext as ISelectorAspect<Rhino.Runtime.Code.Editor.Commands.ICommand>,
      m => m?.Current is not null, "the prompt's choices");
    Type(field, "C#", Keys.None);
    await Until(() => OnUI(() => choices.Current?.Title), t => t == "New C#", "the search to pick New C#");
    Type(field, "C#", Keys.Enter);
    await creating;

    var item = await Until(() => window.Model.Codes.Current as ICodeEditItem, i => i?.Editor is not null, "the new script");
    Assert.Equal("C#", item.Code.Language.Id.Name);
    var control = await Until(() => item.Editor.GetWidget<Ed.Eto.Ed>(), c => c is not null, "the editor control");
    return (item, control);
  }

  // Types the text into the editor control (replacing what it holds); the editor passes it on to the script.
  static async Task TypeInto(ICodeEditItem item, Ed.Eto.Ed control, string text)
  {
    await OnUI(() => control.SetTextAsync(text));
    await Until(() => (string)item.Code.Text, t => t == text, "the script's text to follow the editor control");
  }

  // Shows a tray of the window's console area, as a click on its tab does (its tab runs the tray's toggle command).
  static async Task<T> ShowTray<T>(EditorWindow window, Func<Rhino.Runtime.Code.Editor.Commands.ICommand> tabCommand) where T : Control
  {
    if (OnUI(() => window.Form.Children.OfType<T>().FirstOrDefault()) is { } shown)
      return shown;
    await window.Execute(OnUI(tabCommand));
    return await Until(() => window.Form.Children.OfType<T>().FirstOrDefault(), t => t is not null, $"the {typeof(T).Name} tray to show");
  }

  // The text of the console view (the terminal tray of the window).
  static async Task<string> ConsoleText(EditorWindow window)
  {
    var terminal = await ShowTray<EditorTerminal>(window, () => window.Model.Commands.ToggleTerminalTrayCommand);
    return OnUI(() => terminal.Children.OfType<TextArea>().First().Text ?? string.Empty);
  }

  // The problems the problems view lists (the problems tray of the window).
  static async Task<IProblemItem[]> ProblemsShown(EditorWindow window)
  {
    var problems = await ShowTray<EditorProblems>(window, () => window.Model.Commands.ToggleProblemsTrayCommand);
    return OnUI(() => problems.Children.OfType<TreeGridView>().First().DataStore is { } store
      ? Enumerable.Range(0, store.Count).Select(i => store[i]).OfType<IProblemItem>().ToArray()
      : Array.Empty<IProblemItem>());
  }

  // Waits until the async check passes.
  static async Task<T> UntilAsync<T>(Func<Task<T>> get, Func<T, bool> passes, string what, int seconds = 300)
  {
    var end = DateTime.UtcNow.AddSeconds(seconds);
    while (true)
    {
      var value = await get();
      if (passes(value))
        return value;
      if (DateTime.UtcNow > end)
        throw new TimeoutException($"Timed out waiting for {what} (last: {value}); scripting log:\n{Log()}");
      await Task.Delay(50);
    }
  }

  [Fact]
  public async Task NewCSharpScript_TypedAndRun_PrintsItsOutputInTheConsole()
  {
    var window = Open();
    try
    {
      Assert.True(OnUI(() => window.Form.Loaded && window.Form.Visible));
      var (item, control) = await NewCSharpScript(window);

      await TypeInto(item, control, "using System;\nint a = 6;\nConsole.WriteLine($\"answer {a * 7}\");\n");
      await Until(() => window.Model.Commands.CodeRunCommand.CanExecute, c => c, "the run command to be enabled");
      await window.Execute(window.Model.Commands.CodeRunCommand);

      await Until(() => window.Model.Codes.IsRunning, r => !r, "the run to end");
      var console = await UntilAsync(() => ConsoleText(window), t => t.Contains("answer 42"), "the script's output in the console view");
      Assert.Equal("answer 42", console.Trim());
      Assert.True(OnUI(() => item.LastResult?.Success ?? false));
      Assert.Empty(await ProblemsShown(window));
    }
    finally
    {
      window.Close();
    }
  }

  [Fact]
  public async Task ScriptWithACompileError_ShowsTheErrorAndDoesNotRun()
  {
    var window = Open();
    try
    {
      var (item, control) = await NewCSharpScript(window);

      await TypeInto(item, control, "using System;\nConsole.WriteLine(\"ran\");\nint b = c;\n");

      // The problems view lists the error the language finds in the typed text, at its line.
      var problem = (await UntilAsync(() => ProblemsShown(window), ps => ps.Any(p => p.Diagnostic.Id == "CS0103"),
        "the compile error in the problems view")).First(p => p.Diagnostic.Id == "CS0103");
      Assert.Equal(3, problem.Diagnostic.Reference.Position.LineNumber);
      Assert.True(OnUI(() => window.Model.Problems.HasErrors));

      // Running it does not run it: the console shows the compile error, and nothing the script would print.
      await Until(() => window.Model.Commands.CodeRunCommand.CanExecute, c => c, "the run command to be enabled");
      await window.Execute(window.Model.Commands.CodeRunCommand);
      await Until(() => window.Model.Codes.IsRunning, r => !r, "the run to end");
      var console = await UntilAsync(() => ConsoleText(window), t => t.Contains("The name 'c' does not exist"), "the compile error in the console view");
      Assert.DoesNotContain(console.Replace("\r", "").Split('\n'), line => line.Trim() == "ran");
      Assert.True(OnUI(() => item.LastResult?.Failure ?? false));
    }
    finally
    {
      window.Close();
    }
  }

  [Fact]
  public async Task ScriptSavedFromTheEditor_IsOnDisk_AndOpensAgainWithTheSameText()
  {
    var path = Path.Combine(Path.GetTempPath(), $"editor-{Guid.NewGuid():N}.cs");
    var text = "using System;\nConsole.WriteLine(\"saved\");\n";
    Eto.Headless.Platform.DialogAnswer = _ => path;
    try
    {
      var window = Open();
      try
      {
        var (item, control) = await NewCSharpScript(window);
        await TypeInto(item, control, text);

        await window.Execute(window.Model.Commands.CodeSaveCommand);

        Assert.True(File.Exists(path));
        Assert.Equal(text, File.ReadAllText(path));
        Assert.Equal(StorageStatus.UpToDate, OnUI(() => item.Code.StoredStatus));
      }
      finally
      {
        window.Close();
      }

      var again = Open();
      try
      {
        await again.Execute(again.Model.Commands.CodeOpenCommand);
        var opened = await Until(() => again.Model.Codes.Current as ICodeEditItem, i => i?.Editor is not null, "the opened script");
        Assert.Equal(path, opened.Code.Uri.LocalPath);
        Assert.Equal(text, (string)opened.Code.Text);
        var control = await Until(() => opened.Editor.GetWidget<Ed.Eto.Ed>(), c => c is not null, "the editor control");
        Assert.Equal(text, await OnUI(() => control.GetTextAsync()));
      }
      finally
      {
        again.Close();
      }
    }
    finally
    {
      Eto.Headless.Platform.DialogAnswer = null;
      File.Delete(path);
    }
  }

  // The nodes of the project tray's tree (the root's children are shown, as the tray opens a project).
  static IEnumerable<MainProjectsVM.TreeProjectItem> Nodes(IEnumerable<ITreeGridItem> items)
    => items.OfType<MainProjectsVM.TreeProjectItem>()
      .SelectMany(i => Nodes(Enumerable.Range(0, ((IDataStore<ITreeGridItem>)i).Count).Select(n => ((IDataStore<ITreeGridItem>)i)[n])).Prepend(i));

  // The project tray's menus of a project of part 003's project server opened in the window: the Components folder's
  // menu offers "Link Grasshopper 1 File"; run, it links the node-editor definition picked in the file dialog into
  // the project as a component source.
  [Fact]
  public async Task ComponentsFolderMenu_LinksANodeEditorDefinitionAsAComponentSource()
  {
    var dir = Directory.CreateTempSubdirectory("rhproj_").FullName;
    var definition = Path.Combine(dir, "Widgets.ghx");
    File.WriteAllText(definition, new GH_Archive().Serialize_Xml());
    var file = Path.Combine(dir, "Tools.rhproj");
    Eto.Headless.Platform.DialogAnswer = title => title == "Open Project" ? file : definition;
    var window = Open();
    try
    {
      OnUI(() =>
      {
        var project = new PriviZaProjectEditable();
        project.Identity.Name = "Tools";
        project.Store(new Uri(file).GetStorage());
      });
      await window.Execute(window.Model.Commands.ProjectOpenCommand);
      var projects = (MainProjectsVM)window.Model.Projects;
      var components = await Until(() => Nodes(projects.Tree).FirstOrDefault(i => i.TryGet(out ProjectPath p) && p.Id == PriviZaProject.GrasshopperPathId),
        i => i is not null, "the project's Components folder in the tray");

      var menu = OnUI(() => projects.TryGetMenu(components, out var m) ? m : null);
      var link = Assert.Single(menu.Menus.OfType<CommandMenu>(), m => m.Command.Title == "Link Grasshopper 1 File").Command;
      await window.Execute(link);

      var source = Assert.Single(((PriviZaProjectEditable)window.Model.Projects.Current).GetCodes().OfType<PriviZaComponentSourceEditable>());
      Assert.Equal(definition, source.Uri.LocalPath);
    }
    finally
    {
      Eto.Headless.Platform.DialogAnswer = null;
      window.Close();
    }
  }

  // The test tray's "Example Test" templates (part 003's TestsVM, from the platform's resources): the C# and Python 3
  // examples run and pass; the older node editor's (.ghx) is a definition its language opens.
  [Fact]
  public void TestTrayExampleTemplates_GiveTestsThatRun()
  {
    Open().Close();
    var tests = OnUI(() => new RhinoCodePlatform.PriviZa.Editor.TestsVM());
    ICode Example(LanguageSpec spec, string file)
    {
      var template = tests.GetAddTemplates(RhinoCode.Languages.QueryLatest(spec).Id).Last();
      Assert.True(template.TryGetScript(new Uri(Path.Combine(Path.GetTempPath(), file)), out var code));
      return code;
    }

    foreach (var (spec, file) in new[] { (LanguageSpec.CSharp, "test_example.cs"), (LanguageSpec.Python3, "test_example.py") })
      ((Rhino.Runtime.Code.Execution.SourceCode)Example(spec, file)).CreateCode().Run(new Rhino.Runtime.Code.Execution.RunContext());
    Assert.StartsWith("#! python 2", ((Rhino.Runtime.Code.Execution.SourceCode)Example(LanguageSpec.Python2, "test_example2.py")).Text);
    var definition = (RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1Code)((Template)Example(RhinoCodePlatform.GH.ScriptSpecs.Grasshopper1, "test_example.ghx")).CreateCode();
    Assert.True(RhinoCodePlatform.PriviZa.Languages.GH1.Grasshopper1.TryExtractDocument(definition.Archive, out _));
  }
}
