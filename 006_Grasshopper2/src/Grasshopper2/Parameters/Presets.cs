using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Colour = Grasshopper2.Types.Colour;

namespace Grasshopper2.Parameters {
  /// <summary>
  /// Ordered, name-unique list of values of type T, each with an optional description and tint.
  /// Names are unique only under ordinal comparison.
  /// </summary>
  [IoId("00000000-7afb-41e0-b4e1-4c489e4646ee")]
  public sealed class Presets<T> : IPresets, IStorable {
    readonly List<Preset<T>> _list = new List<Preset<T>>();

    public Presets() { }

    /// <summary>
    /// Entries whose value the type assistant can't read are skipped, so the loaded count can be
    /// lower than "Count". With no assistant for T the set stays empty.
    /// </summary>
    public Presets(IReader reader) {
      int count = reader.Integer32("Count");
      if (count == 0) return;

      ITypeAssistant<T> assistant = TypeAssistantServer.Find<T>();
      if (assistant is null) return;

      for (int i = 0; i < count; i++) {
        if (!assistant.Read(reader, new Name("value", i), out T? value)) continue;

        string name = reader.String(new Name("name", i));
        string? info = null;
        if (reader.HasItem(new Name("info", i))) info = reader.String(new Name("info", i));
        Color? tint = null;
        if (reader.HasItem(new Name("tint", i))) tint = reader.EtoColor(new Name("tint", i));

        _list.Add(new Preset<T>(name, info, tint, value));
      }
    }

    /// <summary>
    /// Without a type assistant a count of zero is written, so the presets are dropped rather than
    /// stored without their values.
    /// </summary>
    public void Store(IWriter writer) {
      ITypeAssistant<T> assistant = TypeAssistantServer.Find<T>();
      if (assistant is null) {
        writer.Integer32("Count", 0);
        return;
      }

      writer.Integer32("Count", Count);
      for (int i = 0; i < Count; i++) {
        // A category goes back in front of the name, as "category::name", which the reader splits again.
        writer.String(new Name("name", i), string.IsNullOrWhiteSpace(_list[i].Category) ? _list[i].Name : _list[i].Category + "::" + _list[i].Name);
        // Blank info and a missing tint are left out, and the reader treats an absent item as
        // null, so the round trip keeps them.
        if (!string.IsNullOrWhiteSpace(_list[i].Info)) writer.String(new Name("info", i), _list[i].Info!);
        if (_list[i].Tint is not null) writer.EtoColor(new Name("tint", i), _list[i].Tint!.Value);
        assistant.Write(writer, new Name("value", i), _list[i].Value);
      }
    }

    public int Count => _list.Count;
    public Preset<T> this[int index] => _list[index];

    IPreset IPresets.this[int index] => this[index];

    /// <summary>
    /// Returns the first match at the least aggressive level that finds one, or null if none
    /// matches.
    /// </summary>
    public Preset<T>? this[string name] {
      get {
        string Simplify(string n) {
          n = n.RemoveWhiteSpace();
          n = n.RemoveAll('(', ')', '[', ']', '_', '-');
          return n;
        }

        // We have multiple levels of aggressivenes for name matching. The most aggressive
        // level kicks in if the names are the same except for capitalization,
        // white space, parentheses, brackets, underscores, and dashes.
        for (int i = 0; i < _list.Count; i++) {
          // The exact ordinal match comes first so that names differing only in case or
          // punctuation still resolve to their own entry.
          if (string.Equals(_list[i].Name, name, StringComparison.Ordinal)) return _list[i];
        }
        for (int i = 0; i < _list.Count; i++) {
          if (string.Equals(_list[i].Name, name, StringComparison.InvariantCulture)) return _list[i];
        }
        for (int i = 0; i < _list.Count; i++) {
          if (string.Equals(_list[i].Name, name, StringComparison.InvariantCultureIgnoreCase)) return _list[i];
        }

        // Simplify removes white space and ( ) [ ] _ -, so "Tight (1e-6)" and "tight1e6" match
        // here.
        string su = Simplify(name);
        for (int i = 0; i < _list.Count; i++) {
          if (string.Equals(Simplify(_list[i].Name), su, StringComparison.InvariantCultureIgnoreCase)) return _list[i];
        }

        return null;
      }
    }

    IPreset? IPresets.this[string name] => this[name];

    public IEnumerable<string> Names {
      get {
        foreach (var preset in _list) yield return preset.Name;
      }
    }

    /// <summary>
    /// Iterates over a snapshot so callers may add or clear presets while enumerating.
    /// </summary>
    public IEnumerable<Preset<T>> AllPresets {
      get {
        foreach (var item in _list.ToArray()) yield return item;
      }
    }

    IEnumerable<IPreset> IPresets.AllPresets {
      get {
        foreach (var item in _list.ToArray()) yield return item;
      }
    }

    /// <summary>
    /// Ordinal comparison, so "Tight" is taken while "tight" is still available, though the lookup
    /// by name would then reach the older entry first.
    /// </summary>
    public bool IsAvailable(string name) {
      for (int i = 0; i < _list.Count; i++) {
        if (string.Equals(_list[i].Name, name, StringComparison.Ordinal)) return false;
      }
      return true;
    }

    /// <summary>
    /// Returns the first preset with an equal value, or null when the value is not a T. A null
    /// value never matches.
    /// </summary>
    public Preset<T>? FindByValue(object? value) {
      if (value is T tval) {
        if (tval is IEquatable<T> equatable) {
          for (int i = 0; i < _list.Count; i++) {
            if (equatable.Equals(_list[i].Value)) return _list[i];
          }
        } else {
          for (int i = 0; i < _list.Count; i++) {
            if (tval.Equals(_list[i].Value)) return _list[i];
          }
        }
      }

      return null;
    }

    IPreset? IPresets.FindByValue(object? value) => FindByValue(value);

    public void Clear() => _list.Clear();

    public bool Add(string name, string? info, T value) => Add(new Preset<T>(name, info, value));

    public bool Add(string name, string? info, Color tint, T value) => Add(new Preset<T>(name, info, tint, value));

    /// <summary>
    /// Duplicate names and null presets are rejected rather than replaced; the return value says
    /// whether the preset was added.
    /// </summary>
    public bool Add(Preset<T> preset) {
      if (preset is null) return false;
      if (!IsAvailable(preset.Name)) return false;
      _list.Add(preset);
      return true;
    }

    /// <summary>
    /// Returns how many presets were added. Entries whose names already exist are skipped.
    /// </summary>
    public int TryCopyFrom(Presets<T> other) {
      int total = 0;
      foreach (var item in other.AllPresets) {
        var added = Add(item);
        if (added) ++total;
      }
      return total;
    }

    /// <summary>
    /// Presets of a different value type copy nothing and return zero.
    /// </summary>
    int IPresets.TryCopyFrom(IPresets other) {
      if (other is Presets<T> otherPresets) return TryCopyFrom(otherPresets);
      return 0;
    }

    /// <summary>
    /// Integer-backed T gets the numeric enum values; string-assignable T gets the enum names. Any
    /// other T throws.
    /// </summary>
    public int AddEnum<TE>()
      where TE : Enum {
      var typeT = typeof(T);
      var baseType = Enum.GetUnderlyingType(typeof(TE));

      // The underlying type is tested first, so when T is object the presets hold enum values, not
      // strings.
      if (typeT.IsAssignableFrom(baseType))
        return AddIntegerEnum<TE>();
      else if (typeT.IsAssignableFrom(typeof(string)))
        return AddStringEnum<TE>();
      else
        throw new InvalidCastException($"The enum base type '{baseType}' is not compatible with the parameter type constraint '{typeT}'.");
    }

    /// <summary>
    /// Reflection bridge for callers that know the enum type only at runtime; the result is the
    /// count of presets added.
    /// </summary>
    public int AddEnumByType(Type enumType) {
      if (!enumType.IsEnum) throw new ArgumentException("Type " + enumType.Name + " is not an enumeration.", nameof(enumType));
      return (int)GetType().GetMethod(nameof(AddEnum)).MakeGenericMethod(enumType).Invoke(this, null);
    }

    /// <summary>
    /// Adds all values from the enum type 'TE' to the list as presets.
    /// Any names/descriptions/display colours defined via attributes will be retained in the presets.
    /// This function assumes that an integer value has been defined for each enum value
    /// (i.e. that each enum value is mapped to an integer value).
    /// Integer ordering typically will match their order of definition in the enumeration.
    /// </summary>
    /// <typeparam name="TE">An enum type.</typeparam>
    /// <returns>The number of presets added.</returns>
    private int AddIntegerEnum<TE>() {
      var enumType = typeof(TE);

      // Order the enum values by their integer mapping.
      var ordered = Enum.GetValues(enumType).Cast<TE>().OrderBy(v => Convert.ToInt32(v)).ToArray();

      int count = 0;
      for (int i = 0; i < ordered.Length; i++) {
        var eval = ordered.GetValue(i);
        string name = Enum.GetName(enumType, eval!);
        string? info = null;
        Color? tint = null;

        // When you take a field info object from a base type, the custom attribute look-ups will also execute on the attributes
        // defined on the base type which may have the same name. This causes conflicts when looking up the custom attributes
        // for a specific enum field info. As such, we have to filter the member info down to only the ones that are declared in the
        // enum type itself, so that we don't unintentionally override names/colours/descriptions with those defined in
        // base types.
        var fieldInfo = enumType.GetMember(name).FirstOrDefault(m => m.DeclaringType == enumType);

        // Determine if this enum has custom UI attributes (name / description / tint)
        var nameAttributes = fieldInfo.GetCustomAttributes(typeof(UiNameAttribute), false);
        // An attribute is applied only when exactly one is present; this differs from
        // AddStringEnum, which takes the first of any.
        if (nameAttributes.Length == 1) name = ((UiNameAttribute)nameAttributes[0]).Name;

        var infoAttributes = fieldInfo.GetCustomAttributes(typeof(UiInfoAttribute), false);
        if (infoAttributes.Length == 1) info = ((UiInfoAttribute)infoAttributes[0]).Info;

        var tintAttributes = fieldInfo.GetCustomAttributes(typeof(UiTintAttribute), false);
        if (tintAttributes.Length == 1) tint = ((UiTintAttribute)tintAttributes[0]).Tint;

        // Add the new preset from the enumeration value, name, description and tint colour.
        bool added = Add(new Preset<T>(name, info, tint, (T)eval!));
        if (added) ++count;
      }

      return count;
    }

    /// <summary>
    /// Adds all values from the enum type 'TE' to the list as presets.
    /// Any names/descriptions/display colours defined via attributes will be retained in the presets.
    /// This function assumes that each enum value is directly mapped to a string value
    /// (i.e. that each enum value's underlying integer mapping is irrelevant).
    /// *Data may lose its ordering due to the string assignments, use with a known data ordering requirement.*
    /// </summary>
    /// <typeparam name="TE">An enum type.</typeparam>
    /// <returns>The number of presets added.</returns>
    private int AddStringEnum<TE>() {
      var enumType = typeof(TE);
      var values = Enum.GetValues(enumType);

      int count = 0;
      for (int i = 0; i < values.Length; i++) {
        // Enum.GetValues returns values sorted by their unsigned magnitude, so negative members
        // come after positive ones.
        var eval = values.GetValue(i);
        string name = Enum.GetName(enumType, eval!);
        string? info = null;
        Color? tint = null;

        // When you take a field info object from a base type, the custom attribute look-ups will also execute on the attributes
        // defined on the base type which may have the same name. This causes conflicts when looking up the custom attributes
        // for a specific enum field info. As such, we have to filter the member info down to only the ones that are declared in the
        // enum type itself, so that we don't unintentionally override names/colours/descriptions with those defined in
        // base types.
        var fieldInfo = enumType.GetMember(name).FirstOrDefault(m => m.DeclaringType == enumType);

        // Determine if this enum has custom UI attributes (name / description / tint)
        var nameAttributes = fieldInfo.GetCustomAttributes(typeof(UiNameAttribute), false);
        if (nameAttributes.Length != 0) name = ((UiNameAttribute)nameAttributes[0]).Name;

        var infoAttributes = fieldInfo.GetCustomAttributes(typeof(UiInfoAttribute), false);
        if (infoAttributes.Length != 0) info = ((UiInfoAttribute)infoAttributes[0]).Info;

        var tintAttributes = fieldInfo.GetCustomAttributes(typeof(UiTintAttribute), false);
        if (tintAttributes.Length != 0) tint = ((UiTintAttribute)tintAttributes[0]).Tint;

        // Add the new preset from the enumeration value, name, description and tint colour.
        bool added = Add(new Preset<T>(name, info, tint, (T)(object)eval.ToString()!));
        if (added) ++count;
      }

      return count;
    }
  }
}
