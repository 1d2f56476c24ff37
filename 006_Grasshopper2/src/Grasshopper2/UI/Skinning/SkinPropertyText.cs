/*
 * Turns skin property ids into English text for display: a full title, separate family, role and
 * variant titles for grouping, a description sentence, and labels for numeric values. Each public
 * method splits the id with the `SkinProperties` accessors, switches on the family and then on the
 * role, and joins phrases from the private helpers. The helpers return lower-case phrases, and
 * `Capitalise` turns them into title case. An id that no case handles falls back to its token in
 * `Title`, and to an empty string in `FamilyTitle`, `VariantTitle` and `Description`.
 */
using System;
using System.Globalization;
using System.Text;

namespace Grasshopper2.UI.Skinning
{
  public static class SkinPropertyText
  {
    /// <summary>
    /// For example, a disabled, selected shade overlay gives "Disabled, Selected Overlay", and a
    /// list wire width gives "List Wire Width".
    /// </summary>
    public static string Title(PropertyId id)
    {
      PropertyId role = SkinProperties.Role(id);
      PropertyId variant = SkinProperties.Variant(id);

      switch (SkinProperties.Family(id))
      {
        case PropertyId.Shape:
          switch (role)
          {
            case PropertyId.Corners: return "Corner Radius";
            case PropertyId.Thickness: return "Slab Thickness";
            case PropertyId.Bar: return "Message Bar Height";
          }
          // A shape role not listed above falls through to the token fallback at the end.
          break;

        case PropertyId.Shade:
          return Capitalise(StatePhrase(variant)) + " " + ShadeRoleName(role);

        case PropertyId.Grips:
          return Capitalise(StatePhrase(variant)) + " Grip " + GripRoleName(role);

        case PropertyId.Wires:
          if (role == PropertyId.Glow)
            return "Wire Glow";
          // The selected flag is dropped from the kind phrase and shown in the role name instead,
          // so a selected data-wire colour reads "Data Wire Selected Colour".
          return Capitalise(WireKindPhrase(variant)) + " Wire " + WireRoleName(variant, role);

        case PropertyId.Messaging:
          return Capitalise(MessagePhrase(role)) + " Message Colour";

        case PropertyId.Canvas:
          switch (role)
          {
            case PropertyId.Paper: return "Paper Colour";
            case PropertyId.Background: return "Background Colour";
            case PropertyId.Edge: return "Paper Edge Colour";
            case PropertyId.GridThin: return "Minor Grid Colour";
            case PropertyId.GridThick: return "Major Grid Colour";
            case PropertyId.GridColumns: return "Major Grid Columns";
            case PropertyId.GridRows: return "Major Grid Rows";
            case PropertyId.GridWidth: return "Grid Cell Width";
            case PropertyId.GridHeight: return "Grid Cell Height";
          }
          break;

        case PropertyId.Icons:
          if (role == PropertyId.Filter)
            return "Icon Filter";
          // For example, input with `Shine` gives "Shine Input Icon Colour", and input with no
          // variant gives "Normal Input Icon Colour".
          return Capitalise(IconShadePhrase(variant)) + " " + IconRoleName(role) + " Icon Colour";
      }

      return SkinProperties.ToToken(id);
    }

    public static string FamilyTitle(PropertyId id)
    {
      switch (SkinProperties.Family(id))
      {
        case PropertyId.Shape: return "Shape";
        case PropertyId.Shade: return "Shades";
        case PropertyId.Grips: return "Grips";
        case PropertyId.Wires: return "Wires";
        case PropertyId.Messaging: return "Messaging";
        case PropertyId.Canvas: return "Canvas";
        case PropertyId.Icons: return "Icons";
      }
      return string.Empty;
    }

    /// <summary>
    /// Removes the variant from the title so that ids differing only in state share one heading.
    /// The wire selected marker is kept because it lives in the role name. Families with no variant
    /// part return the full `Title`.
    /// </summary>
    public static string RoleTitle(PropertyId id)
    {
      PropertyId role = SkinProperties.Role(id);
      PropertyId variant = SkinProperties.Variant(id);

      switch (SkinProperties.Family(id))
      {
        case PropertyId.Wires:
          return "Wire " + WireRoleName(variant, role);
        case PropertyId.Shade:
          return ShadeRoleName(role);
        case PropertyId.Grips:
          return "Grip " + GripRoleName(role);
        case PropertyId.Icons:
          return role == PropertyId.Filter
            ? Title(id)
            : IconRoleName(role) + " Icon Colour";
      }
      return Title(id);
    }

    /// <summary>
    /// Wire glow has no variant and so gets an empty string here, while shades and grips with no
    /// flags read "Normal".
    /// </summary>
    public static string VariantTitle(PropertyId id)
    {
      PropertyId variant = SkinProperties.Variant(id);
      switch (SkinProperties.Family(id))
      {
        case PropertyId.Shade:
        case PropertyId.Grips:
          return Capitalise(StatePhrase(variant));
        case PropertyId.Wires:
          return variant == PropertyId.None ? string.Empty : Capitalise(WireKindPhrase(variant));
        case PropertyId.Icons:
          return SkinProperties.Role(id) == PropertyId.Filter
            ? string.Empty
            : Capitalise(IconShadePhrase(variant));
      }
      return string.Empty;
    }

    /// <summary>
    /// Values of grid periods are rounded with `Math.Round`'s default to-even rule (for example 2.5
    /// gives 2 and -0.5 gives 0). Negative periods and zero are then shown as letters instead of
    /// numbers. Other values are shown with at most one decimal place, so 1.0 gives "1" and 1.26
    /// gives "1.3".
    /// </summary>
    public static string NumberLabel(PropertyId id, double value)
    {
      if (IsGridPeriod(id))
      {
        int period = (int)Math.Round(value);
        if (period <= -1)
          return "W";
        if (period == 0)
          return "S";
        return period.ToString(CultureInfo.InvariantCulture);
      }
      return value.ToString("0.#", CultureInfo.InvariantCulture);
    }

    public static bool IsGridPeriod(PropertyId id)
    {
      PropertyId role = SkinProperties.Role(id);
      return role == PropertyId.GridColumns || role == PropertyId.GridRows;
    }

    /// <summary>
    /// Shades and grips share `ObjectsPhrase` as the subject of the sentence and wires use
    /// `WiresPhrase`. A role that is not handled returns an empty string, not the token.
    /// </summary>
    public static string Description(PropertyId id)
    {
      PropertyId role = SkinProperties.Role(id);
      PropertyId variant = SkinProperties.Variant(id);

      switch (SkinProperties.Family(id))
      {
        case PropertyId.Shape:
          switch (role)
          {
            case PropertyId.Corners:
              return "Controls the corner radius of every capsule.";
            case PropertyId.Thickness:
              return "Controls the height of the slab below the front face of every capsule.";
            case PropertyId.Bar:
              return "Controls the height of the message bar along the top of a capsule.";
          }
          break;

        case PropertyId.Shade:
        {
          string subject = ObjectsPhrase(variant);
          switch (role)
          {
            case PropertyId.Apex:
              return "Controls the front face colour of " + subject + ".";
            case PropertyId.Slab:
              return "Controls the colour of the slab below the front face of " + subject + ".";
            case PropertyId.Edge:
              return "Controls the edge colour of " + subject + ".";
            case PropertyId.Text:
              return "Controls the text colour of " + subject + ".";
            case PropertyId.Overlay:
              return "Controls the translucent overlay painted across " + subject + ".";
          }
          break;
        }

        case PropertyId.Grips:
        {
          string subject = ObjectsPhrase(variant);
          switch (role)
          {
            case PropertyId.Inner:
              return "Controls the disc colour of the grips on " + subject + ".";
            case PropertyId.Outer:
              return "Controls the ring colour of the grips on " + subject + ".";
            case PropertyId.Radius:
              return "Controls the radius of the grips on " + subject
                + ". The ring grows with the radius, two pixels at radius four; zero hides the grips.";
          }
          break;
        }

        case PropertyId.Wires:
        {
          string subject = WiresPhrase(variant);
          // Tests the `Selected` flag only, so the rest of the variant still goes into the subject
          // phrase.
          bool selected = variant.HasFlag(PropertyId.Selected);
          switch (role)
          {
            case PropertyId.Colour:
              return selected
                ? "Controls the colour of " + subject + " that are selected."
                : "Controls the colour of " + subject + ".";
            case PropertyId.Glow:
              return "Controls the glow drawn behind selected wires of every kind.";
            case PropertyId.Width:
              return "Controls the thickness of " + subject + ".";
            case PropertyId.InnerWidth:
              return "Controls the thickness of the lighter core stroke of " + subject
                + ". Zero removes the core.";
            case PropertyId.Dash:
              return "Controls the dash pattern of " + subject
                + ", as dash and gap lengths in multiples of the wire width. Solid draws an unbroken wire.";
            case PropertyId.CoreDash:
              return "Controls the dash pattern of the lighter core stroke of " + subject
                + ", as dash and gap lengths in multiples of the core width. Solid draws an unbroken core.";
          }
          break;
        }

        case PropertyId.Messaging:
          return "Controls the message bar colour for " + MessagePhrase(role) + " messages.";

        case PropertyId.Canvas:
          switch (role)
          {
            case PropertyId.Paper:
              return "Controls the colour of the paper that objects are drawn on.";
            case PropertyId.Background:
              return "Controls the colour of the area outside the paper.";
            case PropertyId.Edge:
              return "Controls the outline colour of the paper.";
            case PropertyId.GridThick:
              return "Controls the colour of the major grid lines on the paper.";
            case PropertyId.GridThin:
              return "Controls the colour of the minor grid lines on the paper.";
            case PropertyId.GridColumns:
              return "Controls which vertical grid lines are drawn in the major colour: every n-th line, all of them when Strong, none when Weak.";
            case PropertyId.GridRows:
              return "Controls which horizontal grid lines are drawn in the major colour: every n-th line, all of them when Strong, none when Weak.";
            case PropertyId.GridWidth:
              return "Controls the horizontal spacing of the grid lines on the paper.";
            case PropertyId.GridHeight:
              return "Controls the vertical spacing of the grid lines on the paper.";
          }
          break;

        case PropertyId.Icons:
          if (role == PropertyId.Filter)
            return "Controls the modifiers every icon colour passes through as it is drawn, after the palette has been applied.";
          // For example, "Controls the shine shade of the input colour in icons."
          return "Controls the " + IconShadePhrase(variant) + " shade of the "
            + IconRolePhrase(role) + " colour in icons.";
      }
      return string.Empty;
    }

    /// <summary>
    /// The variant must equal one flag exactly; no variant, or any combination of flags, reads
    /// "normal".
    /// </summary>
    private static string IconShadePhrase(PropertyId variant)
    {
      if (variant == PropertyId.Shine) return "shine";
      if (variant == PropertyId.Light) return "light";
      if (variant == PropertyId.Dark) return "dark";
      return "normal";
    }

    private static string IconRoleName(PropertyId role) =>
      role.ToString();

    private static string IconRolePhrase(PropertyId role)
    {
      if (role == PropertyId.Input) return "input";
      if (role == PropertyId.Output) return "output";
      if (role == PropertyId.Analysis) return "analysis";
      if (role == PropertyId.Symbolic) return "symbolic";
      // Any other role falls back to its lower-cased enum name.
      return role.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// Removes `Selected` before naming the state and then appends it, so `Hidden|Selected` gives
    /// "hidden, selected". An unexpected state falls back to its lower-cased enum name.
    /// </summary>
    private static string StatePhrase(PropertyId variant)
    {
      bool selected = variant.HasFlag(PropertyId.Selected);
      PropertyId state = variant & ~PropertyId.Selected;
      string phrase;
      switch (state)
      {
        case PropertyId.None: phrase = "normal"; break;
        case PropertyId.Hidden: phrase = "hidden"; break;
        case PropertyId.Disabled: phrase = "disabled"; break;
        case PropertyId.Tentative: phrase = "tentative"; break;
        default: phrase = state.ToString().ToLowerInvariant(); break;
      }
      return selected ? phrase + ", selected" : phrase;
    }

    /// <summary>
    /// Tentative objects are described the same way whether or not they are selected, and any
    /// unknown state becomes just "objects".
    /// </summary>
    private static string ObjectsPhrase(PropertyId variant)
    {
      bool selected = variant.HasFlag(PropertyId.Selected);
      PropertyId state = variant & ~PropertyId.Selected;
      switch (state)
      {
        case PropertyId.None:
          return selected ? "selected objects" : "normal, unselected objects";
        case PropertyId.Hidden:
          return selected ? "selected objects whose preview is hidden" : "objects whose preview is hidden";
        case PropertyId.Disabled:
          return selected ? "selected, disabled objects" : "disabled objects";
        case PropertyId.Tentative:
          return "objects that are still being placed";
        default:
          return "objects";
      }
    }

    /// <summary>
    /// `Selected` is removed first, so a selected colour group is still named by its kind; `Twig`
    /// is shown to users as "list".
    /// </summary>
    private static string WireKindPhrase(PropertyId variant)
    {
      PropertyId kind = variant & ~PropertyId.Selected;
      switch (kind)
      {
        case PropertyId.Null: return "empty";
        case PropertyId.Item: return "item";
        case PropertyId.Twig: return "list";
        case PropertyId.Tree: return "tree";
        case PropertyId.Disabled: return "disabled";
        case PropertyId.Tentative: return "tentative";
        case PropertyId.Data: return "data";
        default: return kind.ToString().ToLowerInvariant();
      }
    }

    /// <summary>
    /// The `Data` colour group covers all three data-carrying kinds, so it is spelled out as "item,
    /// list and tree wires".
    /// </summary>
    private static string WiresPhrase(PropertyId variant)
    {
      PropertyId kind = variant & ~PropertyId.Selected;
      if (kind == PropertyId.Tentative)
        return "the tentative wire";
      if (kind == PropertyId.Data)
        return "item, list and tree wires";
      return WireKindPhrase(variant) + " wires";
    }

    /// <summary>
    /// Only the colour role reflects the `Selected` flag; this keeps the selected and plain colours
    /// apart in `RoleTitle`, which shows no variant.
    /// </summary>
    private static string WireRoleName(PropertyId variant, PropertyId role)
    {
      switch (role)
      {
        case PropertyId.Colour:
          return (variant & PropertyId.Selected) != PropertyId.None ? "Selected Colour" : "Colour";
        case PropertyId.Glow: return "Glow";
        case PropertyId.Width: return "Width";
        case PropertyId.InnerWidth: return "Core Width";
        case PropertyId.Dash: return "Dash";
        case PropertyId.CoreDash: return "Core Dash";
        default: return role.ToString();
      }
    }

    private static string ShadeRoleName(PropertyId role) =>
      role.ToString();

    /// <summary>
    /// The internal inner and outer roles are shown as "Disc" and "Ring".
    /// </summary>
    private static string GripRoleName(PropertyId role)
    {
      switch (role)
      {
        case PropertyId.Inner: return "Disc";
        case PropertyId.Outer: return "Ring";
        case PropertyId.Radius: return "Radius";
        default: return role.ToString();
      }
    }

    private static string MessagePhrase(PropertyId role)
    {
      if (role == PropertyId.Info) return "information";
      if (role == PropertyId.Warning) return "warning";
      if (role == PropertyId.Error) return "error";
      return role.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// Upper-cases the first character and every character that follows a space, and leaves all
    /// other characters as they are. Null or empty text is returned unchanged.
    /// </summary>
    private static string Capitalise(string text)
    {
      if (string.IsNullOrEmpty(text))
        return text;
      StringBuilder builder = new StringBuilder(text);
      builder[0] = char.ToUpperInvariant(builder[0]);
      for (int i = 1; i < builder.Length; i++)
      {
        if (builder[i - 1] == ' ')
          builder[i] = char.ToUpperInvariant(builder[i]);
      }
      return builder.ToString();
    }
  }
}
