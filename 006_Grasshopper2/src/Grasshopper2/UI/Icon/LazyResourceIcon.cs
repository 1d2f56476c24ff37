using System;
using System.Collections.Generic;

using GrasshopperIO;

using Eto.Drawing;

using Grasshopper2.UI.Animation;

namespace Grasshopper2.UI.Icon {
  /// <summary>
  /// Represents a stub for an <see cref="IIcon"/>, either mono-bitmap or pixel-icon, that's
  /// available as an embedded resource. It is specifically used in retrieving the value of
  /// <see cref="IComponent.Icon"/> for components.
  /// Notice the sensible implementation that supports thread-safe, on-demand loading. Any unloadable
  /// resource will be replaced with a vector letter icon.
  /// </summary>
  internal sealed class LazyResourceIcon : IIcon {
    /// <summary>
    /// The type is needed only for the first load and is cleared afterwards.
    /// </summary>
    private Type _type;
    private string _name;
    private IIcon _icon;

    public LazyResourceIcon(Type type, string name) {
      _type = type;
      _name = name;
    }

    private IIcon Icon {
      get {
        // Reading the field once gives a lock-free fast path after loading; only the first callers
        // take the lock.
        var icon = _icon;
        if (icon != null) {
          return icon;
        }
        // The resource name string is used as the lock, so the load runs once per instance even
        // when several threads race.
        lock (_name) {
          // Checked again inside the lock so a thread that lost the race does not load a second
          // time.
          if (_icon == null) {
            icon = AbstractIcon.FromResource(_name, _type);
            // A resource that cannot be loaded falls back to a letter disc built from the name, so
            // _icon is never null after this.
            _icon = icon ?? StandardIcons.LetterDisc(_name);
            _type = null;
          }
        }
        return _icon;
      }
    }

    IconType IIcon.Type => Icon == null ? IconType.Code : Icon.Type; // Default on failure

    IEnumerable<IconState> IIcon.States => Icon?.States;

    void IIcon.Draw(IconContext context) {
      Icon?.Draw(context);
    }

    Bitmap IIcon.DrawToBitmap(Size size, int padding, Color background) {
      return Icon?.DrawToBitmap(size, padding, background);
    }

    IconState IIcon.FindState(string name) {
      return Icon?.FindState(name);
    }

    void IIcon.SetState(double value, string name) {
      // A set is a move with no duration or motion given; what that does is up to the loaded
      // icon's MoveState.
      Icon?.MoveState(value, name, null, null);
    }

    void IIcon.MoveState(double value, string name, Duration? duration, Motion? motion) {
      Icon?.MoveState(value, name, duration, motion);
    }
  }
}
