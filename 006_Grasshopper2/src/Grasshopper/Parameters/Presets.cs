/*
 * Holds an ordered list of named preset values of type T, each with optional info text and an
 * optional tint, and persists it through the type assistant registered for T. Add rejects null
 * presets and names already present under ordinal comparison, so name lookups find at most one
 * match among presets added that way. AddEnum fills the list from an enum's members, reading
 * UiName, UiInfo and UiTint attributes, and stores either the enum value or its member name,
 * depending on which one T can hold. Store and the reader constructor share the "Count" key and
 * the per-entry "name", "info", "tint" and "value" keys, indexed by position.
 */
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Parameters {

  [IoId ("00000000-7afb-41e0-b4e1-4c489e4646ee")]
  public sealed class Presets<T> : IPresets, IStorable {

    public Presets() {

    }

    /// <summary>
    /// With no assistant for T nothing is read, even if Count is nonzero. An entry whose value
    /// fails to read is skipped, so the list can end up shorter than Count.
    /// </summary>
    public Presets (IReader reader) {

      int count = reader.Integer32 ("Count");
      if (count == 0)
        return;

      var assistant = TypeAssistantServer.Find<T> ();

      if (assistant != null) {

        for (int i = 0; i < count; i++) {

          if (assistant.Read (reader, new Name ("value", i), out var value)) {

            string name = reader.String (new Name ("name", i));
            // Info and tint are optional keys, because Store writes them only when they hold
            // something.
            string info = (string) null;
            if (reader.HasItem (new Name ("info", i)))
              info = reader.String (new Name ("info", i));

            Color? tint = null;
            if (reader.HasItem (new Name ("tint", i)))
              tint = reader.EtoColor (new Name ("tint", i));

            // Appends directly rather than through Add, so loaded entries skip the name uniqueness
            // check.
            _list.Add (new Preset<T> (name, info, tint, value));
          }
        }
      }
    }

    /// <summary>
    /// Without an assistant a Count of 0 is written, so reading it back gives an empty set. Info
    /// that is null or whitespace is not written and reads back as null.
    /// </summary>
    public void Store (IWriter writer) {
      var assistant = TypeAssistantServer.Find<T> ();

      if (assistant != null) {

        writer.Integer32 ("Count", Count);

        for (int i = 0; i < Count; i++) {

          writer.String (new Name ("name", i), _list[i].Name);
          if (!string.IsNullOrWhiteSpace (_list[i].Info))
            writer.String (new Name ("info", i), _list[i].Info);
          if (_list[i].Tint.HasValue)
            writer.EtoColor (new Name ("tint", i), _list[i].Tint.Value);

          assistant.Write (writer, new Name ("value", i), _list[i].Value);
        }
      }
      else writer.Integer32 ("Count", 0);

    }

    /// <summary>
    /// Insertion order is kept, and the integer indexer uses these positions.
    /// </summary>
    private readonly List<Preset<T>> _list = new List<Preset<T>> ();

    public int Count => _list.Count;

    public Preset<T> this[int index] => _list[index];
    IPreset IPresets.this[int index] => this[index];

    /// <summary>
    /// Case-sensitive ordinal match; returns null when no preset has the name.
    /// </summary>
    public Preset<T> this[string name] {
      get {
        for (int i = 0; i < _list.Count; i++)
          if (string.Equals (_list[i].Name, name, System.StringComparison.Ordinal))
            return _list[i];
        return null;
      }
    }
    IPreset IPresets.this[string name] => this[name];


    public IEnumerable<string> Names {
      get {
        foreach (var preset in _list)
          yield return preset.Name;
      }
    }

    /// <summary>
    /// Copies the list to an array first, so Add or Clear during enumeration does not disturb the
    /// loop.
    /// </summary>
    public IEnumerable<Preset<T>> AllPresets {
      get {
        var array = _list.ToArray ();
        for (int i = 0; i < array.Length; i++)
          yield return array[i];
      }
    }
    IEnumerable<IPreset> IPresets.AllPresets {
      get {
        var array = _list.ToArray ();
        for (int i = 0; i < array.Length; i++)
          yield return array[i];
      }
    }

    /// <summary>
    /// Returns false when the name is taken. The test is ordinal, so "Rhino" and "rhino" can
    /// coexist.
    /// </summary>
    public bool IsAvailable (string name) {

      for (int i = 0; i < _list.Count; i++)
        if (string.Equals (_list[i].Name, name, System.StringComparison.Ordinal))
          return false;

      return true;
    }

    /// <summary>
    /// A value that is not a T, null included, gives null. Otherwise it uses
    /// IEquatable&lt;T&gt;.Equals when T supports it, else object.Equals, and returns the first
    /// match in list order.
    /// </summary>
    public Preset<T> FindByValue (object value) {
      if (value is T tvalue) {
        if (tvalue is System.IEquatable<T> equatable) {
          for (int i = 0; i < _list.Count; i++) {
            if (equatable.Equals (_list[i].Value))
              return _list[i];
          }
        }
        else {
          for (int i = 0; i < _list.Count; i++) {
            if (tvalue.Equals (_list[i].Value))
              return _list[i];
          }
        }

      }

      return null;
    }
    IPreset IPresets.FindByValue (object value) {
      return FindByValue (value);
    }

    public void Clear () {
      _list.Clear ();
    }

    public bool Add (string name, string info, T value) {
      return Add (new Preset<T> (name, info, value));
    }

    public bool Add (string name, string info, Color tint, T value) {
      return Add (new Preset<T> (name, info, tint, value));
    }

    public bool Add (Preset<T> preset) {

      if (preset == null)
        return false;

      if (!IsAvailable (preset.Name))
        return false;

      _list.Add (preset);
      return true;
    }

    /// <summary>
    /// Chooses a path from T. For example, an int-based enum with T = int or object takes the
    /// integer path. With T = string it takes the string path. With T = double it throws, because
    /// double cannot be assigned from int or from string.
    /// </summary>
    public int AddEnum<TE> () where TE : System.Enum {
      var tparam = typeof (T);
      var tenum = System.Enum.GetUnderlyingType (typeof (TE));

      if (tparam.IsAssignableFrom (tenum))
        return AddIntegerEnum<TE> ();

      if (tparam.IsAssignableFrom (typeof (string)))
        return AddStringEnum<TE> ();

      throw new System.InvalidCastException (
        $"The enum base type '{tenum}' is not compatible with the parameter type constraint '{tparam}'.");
    }

    /// <summary>
    /// Returns how many presets were actually added; members whose display name is already taken
    /// are skipped.
    /// </summary>
    private int AddIntegerEnum<TE> () {
      var enumType = typeof (TE);
      var values = System.Enum.GetValues (enumType);

      int count = 0;
      for (int i = 0; i < values.Length; i++) {

        object e = values.GetValue (i);

        string name = System.Enum.GetName (enumType, e);
        string info = (string) null;
        Color? tint = null;

        // Looks up the enum field for this member so its UI attributes can be read.
        var info1 = enumType.GetMember (name)
          .FirstOrDefault (m => m.DeclaringType == enumType);

        object[] attribsName = info1.GetCustomAttributes (typeof (UiNameAttribute), false);
        // An attribute is applied only when exactly one is present; the string path below uses the
        // first one found.
        if (attribsName.Length == 1)
          name = ((UiNameAttribute) attribsName[0]).Name;

        object[] attribsInfo = info1.GetCustomAttributes (typeof (UiInfoAttribute), false);
        if (attribsInfo.Length == 1)
          info = ((UiInfoAttribute) attribsInfo[0]).Info;

        object[] attribsTint = info1.GetCustomAttributes (typeof (UiTintAttribute), false);
        if (attribsTint.Length == 1)
          tint = ((UiTintAttribute) attribsTint[0]).Tint;

        if (Add (new Preset<T> (name, info, tint, (T) e)))
          count++;
      }
      return count;
    }

    private int AddStringEnum<TE> () {
      var enumType = typeof (TE);
      var values = System.Enum.GetValues (enumType);

      int count = 0;
      for (int i = 0; i < values.Length; i++) {

        object ovalue = values.GetValue (i);
        string name = System.Enum.GetName (enumType, ovalue);
        string uiName = name;
        string info = (string) null;
        Color? tint = null;

        var info1 = enumType.GetMember (name)
          .FirstOrDefault (m => m.DeclaringType == enumType);

        object[] attribsName = info1.GetCustomAttributes (typeof (UiNameAttribute), false);
        if (attribsName.Length != 0)
          uiName = ((UiNameAttribute) attribsName[0]).Name;

        object[] attribsInfo = info1.GetCustomAttributes (typeof (UiInfoAttribute), false);
        if (attribsInfo.Length != 0)
          info = ((UiInfoAttribute) attribsInfo[0]).Info;

        object[] attribsTint = info1.GetCustomAttributes (typeof (UiTintAttribute), false);
        if (attribsTint.Length != 0)
          tint = ((UiTintAttribute) attribsTint[0]).Tint;

        // The display name may come from UiName, but the stored value is always the member name.
        // For example, member Fast marked UiName "Quick" gives preset "Quick" holding "Fast".
        if (Add (new Preset<T> (uiName, info, tint, (T) (object) ovalue.ToString ())))
          count++;
      }
      return count;
    }


  }

}
