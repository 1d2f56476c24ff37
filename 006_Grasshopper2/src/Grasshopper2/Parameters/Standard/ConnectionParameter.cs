using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;
using _SolutionData = Grasshopper2.Doc.SolutionData;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Standard parameter for connection values.
  /// </summary>
  [IoId("00000000-804f-4b0a-8345-521c4aeb008f")]
  [Author("ObleDor")]
  public class ConnectionParameter : Parameter<Guid>
  {
    /// <summary>
    /// Initializes a new <see cref="ConnectionParameter"/> with default settings.
    /// </summary>
    public ConnectionParameter()
      : base(new Nomen(StandardNames.Connection, "Wire connection. A topological connection between two parameters. A connection is strictly used to specify relationships between Grasshopper objects, it does not ferry any actual data.", StandardCategories.Params, StandardCategories.Data, 0, Rank.Hidden), Access.Tree)
    { }

    /// <summary>
    /// Initializes a new <see cref="ConnectionParameter"/> with a specified name and access.
    /// </summary>
    /// <param name="nomen">Instance naming parameters.</param>
    /// <param name="access">Value collection type.</param>
    public ConnectionParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    { }

    /// <summary>
    /// Initializes a new <see cref="ConnectionParameter"/> with a specified name and access.
    /// </summary>
    public ConnectionParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionParameter"/> class with the information located in a specified reader.
    /// </summary>
    /// <param name="reader">Reader object containing construction information.</param>
    public ConnectionParameter(IReader reader)
      : base(reader)
    {
      // Files written without a DoCollect entry load with DoCollect off.
      if (reader.HasItem("DoCollect"))
        DoCollect = reader.Boolean("DoCollect");
      else
        DoCollect = false;
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      // DoCollect is always written, so a store and read round trip restores it.
      writer.Boolean("DoCollect", DoCollect);
    }

    #region framework

    /// <summary>
    /// Gets or sets whether this parameter collects data from its sources.
    /// </summary>
    public bool DoCollect { get; set; }

    /// <inheritdoc/>
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      // When DoCollect is off, source data is ignored and an empty result is passed on. The output
      // is still built in ProcessResult.
      if (DoCollect)
        return base.CollectFromSources(solution, stack, inputs);
      else
        return _SolutionData.Empty(solution.Id);
    }

    /// <inheritdoc/>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // The output holds the ids of the inputs, not the data they carry. Any intermediate result
      // is ignored.
      var ids = new List<Guid>(Inputs.Count);
      var document = solution.Document;
      if (document is not null)
      {
        // Only inputs still found in the document are kept, in forward order, so stale ids are
        // dropped. Without a document the list stays empty.
        foreach (var id in Inputs.Forwards)
        {
          if (document.Objects.Find(id) is not null)
            ids.Add(id);
        }
      }
      var tree = Tree<Guid>.Empty;
      // All ids go into one branch at Path.Zero.
      tree = tree.Add(Path.Zero, ids);
      // No compute time is reported for this result.
      return _SolutionData.FromData(solution.Id, TimeSpan.Zero, tree);
    }

    /// <inheritdoc/>
    protected override IIcon IconInternal => StandardIcons.Parameters.Connection;

    /// <inheritdoc/>
    public override void AppendToInputPanel(InputPanel panel)
    {
      // Only the user name input appears in the panel.
      AppendUserNameInput(panel);
    }
    #endregion
  }
}
