/*
 * Declares the attribute that tags classes and fields with their name in RUI data, and with
 * whether that name is read as an attribute, which is the default. RuiDict always uses attribute
 * form.
 */
using System;

namespace Rhino.Toolbars.IO {
  /// <summary>
  /// <para>Attribute for marking fields for deserialization.</para>
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
  internal class RuiAttribute : Attribute {
    public bool IsAttribute { get; set; }
    public string Name { get; }

    public RuiAttribute(string name, bool isAttribute = true) {
      Name = name;
      IsAttribute = isAttribute;
    }

    public RuiAttribute(string name, Type[] usableTypes, bool isAttribute = true)
      : this(name, isAttribute) { }
  }

  internal class RuiDict : RuiAttribute {
    public RuiDict(string name) : base(name, true) { }
  }
}
