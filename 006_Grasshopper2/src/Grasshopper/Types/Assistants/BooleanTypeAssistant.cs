/*
 * Supplies bool behaviour to the type-assistant base: equality, ordering with false before true,
 * storage as a Boolean item, parsing from sets of words and symbols, and measures where true
 * counts as one and false as zero. Parse upper-cases its input and then looks it up in the true
 * and false sets.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Data;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants {
  public sealed class BooleanTypeAssistant : TypeAssistant<bool> {
    /// <summary>
    /// Entries must be upper case because Parse upper-cases its input before the lookup. Input
    /// isn't trimmed, so " yes" matches neither set.
    /// </summary>
    readonly HashSet<string> _trueStrings = new HashSet<string>(new[] {
      "TRUE", "T", "YES", "Y", "ON", "+", "POSITIVE", "POS", "SOMETHING"
    });

    readonly HashSet<string> _falseStrings = new HashSet<string>(new[] {
      "FALSE", "F", "NO", "N", "OFF", "-", "NEGATIVE", "NEG", "NOTHING"
    });

    public BooleanTypeAssistant()
      : base("Boolean") { }

    public override bool Same(bool a, bool b) { return a == b; }
    public override int Sort(bool a, bool b) { return a.CompareTo(b); }

    public override Text Text(bool instance) { return Prose.Text.Create("bool:" + instance); }

    public override bool Copy(bool instance) { return instance; }

    public override bool Write(IWriter writer, Name location, bool instance) {
      writer.Boolean(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out bool instance) {
      // Only a stored Boolean item is accepted; anything else reads as false and fails.
      if (reader.HasItem(location, DataType.Boolean)) {
        instance = reader.Boolean(location);
        return true;
      }

      instance = false;
      return false;
    }

    public override string DescribePrimary(Pear<bool> pear) { return pear.Item ? "True" : "False"; }
    public override string Format(bool instance) { return instance ? "true" : "false"; }

    public override bool Parse(string text, out bool instance, out ParseFailure failure) {
      instance = default(bool);
      // Null or blank text is rejected here, before the ToUpperInvariant call below.
      if (string.IsNullOrWhiteSpace(text)) {
        failure = "notation is empty.";
        return false;
      }

      failure = null;
      text = text.ToUpperInvariant();
      if (_trueStrings.Contains(text)) {
        instance = true;
        return true;
      }

      if (_falseStrings.Contains(text)) {
        instance = false;
        return true;
      }

      // Text found in neither set fails with the shared from-scratch failure, and the instance is
      // left false.
      failure = ParseFromScratchFailure;
      return false;
    }

    public override BoundingBox BoundingBox(bool instance) {
      // True becomes the unit cube from the origin, and false becomes an empty box.
      return instance ? new BoundingBox(0, 0, 0, 1, 1, 1) : Rhino.Geometry.BoundingBox.Empty;
    }

    public override bool Length(bool instance, out double length) {
      // Length, area and volume all follow the same rule: true gives 1 and false gives 0.
      length = instance ? 1 : 0;
      return true;
    }

    public override bool Area(bool instance, out double area) {
      area = instance ? 1 : 0;
      return true;
    }

    public override bool Volume(bool instance, out double volume) {
      volume = instance ? 1 : 0;
      return true;
    }
  }
}
