using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using Grasshopper2.Collections;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Data.Meta.Summary
{
  /// <summary>
  /// A relatively simple but allocation intensive summary object that can indicate
  /// for a specific piece of a set of values that there are differences between 0 (no
  /// data), 1 (single value not issuing a warning), 2 (multiple values issuing a warning).
  /// </summary>
  internal sealed class TextualSummaryEntry : SummaryEntry
  {
    #region constructors

    /// <summary>
    /// Holds the distinct values absorbed so far; Count reports its size.
    /// </summary>
    internal readonly ValenceSet<string> _data = new ValenceSet<string>();

    public TextualSummaryEntry(MetaName name, Guid objectId, string text) : base(name, null, null)
    {
      IncludeObjectId(objectId);
      IncludeMetaType(MetaType.Text);
      _data.Add(text);
    }

    internal TextualSummaryEntry(
      MetaName name,
      IEnumerable<Guid> objectIds,
      IEnumerable<MetaType> metaTypes)
      : base(name, objectIds, metaTypes)
    {
    }
    #endregion

    #region public properties
    /// <inheritdoc/>
    public override int Count => _data.Count;
    #endregion

    #region public and internal methods

    /// <inheritdoc/>
    public override ISummaryEntry Absorb(Guid objectId, MetaValue value)
    {
      switch (value.Type)
      {
        // An empty value only records the object, adding no text and no meta type.
        case MetaType.None:
          IncludeObjectId(objectId);
          return this;
        // Text is stored as is, without adding a meta type, since the constructor already includes
        // Text.
        case MetaType.Text:
          IncludeObjectId(objectId);
          _data.Add((string)value.InternalData);
          return this;
        // Other types are turned to text through their assistant and their type is recorded
        // alongside Text.
        default:
          IncludeObjectId(objectId);
          IncludeMetaType(value.Type);
          string text = value.Assistant.ToStringWithFallback(Garden.Pear<object>(value.InternalData, null));
          _data.Add(text);
          return this;
      }
    }

    /// <summary>
    /// Add a text value, unless it is null or whitespace.
    /// </summary>
    public void Absorb(string text)
    {
      // Unlike the MetaValue overload, blank text is dropped here without recording any object.
      if (string.IsNullOrWhiteSpace(text))
        return;
      _data.Add(text);
    }

    /// <inheritdoc/>
    public override ISummaryEntryDisplay EmitDisplay()
    {
      return new TextualSummaryDisplay(this);
    }
    #endregion
  }
}
