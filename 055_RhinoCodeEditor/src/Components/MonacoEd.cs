using Ed.Core;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// The editor control (Ed) of a code viewer, made from a language family and a text; Yield completes once the control
  /// is initialized, so the calls made after it reach a ready editor.
  /// </summary>
  public class MonacoEd : Ed.Eto.Ed
  {
    readonly TaskCompletionSource<bool> m_initialized = new TaskCompletionSource<bool>();

    public MonacoEd(string language, string text) : base(new EdOptions(language, text))
    {
      EditorInitialized += (_, _) => m_initialized.TrySetResult(true);
    }

    public Task Yield() => m_initialized.Task;
  }
}
