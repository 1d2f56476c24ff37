/*
 * Tells the host how to handle Guid values. Copy returns the value itself, and Same and Sort use
 * the Guid's own equality and ordering. Parsing goes through the shared interpreter, and output
 * uses the standard Guid text.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using static Grasshopper2.UI.Icon.StandardIcons;
using static Grasshopper2.Prose;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Types.Assistants;

/// <summary>
/// Defines the behaviour of <see cref="Guid"/>.
/// </summary>
public sealed class GuidTypeAssistant : TypeAssistant<Guid>
{
  /// <summary>
  /// Creates a new instance.
  /// </summary>
  public GuidTypeAssistant() : base("identifier") { }

  /// <inheritdoc/>
  public override IIcon Icon { get; } = StandardIcons.Parameters.Guid;

  /// <inheritdoc/>
  public override Guid Copy(Guid instance) => instance;

  /// <inheritdoc/>
  public override string DescribePrimary(Pear<Guid> pear) => pear.Item.ToGrasshopperString();

  /// <inheritdoc/>
  public override string Format(Guid instance) => instance.ToString();

  /// <inheritdoc/>
  public override Result<Guid> Parse(string constructor, string text, Pear<Guid>? existing) =>
    Interpret.Guid(Fragments.Create(text));

  /// <inheritdoc/>
  public override IEnumerable<string> Constructors
  {
    get
    {
      // Text starting with any of these three names is treated as an identifier and goes to Parse.
      yield return "id";
      yield return "guid";
      yield return "uuid";
    }
  }

  /// <inheritdoc/>
  public override bool Same(Guid a, Guid b) => a == b;

  /// <inheritdoc/>
  public override int Sort(Guid a, Guid b) => a.CompareTo(b);

  /// <inheritdoc/>
  public override Text Text(Guid instance) => "id:" + instance;
}
