/*
 * Attaches a colour written as text to a code element. The text is parsed on the first read of
 * Tint and the result is cached, with Pink8 used when parsing fails.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI
{
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public sealed class UiTintAttribute : Attribute
  {
    private readonly string _text;
    private bool _parsed;
    private Color _colour;

    /// <summary>
    /// Looks up the enum member named by the value's ToString. A value that names no member, or a
    /// member without the attribute, yields Pink8 and false.
    /// </summary>
    public static bool Harvest<T>(T value, out Color colour) where T : Enum
    {
      var t = typeof(T);
      var v = value.ToString();
      var members = t.GetMember(v);

      if (members.Length > 0)
      {
        object[] attributes = members[0].GetCustomAttributes(typeof(UiTintAttribute), false);

        if (attributes.Length == 1)
        {
          colour = ((UiTintAttribute)attributes[0]).Tint;
          return true;
        }
      }

      colour = OpenColor.Pink8;
      return false;
    }

    public UiTintAttribute(string colourText)
    {
      _text = colourText;
      _parsed = false;
    }

    public Color Tint
    {
      get
      {
        if (_parsed == false)
        {
          var result = Interpret.Colour(Fragments.Create(_text, Fragmentation.Default), false);

          if (result.Success)
            _colour = result.Value.ToEto();
          else
            _colour = OpenColor.Pink8;

          _parsed = true;
        }

        return _colour;
      }
    }
  }
}
