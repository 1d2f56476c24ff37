using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Tests;

public class MainEditorTests
{
  // Runs on the headless platform's UI thread, as the editor's view models and controls expect.
  static T OnUI<T>(Func<T> func) => Eto.Headless.Platform.Start().Invoke(func);

  static string NewScriptFile(string text)
  {
    var path = Path.Combine(Path.GetTempPath(), $"editor-{Guid.NewGuid():N}.uitest");
    File.WriteAllText(path, text);
    return path;
  }

  // The script editor window: the main editor form opens with a script, and the save command writes the
  // edited text to the script's file.
  [Fact]
  public async Task MainEditor_OpensWithAScript_AndSaveWritesTheEditedText()
  {
    UiTestLanguage.Registered.ToString();
    var path = NewScriptFile("a = 1");
    try
    {
      var (model, form) = OnUI(() =>
      {
        var id = Guid.NewGuid();
        var model = new TestEditorVM(new LaunchConfigs(id, id));
        model.Commands.BuildCommands();
        model.MenuBar.BuildMenus();
        var form = new MainEditor(null, null, null, true) { DataContext = model };
        model.Window = form;
        form.BeginEdit();
        return (model, form);
      });

      var code = RhinoCode.CreateCode(new Uri(path));
      Assert.True(await model.Codes.TryAdd(code));
      Assert.True(OnUI(() => form.Loaded && form.Visible));
      Assert.Same(code, model.Codes.Current.Code);

      code.Text.Set("a = 2");
      await model.Commands.CodeSaveCommand.Execute(CancellationToken.None);
      Assert.Equal("a = 2", File.ReadAllText(path));
    }
    finally
    {
      File.Delete(path);
    }
  }
}
