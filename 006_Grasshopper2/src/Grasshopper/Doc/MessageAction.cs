using System;

using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents an action that is associated with a message. Every message action
  /// has a button associated with it.
  /// </summary>
  public sealed class MessageAction
  {
    public MessageAction(MessageDelegate @delegate)
    {
      if (null == @delegate)
        throw new ArgumentNullException("delegate");
      this.Delegate = @delegate;

      // Determine name to use for this action button.
      this.Name = @delegate.Method.Name;
      // The name falls back to the method name. A UiName or UiInfo attribute overrides it, and a
      // blank result becomes empty.
      this.Info = null;

      // Attempt to get the projected name of the delegate method.
      var names = @delegate.Method.GetCustomAttributes(typeof(UiNameAttribute), false);
      if (names.Length > 0)
        this.Name = ((UiNameAttribute)names[0]).Name;

      // Attempt to get the projected toolip information of the delegate method.
      var infos = @delegate.Method.GetCustomAttributes(typeof(UiInfoAttribute), false);
      if (infos.Length > 0)
        this.Info = ((UiInfoAttribute)infos[0]).Info;

      if (string.IsNullOrWhiteSpace(this.Name))
        this.Name = string.Empty;
      if (string.IsNullOrWhiteSpace(this.Info))
        this.Info = string.Empty;
    }

    /// <summary>
    /// Action to execute when the button gets pressed.
    /// </summary>
    public MessageDelegate Delegate { get; }

    /// <summary>
    /// User visible name of the action.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// User visible tooltip information of the action.
    /// </summary>
    public string Info { get; }
  }
}
