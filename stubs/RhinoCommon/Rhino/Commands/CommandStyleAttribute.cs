// Stand-in for the host SDK: Rhino.Commands.CommandStyleAttribute, the style a command class declares.
using System;

namespace Rhino.Commands
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandStyleAttribute : Attribute
  {
    public CommandStyleAttribute(Style styles)
    {
      Styles = styles;
    }

    public Style Styles { get; }
  }
}
