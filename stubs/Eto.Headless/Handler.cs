// Stand-in for the widget handlers of an Eto.Forms platform package: one proxy serves every handler
// interface. It keeps property values (Enabled and Visible start true; a list's selected index past its
// items is -1), raises the widget callbacks a
// platform raises (On<Property>Changed on a change; Run: Initialized; Show: LoadComplete, Shown;
// Close: Closing, Closed), runs Invoke/AsyncInvoke on the UI thread (at once when called there), never lays out
// and draws nothing (a RichTextArea's buffer edits its text). A file or folder dialog takes its path from
// Platform.DialogAnswer, a message box the button named, and a modal dialog the keys named (one key an answer,
// "" Enter), pressed on its focused control (Enter or Escape that no control handles: its default or abort button).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Eto.Drawing;

namespace Eto.Headless
{
  // Public: the proxy types that DispatchProxy makes derive from it.
  public class Handler : DispatchProxy
  {
    // Values a platform starts with where the type's default would be wrong.
    static readonly Dictionary<string, object> startValues = new Dictionary<string, object>
    {
      { "Enabled", true }, { "Visible", true }, { "RecurseToChildren", true }, { "LogicalPixelSize", 1f },
      { "Opacity", 1.0 }, { "PointsPerPixel", 0.75f }, { "Zoom", 1f }, { "MinimumZoom", 1f }, { "MaximumZoom", 1f },
      { "Increment", 1.0 }, { "MinValue", double.MinValue }, { "MaxValue", double.MaxValue }, { "Interval", 1.0 },
    };

    internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    static Eto.Forms.Control focused; // the control that took the focus last

    protected override object Invoke(MethodInfo method, object[] args)
    {
      var name = method.Name.Substring(method.Name.LastIndexOf('.') + 1);
      return Call(name, method, args ?? new object[0]);
    }

    protected virtual object Call(string name, MethodInfo method, object[] args)
    {
      if (name == "get_VisualControls" && Values.TryGetValue("Widget", out var widget) && widget is Eto.Forms.Container container)
        return container.Controls; // a container's children are in the visual tree (their Load events follow)
      if (name == "get_Screen" && method.ReturnType == typeof(Eto.Forms.Screen))
        return Eto.Forms.Screen.PrimaryScreen; // a window is on the one screen
      if (name == "get_Buffer" && Values.TryGetValue("Widget", out var area) && area is Eto.Forms.RichTextArea rich)
        return TextBuffer.For(rich); // the buffer edits the area's text
      if (name == "get_AvailableFontFamilies")
        return new[] { FontFamilies.Sans, FontFamilies.Serif, FontFamilies.Monospace }; // the installed fonts: the generic families
      if (name.StartsWith("get_"))
        return Get(Key(name.Substring(4), args, args.Length), method.ReturnType);
      if (name.StartsWith("set_"))
      {
        var value = args[args.Length - 1];
        if (value == null && method.GetParameters()[args.Length - 1].ParameterType == typeof(string))
          value = ""; // a native text control holds "" when given null
        if (name == "set_SelectedIndex" && this is Eto.Forms.ListControl.IHandler && value is int index
            && (Values.TryGetValue("DataStore", out var store) && store is IEnumerable items ? items.Cast<object>().Count() : 0) <= index)
          value = -1; // a native list selects nothing for an index past its items
        Set(Key(name.Substring(4), args, args.Length - 1), value);
        return null;
      }
      switch (name)
      {
        case "Invoke":
        case "AsyncInvoke":
          if (args.Length == 1 && args[0] is Action action)
          {
            if (Eto.Forms.Application.Instance?.IsUIThread != false)
              action();
            else if (name == "AsyncInvoke")
              Platform.UIQueue.Add(action);
            else
            {
              ExceptionDispatchInfo error = null;
              using (var done = new System.Threading.ManualResetEventSlim())
              {
                Platform.UIQueue.Add(() =>
                {
                  try { action(); }
                  catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                  finally { done.Set(); }
                });
                done.Wait();
              }
              error?.Throw();
            }
          }
          break;
        case "Create":
          if (args.Length >= 2 && args[0] is int width && args[1] is int height)
            Values["Size"] = new Size(width, height);
          else if (args.Length == 1 && args[0] is string text)
            Values["Name"] = text; // FontFamily.Create(familyName)
          break;
        case "PointToScreen":
        case "PointFromScreen":
          return args[0]; // nothing is laid out: control and screen coordinates are the same
        case "Run":
          Raise("OnInitialized", EventArgs.Empty);
          break;
        case "Quit":
          Raise("OnTerminating", new CancelEventArgs());
          break;
        case "Show":
        case "ShowModal":
        case "ShowModalAsync":
          Set("Visible", true);
          if (!Values.ContainsKey("Shown"))
          {
            Values["Shown"] = true;
            Raise("OnLoadComplete", EventArgs.Empty);
          }
          Raise("OnShown", EventArgs.Empty);
          if (name != "Show" && Platform.DialogAnswer != null && Values.TryGetValue("Widget", out var modal) && modal is Eto.Forms.Dialog shown)
            Answer(shown);
          break;
        case "Focus":
          focused = Values.TryGetValue("Widget", out var taker) ? taker as Eto.Forms.Control : null;
          break;
        case "ShowDialog":
          if (method.DeclaringType == typeof(Eto.Forms.MessageBox.IHandler) && Platform.DialogAnswer != null)
            return AnswerBox();
          if (Values.TryGetValue("Widget", out var dialog) && (dialog is Eto.Forms.FileDialog || dialog is Eto.Forms.SelectFolderDialog))
          {
            var title = Values.TryGetValue("Title", out var t) ? t as string : null;
            var path = Platform.DialogAnswer?.Invoke(string.IsNullOrEmpty(title) ? (dialog is Eto.Forms.FileDialog ? "File" : "Folder") : title);
            if (string.IsNullOrEmpty(path))
              return Eto.Forms.DialogResult.Cancel;
            Set(dialog is Eto.Forms.FileDialog ? "FileName" : "Directory", path);
            Values["Filenames"] = new[] { path };
            return Eto.Forms.DialogResult.Ok;
          }
          break;
        case "Close":
          var closing = new CancelEventArgs();
          Raise("OnClosing", closing);
          if (!closing.Cancel)
          {
            Set("Visible", false);
            Raise("OnClosed", EventArgs.Empty);
          }
          break;
      }
      return Default(method.ReturnType, false);
    }

    /// <summary>
    /// Until the dialog closes, asks for an answer with its title and presses the key it names (Shift+Tab: with
    /// Shift) on the focused control, then on its parents up to the dialog while none handles it (Enter then
    /// presses the dialog's default button, Escape its abort button); an answer that names no key closes the dialog.
    /// </summary>
    static void Answer(Eto.Forms.Dialog dialog)
    {
      while (!dialog.IsDisposed && dialog.Visible) // a dialog may be disposed as it closes
      {
        var answer = Platform.DialogAnswer(string.IsNullOrEmpty(dialog.Title) ? "Dialog" : dialog.Title);
        if (answer == null || (answer.Length > 0 && !char.IsLetter(answer[0])) || !Enum.TryParse(answer.Length == 0 ? "Enter" : answer.Replace('+', ','), true, out Eto.Forms.Keys keys))
        {
          dialog.Close();
          return;
        }
        var e = new Eto.Forms.KeyEventArgs(keys, Eto.Forms.KeyEventType.KeyDown);
        var control = focused;
        while (control != null && control != dialog)
          control = control.Parent;
        for (control = control == null ? dialog : focused; control != null && !e.Handled; control = control.Parent)
          ((Eto.Forms.Control.ICallback)((ICallbackSource)control).Callback).OnKeyDown(control, e);
        if (!e.Handled)
          (keys == Eto.Forms.Keys.Enter ? dialog.DefaultButton : keys == Eto.Forms.Keys.Escape ? dialog.AbortButton : null)?.PerformClick();
      }
    }

    /// <summary>
    /// The message box's button that the answer (asked with its caption) names; "" is its default button, and
    /// an answer that names none its last (Cancel, No, or OK alone).
    /// </summary>
    Eto.Forms.DialogResult AnswerBox()
    {
      var kind = (Eto.Forms.MessageBoxButtons)Get("Buttons", typeof(Eto.Forms.MessageBoxButtons));
      var buttons = kind == Eto.Forms.MessageBoxButtons.OK ? new[] { Eto.Forms.DialogResult.Ok }
        : kind == Eto.Forms.MessageBoxButtons.OKCancel ? new[] { Eto.Forms.DialogResult.Ok, Eto.Forms.DialogResult.Cancel }
        : kind == Eto.Forms.MessageBoxButtons.YesNo ? new[] { Eto.Forms.DialogResult.Yes, Eto.Forms.DialogResult.No }
        : new[] { Eto.Forms.DialogResult.Yes, Eto.Forms.DialogResult.No, Eto.Forms.DialogResult.Cancel };
      var caption = (string)Get("Caption", typeof(string));
      var answer = Platform.DialogAnswer(string.IsNullOrEmpty(caption) ? "Message" : caption);
      var preset = (Eto.Forms.MessageBoxDefaultButton)Get("DefaultButton", typeof(Eto.Forms.MessageBoxDefaultButton));
      if (answer == string.Empty)
        return preset == Eto.Forms.MessageBoxDefaultButton.Default ? buttons[0] : (Eto.Forms.DialogResult)Enum.Parse(typeof(Eto.Forms.DialogResult), preset.ToString(), true);
      return Enum.TryParse(answer, true, out Eto.Forms.DialogResult chosen) && Array.IndexOf(buttons, chosen) >= 0 ? chosen : buttons[buttons.Length - 1];
    }

    static string Key(string name, object[] args, int count)
    {
      if (count <= 0)
        return name;
      var index = new object[count];
      Array.Copy(args, index, count);
      return name + "[" + string.Join(",", index) + "]";
    }

    object Get(string key, Type type)
    {
      if (Values.TryGetValue(key, out var value) && (value == null ? !type.IsValueType : type.IsInstanceOfType(value)))
        return value;
      if (startValues.TryGetValue(key, out value) && value.GetType() == type)
        return value;
      value = Default(type, true);
      if (value is IList)
        Values[key] = value; // a collection the caller fills keeps its items
      return value;
    }

    void Set(string key, object value)
    {
      var changed = !Values.TryGetValue(key, out var old) || !Equals(old, value);
      Values[key] = value;
      if (changed && key != "Widget" && key.IndexOf('[') < 0)
        Raise("On" + key + "Changed", EventArgs.Empty);
    }

    /// <summary>
    /// Calls the widget callback's method of that name, as a platform does when its native control raises an event.
    /// </summary>
    protected void Raise(string name, EventArgs e)
    {
      var widget = Values.TryGetValue("Widget", out var value) ? value as Widget : null;
      var callback = widget == null ? null : ((ICallbackSource)widget).Callback;
      if (callback == null)
        return;
      foreach (var face in callback.GetType().GetInterfaces())
      {
        foreach (var method in face.GetMethods())
        {
          var parameters = method.GetParameters();
          if (method.Name != name || parameters.Length != 2 || !parameters[0].ParameterType.IsInstanceOfType(widget) || !parameters[1].ParameterType.IsInstanceOfType(e))
            continue;
          try { method.Invoke(callback, new object[] { widget, e }); }
          catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
          return;
        }
      }
    }

    static object Default(Type type, bool property)
    {
      if (type == typeof(void))
        return null;
      if (type == typeof(string))
        return property ? "" : null;
      if (type.IsValueType)
        return Activator.CreateInstance(type);
      if (type.IsArray)
        return Array.CreateInstance(type.GetElementType(), 0);
      if (type == typeof(Task))
        return Task.FromResult(0);
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new[] { Default(type.GetGenericArguments()[0], false) });
      if (type == typeof(IEnumerable))
        return new List<object>();
      if (type.IsInterface && type.IsGenericType && type.GetGenericArguments().Length == 1)
      {
        var list = typeof(List<>).MakeGenericType(type.GetGenericArguments());
        if (type.IsAssignableFrom(list))
          return Activator.CreateInstance(list);
      }
      return null;
    }
  }
}
