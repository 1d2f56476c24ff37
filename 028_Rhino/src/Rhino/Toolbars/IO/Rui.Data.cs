/*
 * Defines the icon and text types used by toolbar nodes. BitmapIcon wraps a ready-made bitmap,
 * SvgIcon keeps SVG text behind a lazily created bitmap, and EmptyIcon stands for no image. All
 * three implement IMacroIcon and have no children. Bitmap and SVG icons take their parent from a
 * ToolbarMacro or ToolbarItem constructor argument. LocaleText stores one string per supported
 * locale and resolves a request with a fallback to US English; every icon carries one as its Name.
 */
using Rhino.Toolbars.IO.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Rhino.Toolbars.IO {
  /// <summary>
  /// Icon backed by an existing bitmap. The two public constructors differ only in the static type
  /// of the parent, and both lead to the private constructor that takes an IToolbarNode parent.
  /// </summary>
  internal class BitmapIcon : IMacroIcon
  {
    public Guid Id { get; set; }

    Eto.Drawing.Bitmap Image { get; }

    public IReadOnlyCollection<IToolbarNode> Children { get; }

    public Eto.Drawing.Bitmap GetImage() => Image;

    public BitmapIcon(ToolbarMacro parent, Eto.Drawing.Bitmap image)
      : this((IToolbarNode)parent, image) { }
    public BitmapIcon(Structures.ToolbarItem parent, Eto.Drawing.Bitmap image)
      : this((IToolbarNode)parent, image) { }

    /// <summary>
    /// Chains to the image-only constructor, which sets Parent to null, and then overwrites Parent.
    /// An icon built this way therefore ends up with the given parent.
    /// </summary>
    BitmapIcon(IToolbarNode parent, Eto.Drawing.Bitmap image) : this(image) {
      Parent = parent;
    }

    public LocaleText Name { get; set; } = LocaleText.Default;
    public IToolbarNode? Parent { get; set; } = new NonExistantNode();

    /// <summary>
    /// Every constructor path reaches this one. It sets Parent to null, so an icon made from an
    /// image alone, as in ReturnCopy, has no parent.
    /// </summary>
    BitmapIcon(Eto.Drawing.Bitmap image) {
      Parent = null;
      Image = image;

      Children = new List<IToolbarNode>().AsReadOnly();
    }

    /// <summary>
    /// Copies only the image reference and the Id. The copy gets a fresh default Name and a null
    /// Parent. recursive has no effect because the icon has no children.
    /// </summary>
    public IToolbarNode ReturnCopy(bool recursive) {
      return new BitmapIcon(GetImage()) { Id = Id };
    }
  }
  /// <summary>
  /// Icon with no image: Id is Guid.Empty, GetImage returns null, and Modified always reads false
  /// and ignores writes. The explicit parameterless constructor makes new EmptyIcon() run the
  /// initializers. default(EmptyIcon) skips them and leaves Name, Parent and Children null.
  /// </summary>
  internal record struct EmptyIcon : IMacroIcon {
    public Guid Id => Guid.Empty;

    public LocaleText Name { get; set; } = LocaleText.Default;
    public IToolbarNode? Parent { get; set; } = new NonExistantNode();
    public bool Modified { get => false; set { } }

    public IReadOnlyCollection<IToolbarNode> Children { get; } = new List<IToolbarNode>().AsReadOnly();

    public Eto.Drawing.Bitmap? GetImage() => null;

    public EmptyIcon() { }

    /// <summary>
    /// The copy is a new value with its own Name, Parent and Children objects, none shared with the
    /// original.
    /// </summary>
    public IToolbarNode ReturnCopy(bool recursive) => new EmptyIcon();
  }
  /// <summary>
  /// Per-locale strings: at most one entry per locale, only for locales that ValidLocale accepts,
  /// and never a null or empty string. As a record, its equality compares the Texts dictionary by
  /// reference. Two instances with equal contents, such as a ReturnCopy result and its source, are
  /// therefore not equal.
  /// </summary>
  internal record LocaleText : IEnumerable<KeyValuePair<Locale, string>> {
    Dictionary<Locale, string> Texts { get; set; } = new Dictionary<Locale, string>();

    /// <summary>
    /// Default and Empty each build a new instance on every read, so text added to one never
    /// appears in another.
    /// </summary>
    public static LocaleText Default => new LocaleText();

    public LocaleText() {}
    /// <summary>
    /// A null or empty text leaves the instance empty, because TryAddLocale rejects it.
    /// </summary>
    public LocaleText(string? text) {
      TryAddLocale(Locale.English_US, text);
    }

    public static LocaleText Empty => new LocaleText();

    /// <summary>
    /// Tries the requested locale, then US English, then returns an empty string. Example: with
    /// only German "Datei" stored, GetText(Locale.German) returns "Datei" and
    /// GetText(Locale.French) returns "".
    /// </summary>
    public string? GetText(Locale locale = Locale.English_US) {
      if (Texts.TryGetValue(locale, out string? text)) {
        return text;
      }

      if (Texts.TryGetValue(Locale.English_US, out string? defaultText)) {
        return defaultText;
      }
      return string.Empty;
    }

    /// <summary>
    /// Rejects, in this order, an unsupported locale, a null or empty value, and a locale already
    /// present. The first value added for a locale is kept, and later attempts return false.
    /// </summary>
    public bool TryAddLocale(Locale locale, string? value) {
      if (!ValidLocale(locale)) { return false; }
      if (string.IsNullOrEmpty(value)) {  return false;}
      if (Texts.ContainsKey(locale)) { return false; }
      Texts.Add(locale, value!);
      return true;
    }

    /// <summary>
    /// Builds a new dictionary through TryAddLocale. Every stored entry has already passed those
    /// checks, so all of them are copied.
    /// </summary>
    public LocaleText ReturnCopy() {
      var result = new LocaleText();
      foreach (var text in Texts) {
        result.TryAddLocale(text.Key, text.Value);
      }
      return result;
    }

    /// <summary>
    /// Accepts exactly the thirteen locales listed; any other Locale value is rejected.
    /// </summary>
    bool ValidLocale(Locale locale) {
      return locale switch {
        Locale.Chinese_Taiwan or
        Locale.Czech or
        Locale.German or
        Locale.English_US or
        Locale.Spanish or
        Locale.French or
        Locale.Italian or
        Locale.Japanese or
        Locale.Korean or
        Locale.Polish or
        Locale.Russian or
        Locale.Chinese or
        Locale.Portugese_Portugal => true,
        _ => false
      };
    }

    /// <summary>
    /// Unlike GetText, this falls back to the first stored value in dictionary enumeration order
    /// when US English is absent. When nothing is stored it returns the literal "Empty" rather than
    /// an empty string.
    /// </summary>
    public override string ToString() {
      if (Texts.TryGetValue(Locale.English_US, out string? text)) {
        return text;
      }
      else if (Texts.Count > 0) {
        return Texts.Values.FirstOrDefault() ?? string.Empty;
      }
      return "Empty";
    }

    public bool IsEmpty() => Texts.Count == 0;

    public IEnumerator<KeyValuePair<Locale, string>> GetEnumerator() {
      return Texts.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return Texts.GetEnumerator();
    }

    /// <summary>
    /// Lets a plain string be used wherever a LocaleText is expected; the string becomes the US
    /// English entry.
    /// </summary>
    public static implicit operator LocaleText(string text) {
      return new LocaleText(text);
    }

  }
  /// <summary>
  /// Icon defined by SVG text. Id has no setter and is initialized to default, so it is always the
  /// empty Guid.
  /// </summary>
  internal record SvgIcon : IMacroIcon
  {
    public Guid Id { get; } = default;

    Lazy<Eto.Drawing.Bitmap?> Image { get; } = new Lazy<Eto.Drawing.Bitmap?>();
    public string Svg { get; }

    public Eto.Drawing.Bitmap? GetImage() => Image?.Value;

    public LocaleText Name { get; set; } = LocaleText.Default;
    public IToolbarNode? Parent { get; set; } = new NonExistantNode();
    public IReadOnlyCollection<IToolbarNode> Children { get; }

    public SvgIcon(ToolbarMacro parent, string svg) : this((IToolbarNode)parent, svg) { }
    public SvgIcon(Structures.ToolbarItem parent, string svg) : this((IToolbarNode)parent, svg) { }

    /// <summary>
    /// Runs the string constructor first, which sets Svg and Children, and then sets Parent. The
    /// second assignment to Svg stores the same value again.
    /// </summary>
    SvgIcon(IToolbarNode parent, string svg) : this(svg) {
      Parent = parent;
      this.Svg = svg;
    }

    /// <summary>
    /// When called directly, this constructor leaves Parent at its NonExistantNode initializer
    /// rather than null.
    /// </summary>
    public SvgIcon(string svg) {
      this.Svg = svg;
      Children = new List<IToolbarNode>().AsReadOnly();
    }

    /// <summary>
    /// Copies only the SVG text. The copy has its own Lazy, a default Name and a NonExistantNode
    /// parent.
    /// </summary>
    public IToolbarNode ReturnCopy(bool recursive) {
      return new SvgIcon(Svg);
    }

    /// <summary>
    /// Compares every member. Image is a Lazy and Children is a read-only list wrapper, and both
    /// are compared by reference. Two icons built separately from the same SVG are therefore not
    /// equal, while a copy made with a with-expression shares both objects.
    /// </summary>
    public virtual bool Equals(SvgIcon? other)
    {
      if (ReferenceEquals(this, other))
        return true;

      return other is not null &&
        EqualityContract == other.EqualityContract &&
        EqualityComparer<Guid>.Default.Equals(Id, other.Id) &&
        EqualityComparer<Lazy<Eto.Drawing.Bitmap?>>.Default.Equals(Image, other.Image) &&
        EqualityComparer<string>.Default.Equals(Svg, other.Svg) &&
        EqualityComparer<LocaleText>.Default.Equals(Name, other.Name) &&
        EqualityComparer<IToolbarNode?>.Default.Equals(Parent, other.Parent) &&
        EqualityComparer<IReadOnlyCollection<IToolbarNode>>.Default.Equals(Children, other.Children);
    }

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      builder.Append("SvgIcon");
      builder.Append(" { ");
      if (PrintMembers(builder))
        builder.Append(' ');
      builder.Append('}');
      return builder.ToString();
    }

    /// <summary>
    /// EnsureSufficientExecutionStack throws InsufficientExecutionStackException instead of
    /// overflowing the stack on deep recursion, which can happen because appending Parent calls its
    /// ToString. Image is left out, so printing never forces the lazy bitmap to be created.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
      RuntimeHelpers.EnsureSufficientExecutionStack();
      builder.Append("Id = ");
      builder.Append((object)Id);
      builder.Append(", Svg = ");
      builder.Append((object)Svg);
      builder.Append(", Name = ");
      builder.Append((object)Name);
      builder.Append(", Parent = ");
      builder.Append((object)Parent);
      builder.Append(", Children = ");
      builder.Append((object)Children);
      return true;
    }

    /// <summary>
    /// Mixes the same members that Equals compares, in the same order and starting from the runtime
    /// type, so equal icons get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
      return (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(Id)) * -1521134295 + EqualityComparer<Lazy<Eto.Drawing.Bitmap?>>.Default.GetHashCode(Image)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Svg)) * -1521134295 + EqualityComparer<LocaleText>.Default.GetHashCode(Name)) * -1521134295 + EqualityComparer<IToolbarNode?>.Default.GetHashCode(Parent)) * -1521134295 + EqualityComparer<IReadOnlyCollection<IToolbarNode>>.Default.GetHashCode(Children);
    }
  }
}
