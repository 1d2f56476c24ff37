using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using RhinoCodePlatform.PriviZa;
using RhinoCodePlatform.PriviZa.Editor;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Tests;

// The script editor window as the platform's script editor opens it (part 003's PriviZaScriptEditor): the platform
// started for script editing (Registrar.StartScriptEditing: 003's storage sites, its EtoFileStorageSite the local one,
// its languages, its C# language for "*.cs", and part 045's PriviZaTheme registered with ThemeRegistry.Service), the
// standalone editor's model (003's StandaloneEditorVM) on ThemeRegistry.Service with the local storage site in its
// launch configs, then, as TryOpenFormAsync does, the model's commands and menus are built and the main editor form is
// made with the model as its data context and shown. Everything of the window runs on the headless platform's UI
// thread, as it would on a desktop's.
sealed class EditorWindow
{
  public StandaloneEditorVM Model { get; }
  public MainEditor Form { get; }

  EditorWindow(StandaloneEditorVM model, MainEditor form)
  {
    Model = model;
    Form = form;
  }

  // The platform started once for the process (without its script server), on the UI thread (from Open).
  static readonly Lazy<bool> s_started = new Lazy<bool>(() =>
  {
    Registrar.StartScriptEditing(false);
    return true;
  });

  public static EditorWindow Open() => OnUI(() =>
  {
    s_started.Value.ToString();
    var id = Guid.NewGuid();
    var configs = new LaunchConfigs(id, id) { StorageSite = RhinoCode.StorageSites.LocalSite<Form>() };
    var model = new StandaloneEditorVM(ThemeRegistry.Service, configs);
    model.Commands.BuildCommands();
    model.MenuBar.BuildMenus();
    var form = new MainEditor(null, null, null, true) { DataContext = model };
    model.Window = form;
    form.BeginEdit();
    return new EditorWindow(model, form);
  });

  public static T OnUI<T>(Func<T> func) => Eto.Headless.Platform.Start().Invoke(func);

  public static void OnUI(Action action) => Eto.Headless.Platform.Start().Invoke(action);

  // Waits (polling on the UI thread) until the window's state passes the check.
  public static async Task<T> Until<T>(Func<T> get, Func<T, bool> passes, string what, int seconds = 20)
  {
    var end = DateTime.UtcNow.AddSeconds(seconds);
    while (true)
    {
      var value = OnUI(get);
      if (passes(value))
        return value;
      if (DateTime.UtcNow > end)
        throw new TimeoutException($"Timed out waiting for {what} (last: {value}); scripting log:\n{Log()}");
      await Task.Delay(50);
    }
  }

  // Runs a command as the window's buttons, menus and keys do (window commands get the window as their parent).
  public Task Execute(ICommand command)
  {
    var done = new TaskCompletionSource<bool>();
    OnUI(() => CommandHelpers.ExecuteCommand(command, Form, CancellationToken.None)
      .ContinueWith(t => done.SetResult(true), TaskScheduler.Default));
    return done.Task;
  }

  // The prompt window open over the editor, of the given type.
  public Task<T> Prompt<T>() where T : Window
    => Until(() => Application.Instance.Windows.OfType<T>().FirstOrDefault(w => w.Visible), w => w is not null, typeof(T).Name);

  // Types into the prompt's search box and presses a key there, as a user does.
  public static void Type(Control field, string text, Keys key)
  {
    OnUI(() =>
    {
      if (field is TextControl textControl)
        textControl.Text = text;
      var callback = (Control.ICallback)((Eto.ICallbackSource)field).Callback;
      callback.OnKeyDown(field, new KeyEventArgs(key, KeyEventType.KeyDown));
    });
  }

  // The end of the scripting core's log (what the editor logged of its errors).
  public static string Log()
  {
    var text = Rhino.Runtime.Code.RhinoCode.Logger.Text ?? string.Empty;
    return text.Length > 4000 ? text.Substring(text.Length - 4000) : text;
  }

  public void Close() => OnUI(() => Form.Close());
}
