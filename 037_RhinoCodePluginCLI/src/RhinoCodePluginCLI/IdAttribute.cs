/*
 * Gives a command class the name typed on the command line and the description shown in usage
 * text.
 */
using System;

namespace RhinoCodePluginCLI
{
  [AttributeUsage(AttributeTargets.Class)]
  sealed class IdAttribute : Attribute
  {
    public string Name { get; }
    public string Description { get; }

    public IdAttribute(string name, string description)
    {
      Name = name;
      Description = description;
    }
  }
}
