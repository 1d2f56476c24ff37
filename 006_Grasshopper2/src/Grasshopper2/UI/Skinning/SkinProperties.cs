/*
 * Builds, once at type initialisation, the catalogue of every skin property id that is valid. Each
 * id combines one mode, one family, one role and, for some families, variant flags. The catalogue
 * feeds the `All` and `InMode` lists and the `IsValid` lookup. Mask accessors split an id into its
 * parts, and the `With*` methods replace one part. `ToToken` and `TryParse` convert between an id
 * and a dotted text token of the form Mode.Family.Role[.Variant], and `TryParse` accepts only ids
 * that are in the catalogue.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Skinning
{
  public static class SkinProperties
  {
    /// <summary>
    /// Every entry below is generated once per mode, so the catalogue is two halves that differ
    /// only in their mode bits.
    /// </summary>
    private static readonly PropertyId[] Modes =
      { PropertyId.Lit, PropertyId.Dim };

    /// <summary>
    /// Only the plain, hidden and disabled states also have a selected form; tentative objects have
    /// no selected shade.
    /// </summary>
    private static readonly PropertyId[] ShadeVariants = {
      PropertyId.None, PropertyId.Hidden, PropertyId.Disabled,
      PropertyId.Selected, PropertyId.Hidden | PropertyId.Selected,
      PropertyId.Disabled | PropertyId.Selected, PropertyId.Tentative
    };

    private static readonly PropertyId[] ShadeRoles = 
      { PropertyId.Apex, PropertyId.Slab, PropertyId.Edge, PropertyId.Text, PropertyId.Overlay };

    private static readonly PropertyId[] GripVariants =
      { PropertyId.None, PropertyId.Disabled, PropertyId.Tentative };

    private static readonly PropertyId[] GripRoles = 
      { PropertyId.Inner, PropertyId.Outer, PropertyId.Radius };

    /// <summary>
    /// Colour groups for wires; `Data` is a shared group here, while widths and dashes use the
    /// separate kinds in `WireKinds`.
    /// </summary>
    private static readonly PropertyId[] WireColourGroups = {
      PropertyId.Data, PropertyId.Null, PropertyId.Disabled, PropertyId.Tentative
    };

    private static readonly PropertyId[] WireKinds = {
      PropertyId.Null, PropertyId.Item, PropertyId.Twig, PropertyId.Tree,
      PropertyId.Disabled, PropertyId.Tentative
    };

    private static readonly PropertyId[] ShapeRoles =
      { PropertyId.Corners, PropertyId.Thickness, PropertyId.Bar };

    private static readonly PropertyId[] MessagingRoles = 
      { PropertyId.Info, PropertyId.Warning, PropertyId.Error };

    private static readonly PropertyId[] CanvasRoles = {
      PropertyId.Paper, PropertyId.Background, PropertyId.Edge,
      PropertyId.GridThin, PropertyId.GridThick,
      PropertyId.GridColumns, PropertyId.GridRows,
      PropertyId.GridWidth, PropertyId.GridHeight
    };

    private static readonly PropertyId[] IconRoles = 
      { PropertyId.Input, PropertyId.Output, PropertyId.Analysis, PropertyId.Symbolic };

    private static readonly PropertyId[] IconVariants = {
      PropertyId.None, PropertyId.Shine, PropertyId.Light, PropertyId.Dark
    };

    /// <summary>
    /// Sets the order in which variant flags are written into a token, so `Selected|Disabled`
    /// always becomes "Disabled+Selected" whatever the enum order. A variant bit that is missing
    /// from this list would be left out of the token.
    /// </summary>
    private static readonly PropertyId[] VariantOrder = {
      PropertyId.Data, PropertyId.Null, PropertyId.Item, PropertyId.Twig, PropertyId.Tree,
      PropertyId.Hidden, PropertyId.Disabled, PropertyId.Tentative, PropertyId.Selected,
      PropertyId.Shine, PropertyId.Light, PropertyId.Dark
    };

    /// <summary>
    /// Static initialisers run in textual order, so the role arrays above must stay declared before
    /// this field, and this field before `_valid`.
    /// </summary>
    private static readonly PropertyId[] _all = CreateAll();

    private static readonly HashSet<PropertyId> _valid = new HashSet<PropertyId>(_all);

    /// <summary>
    /// Only variants containing the `Disabled` bit get a shade `Overlay` role.
    /// </summary>
    public static bool HasOverlay(PropertyId variant) =>
      (variant & PropertyId.Disabled) != 0;

    /// <summary>
    /// Every wire colour group except `Tentative` also gets a selected colour.
    /// </summary>
    public static bool HasSelection(PropertyId wireGroup) =>
      wireGroup != PropertyId.Tentative;

    /// <summary>
    /// Only list (`Twig`) and tree wires have an inner core, and therefore an `InnerWidth` and a
    /// `CoreDash`.
    /// </summary>
    public static bool HasCore(PropertyId wireKind) =>
      wireKind == PropertyId.Twig || wireKind == PropertyId.Tree;

    public static bool HasDash(PropertyId wireKind) =>
      wireKind == PropertyId.Null
      || wireKind == PropertyId.Disabled
      || wireKind == PropertyId.Tentative;

    /// <summary>
    /// Returns a copy, so callers cannot reorder or overwrite the shared table.
    /// </summary>
    public static PropertyId[] IconColourRoles => (PropertyId[])IconRoles.Clone();

    public static PropertyId[] IconShades => (PropertyId[])IconVariants.Clone();

    /// <summary>
    /// The order of the result follows the loops: within each mode come shape, shade, grips, wire
    /// colours, glow, widths, dashes, messaging, canvas, then icons. For wire colours, for example,
    /// this adds four plain entries and three selected ones.
    /// </summary>
    private static PropertyId[] CreateAll()
    {
      var all = new List<PropertyId>();
      foreach (PropertyId mode in Modes)
      {
        foreach (PropertyId role in ShapeRoles)
          all.Add(mode | PropertyId.Shape | role);

        foreach (PropertyId variant in ShadeVariants)
          foreach (PropertyId role in ShadeRoles)
          {
            if (role == PropertyId.Overlay && !HasOverlay(variant))
              continue;
            all.Add(mode | PropertyId.Shade | role | variant);
          }

        foreach (PropertyId variant in GripVariants)
          foreach (PropertyId role in GripRoles)
            all.Add(mode | PropertyId.Grips | role | variant);

        foreach (PropertyId group in WireColourGroups)
        {
          all.Add(mode | PropertyId.Wires | PropertyId.Colour | group);
          if (HasSelection(group))
            all.Add(mode | PropertyId.Wires | PropertyId.Colour | PropertyId.Selected | group);
        }
        // Glow carries no variant, so `HasVariantPart` is false for it and its token has only
        // three parts.
        all.Add(mode | PropertyId.Wires | PropertyId.Glow);

        foreach (PropertyId kind in WireKinds)
        {
          all.Add(mode | PropertyId.Wires | PropertyId.Width | kind);
          if (HasCore(kind))
            all.Add(mode | PropertyId.Wires | PropertyId.InnerWidth | kind);
        }
        // A second pass over the kinds, so that every dash entry comes after all the width
        // entries.
        foreach (PropertyId kind in WireKinds)
        {
          if (HasDash(kind))
            all.Add(mode | PropertyId.Wires | PropertyId.Dash | kind);
          if (HasCore(kind))
            all.Add(mode | PropertyId.Wires | PropertyId.CoreDash | kind);
        }

        foreach (PropertyId role in MessagingRoles)
          all.Add(mode | PropertyId.Messaging | role);

        foreach (PropertyId role in CanvasRoles)
          all.Add(mode | PropertyId.Canvas | role);

        foreach (PropertyId role in IconRoles)
          foreach (PropertyId variant in IconVariants)
            all.Add(mode | PropertyId.Icons | role | variant);
        all.Add(mode | PropertyId.Icons | PropertyId.Filter);
      }
      return all.ToArray();
    }

    public static PropertyId[] All => (PropertyId[])_all.Clone();

    /// <summary>
    /// This is a linear scan that keeps catalogue order. `mode` is compared exactly, so a value
    /// carrying extra bits matches nothing and gives an empty array.
    /// </summary>
    public static PropertyId[] InMode(PropertyId mode)
    {
      var ids = new List<PropertyId>();
      foreach (PropertyId id in _all)
      {
        if (Mode(id) == mode)
          ids.Add(id);
      }
      return ids.ToArray();
    }

    /// <summary>
    /// True only for ids that `CreateAll` produced, with the variant matching exactly.
    /// </summary>
    public static bool IsValid(PropertyId id) => _valid.Contains(id);

    public static PropertyId Mode(PropertyId id) => id & PropertyId.ModeMask;

    public static PropertyId Family(PropertyId id) => id & PropertyId.FamilyMask;

    public static PropertyId Role(PropertyId id) => id & PropertyId.RoleMask;

    public static PropertyId Variant(PropertyId id) => id & PropertyId.VariantMask;

    /// <summary>
    /// The checks are made in order: any length bit makes the property a number, before dash bits
    /// or the `Filter` role are considered, and anything else is a colour.
    /// </summary>
    public static PropertyType KindOf(PropertyId id)
    {
      if ((id & PropertyId.LengthMask) != 0)
        return PropertyType.Number;
      if ((id & PropertyId.DashMask) != 0)
        return PropertyType.Dash;
      if (Role(id) == PropertyId.Filter)
        return PropertyType.Filter;
      return PropertyType.Colour;
    }

    /// <summary>
    /// Only the mode bits of `mode` are used. The result is not checked, so callers should pass it
    /// to `IsValid`.
    /// </summary>
    public static PropertyId WithMode(PropertyId id, PropertyId mode) =>
      (id & ~PropertyId.ModeMask) | (mode & PropertyId.ModeMask);

    public static PropertyId WithRole(PropertyId id, PropertyId role) =>
      (id & ~PropertyId.RoleMask) | (role & PropertyId.RoleMask);

    public static PropertyId WithVariant(PropertyId id, PropertyId variant) =>
      (id & ~PropertyId.VariantMask) | (variant & PropertyId.VariantMask);

    /// <summary>
    /// Decides whether a token has a fourth, variant part. Shade and grip tokens always have one
    /// (written "Normal" when no flag is set), wire tokens only when a flag is set, and icon tokens
    /// unless the role is `Filter`.
    /// </summary>
    private static bool HasVariantPart(PropertyId id)
    {
      switch (Family(id))
      {
        case PropertyId.Shade:
        case PropertyId.Grips:
          return true;
        case PropertyId.Wires:
          return Variant(id) != PropertyId.None;
        case PropertyId.Icons:
          return Role(id) != PropertyId.Filter;
      }
      return false;
    }

    /// <summary>
    /// For example, `Lit|Shade|Overlay|Disabled|Selected` gives
    /// "Lit.Shade.Overlay.Disabled+Selected", and a grip radius with no flags gives
    /// "Dim.Grips.Radius.Normal".
    /// </summary>
    public static string ToToken(PropertyId id)
    {
      var text = new System.Text.StringBuilder();
      text.Append(Mode(id));
      text.Append('.');
      text.Append(Family(id));
      text.Append('.');
      text.Append(Role(id));
      PropertyId variant = Variant(id);
      if (HasVariantPart(id))
      {
        text.Append('.');
        if (variant == PropertyId.None)
          text.Append("Normal");
        else
        {
          bool first = true;
          foreach (PropertyId bit in VariantOrder)
          {
            if ((variant & bit) == 0)
              continue;
            if (!first)
              text.Append('+');
            text.Append(bit);
            first = false;
          }
        }
      }
      return text.ToString();
    }

    /// <summary>
    /// Names are matched without regard to case. A three-part shade token such as "Lit.Shade.Apex"
    /// parses to the same id as "Lit.Shade.Apex.Normal". A fourth part is rejected when the id
    /// takes none, so "Lit.Wires.Glow.Normal" fails even though its id is valid.
    /// </summary>
    public static bool TryParse(string token, out PropertyId id)
    {
      id = PropertyId.None;
      if (string.IsNullOrWhiteSpace(token))
        return false;

      string[] parts = token.Trim().Split('.');
      if (parts.Length < 3 || parts.Length > 4)
        return false;

      PropertyId mode, family, role;
      if (!TryParseBit(parts[0], PropertyId.ModeMask, out mode)
        || !TryParseBit(parts[1], PropertyId.FamilyMask, out family)
        || !TryParseBit(parts[2], PropertyId.RoleMask, out role))
        return false;

      PropertyId variant = PropertyId.None;
      if (parts.Length == 4 && !parts[3].Equals("Normal", StringComparison.OrdinalIgnoreCase))
      {
        foreach (string piece in parts[3].Split('+'))
        {
          PropertyId bit;
          if (!TryParseBit(piece, PropertyId.VariantMask, out bit))
            return false;
          variant |= bit;
        }
      }

      PropertyId result = mode | family | role | variant;
      if (!IsValid(result))
        return false;
      if (parts.Length == 4 && !HasVariantPart(result))
        return false;

      id = result;
      return true;
    }

    /// <summary>
    /// `Enum.TryParse` also accepts numeric strings and comma-joined names, so the check below
    /// insists on a single nonzero bit inside `mask`. For example, a value of 12 fails because 12
    /// &amp; 11 = 8.
    /// </summary>
    private static bool TryParseBit(string name, PropertyId mask, out PropertyId bit)
    {
      bit = PropertyId.None;
      name = name.Trim();
      if (name.Length == 0)
        return false;

      PropertyId parsed;
      if (!Enum.TryParse(name, true, out parsed))
        return false;

      if (parsed == PropertyId.None
        || (parsed & mask) != parsed
        || ((ulong)parsed & ((ulong)parsed - 1)) != 0)
        return false;

      bit = parsed;
      return true;
    }
  }
}
