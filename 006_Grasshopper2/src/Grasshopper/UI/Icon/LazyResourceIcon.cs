/*
 * Defers loading an icon from a resource until one of its members is first used, then forwards
 * every IIcon call to that loaded icon. The first read of the Icon property calls
 * AbstractIcon.FromResource under a lock, falls back to StandardIcons.LetterDisc of the name when
 * that returns null, and then clears the stored type.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.UI.Icon
{
  internal sealed class LazyResourceIcon : IIcon
  {
    #region Members

    private Type _type;
    private string _name;
    private IIcon _icon;

    private IIcon Icon
    {
      get
      {
        // Reading the field once before locking lets later calls skip the lock, while the second
        // null check inside stops two threads from both loading.
        var icon = _icon;

        if (icon is null)
        {
          lock (_name)
          {
            if (_icon is null)
            {
              icon = AbstractIcon.FromResource(_name, _type);
              _icon = icon ?? StandardIcons.LetterDisc(_name);
              _type = null;
            }
          }
        }

        return icon ?? _icon;
      }
    }

    IconType IIcon.Type => Icon is null ? IconType.Code : Icon.Type;

    System.Collections.Generic.IEnumerable<IconState> IIcon.States => Icon?.States;

    #endregion Members

    public LazyResourceIcon(Type type, string name)
    {
      _type = type;
      _name = name;
    }

    void IIcon.Draw(IconContext context)
    {
      Icon?.Draw(context);
    }

    Bitmap IIcon.DrawToBitmap(Size size, int padding, Color background)
    {
      return Icon?.DrawToBitmap(size, padding, background);
    }

    /// <summary>
    /// Finds an icon state by its case sensitive name.
    /// </summary>
    /// <param name="name">Name of the state (cannot be null).</param>
    /// <returns>An icon state with given name or null it not found.</returns>
    IconState IIcon.FindState(string name) => Icon?.FindState(name);

    void IIcon.SetState(double value, string name)
    {
      // SetState is forwarded as MoveState with null duration and motion.
      Icon?.MoveState(value, name, null, null);
    }

    void IIcon.MoveState(double value, string name, Duration? duration, Motion? motion)
    {
      Icon?.MoveState(value, name, duration, motion);
    }
  }
}
