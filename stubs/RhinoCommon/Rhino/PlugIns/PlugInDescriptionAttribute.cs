// Stand-in for the host SDK: Rhino.PlugIns.PlugInDescriptionAttribute, an assembly-level description of a plug-in.
using System;

namespace Rhino.PlugIns
{
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class PlugInDescriptionAttribute : Attribute
  {
    public PlugInDescriptionAttribute(DescriptionType descriptionType, string value)
    {
      DescriptionType = descriptionType;
      Value = value;
    }

    public DescriptionType DescriptionType { get; }
    public string Value { get; }
  }
}
