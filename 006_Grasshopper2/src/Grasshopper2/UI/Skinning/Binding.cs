using System;
using System.Collections.Generic;
using System.Text;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// A single skin property assignment: a literal value or an inherited derivation. A derivation reads another property and applies a
  /// <see cref="Modifier"/> chain; it is the building block of theme composition and retargeting, since it is data (a description) rather
  /// than a procedure. Because a literal and a derivation share the type, a property can be switched between the two simply by
  /// replacing its binding, which is how a saved theme stays editable live.
  /// </summary>
  public sealed class Binding
  {
    private Binding(SkinValue value, PropertyId source, Modifier[] modifiers)
    {
      Value = value;
      Source = source;
      // Null becomes an empty array, so Modifiers is never null.
      Modifiers = modifiers ?? Array.Empty<Modifier>();
    }

    /// <summary>
    /// A literal binding carrying a fixed value.
    /// </summary>
    public static Binding Literal(SkinValue value) => new Binding(value, PropertyId.None, null);

    /// <summary>
    /// A derived binding that reads another property and applies a chain of modifiers. Every modifier must be of the kind the property
    /// source produces, since no modifier crosses a kind boundary.
    /// </summary>
    public static Binding Inherit(PropertyId source, params Modifier[] modifiers)
    {
      if (!SkinProperties.IsValid(source)) throw new ArgumentException("Not a skin property.", nameof(source));
      var kind = SkinProperties.KindOf(source);

      // Passing an explicit null array is allowed and treated as having no modifiers.
      modifiers = modifiers ?? Array.Empty<Modifier>();
      foreach (var modifier in modifiers)
      {
        if (modifier is null) throw new ArgumentException("Modifiers may not be null.", nameof(modifiers));
        if (modifier.Kind != kind) throw new ArgumentException($"A {modifier.Kind} modifier cannot be applied to a {kind} property.", nameof(modifiers));
      }

      // The array is cloned so a caller changing the params array afterwards cannot alter the
      // binding.
      return new Binding(default, source, (Modifier[])modifiers.Clone());
    }

    /// <summary>
    /// Whether this binding derives its value from another property rather than holding a literal.
    /// </summary>
    public bool IsInherited => Source != PropertyId.None;

    /// <summary>
    /// The literal value; meaningful only when <see cref="IsInherited"/> is false.
    /// </summary>
    public SkinValue Value { get; }

    /// <summary>
    /// The property read from; <see cref="PropertyId.None"/> when this is a literal.
    /// </summary>
    public PropertyId Source { get; }

    /// <summary>
    /// The modifier chain applied to the source; empty when this is a literal.
    /// </summary>
    public Modifier[] Modifiers { get; }

    /// <summary>
    /// The value kind this binding produces.
    /// </summary>
    public PropertyType Kind => IsInherited ? SkinProperties.KindOf(Source) : Value.Kind;

    private PropertyId[] _dependencies;

    /// <summary>
    /// The property this binding reads, in evaluation order: its source followed by each modifier's own references (a filter's reference
    /// slots). Empty for a literal, so the set of properties a binding observes is always exact instead of conservatively inferred from
    /// a name. Cached, since a binding is immutable once built.
    /// </summary>
    public PropertyId[] Dependencies
    {
      get
      {
        if (_dependencies is null)
        {
          var seen = new List<PropertyId>();

          if (IsInherited)
            seen.Add(Source);

          // A literal filter's modifiers can still refer to other properties, so those references
          // count as dependencies too.
          var owned = IsInherited
            ? Modifiers
            : Value.Kind == PropertyType.Filter
              ? Value.Filter
              : Array.Empty<Modifier>();

          foreach (var modifier in owned)
            foreach (var id in modifier.Dependencies)
              if (!seen.Contains(id))
                seen.Add(id);

          _dependencies = seen.ToArray();
        }

        return _dependencies;
      }
    }

    /// <summary>
    /// Resolves this binding to a concrete value: the literal itself, or the source (read through
    /// <paramref name="resolve"/>, which is responsible for any cycle and fallback handling) with the modifiers applied in order.
    /// </summary>
    public SkinValue Evaluate(Func<PropertyId, SkinValue> resolve)
    {
      if (!IsInherited) return Value;

      var value = resolve(Source);
      foreach (var modifier in Modifiers) value = modifier.Apply(value, resolve);
      return value;
    }

    /// <summary>
    /// The definition-language form of the binding's right-hand side, for the editor: a literal in its value syntax, or a property
    /// followed by its modifier chain.
    /// </summary>
    public string ToText()
    {
      if (!IsInherited)
      {
        switch (Value.Kind)
        {
          case PropertyType.Colour: return SkinDefinitionText.WriteColour(Value.Colour);
          case PropertyType.Number: return SkinDefinitionText.WriteLength(Value.Number);
          case PropertyType.Dash: return SkinDefinitionText.WriteDash(Value.Dash);
          // Every kind that is not colour, number or dash is written as a filter.
          default: return SkinDefinitionText.WriteFilter(Value.Filter);
        }
      }

      var text = new StringBuilder(SkinProperties.ToToken(Source));
      foreach (var modifier in Modifiers)
      {
        text.Append(" | ");
        text.Append(modifier.ToText());
      }

      return text.ToString();
    }

    public override string ToString() => ToText();
  }
}
