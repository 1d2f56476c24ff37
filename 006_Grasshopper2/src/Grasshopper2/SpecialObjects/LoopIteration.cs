using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// Represents an inner loop iteration parameter.
  /// </summary>
  [Author("ObleDor"), IoId("00000000-37ce-4463-9f48-e2b69db4c486")]
  public sealed class LoopIteration : Parameter<int>
  {
    private int _iteration;

    #region constructors

    /// <summary>
    /// Creates a new instance of this special object.
    /// </summary>
    public LoopIteration() : base(new Nomen("Loop Iteration",
      "Query the loop iteration. Place this object inside a looping cluster to get access to the current iteration index.",
      "Params", "Util", 10, Rank.Obscure), Access.Tree)
    {
      // Missing input is allowed because this parameter has no inlet and gets nothing from
      // upstream.
      Requirement = Requirement.MayBeMissing;
      // Starts at -1, the value that means no looping context, until a loop sets a real iteration.
      Iteration = -1;
      // Seeds one -1 value so that a freshly placed object already holds the out-of-loop value.
      Set(new[] { -1 });
    }

    /// <summary>
    /// Creates a <see cref="LoopIteration"/> instance from an <see cref="IReader"/> object.
    /// </summary>
    public LoopIteration(IReader reader) : base(reader)
    {
      // Persisted data is read by the base; the iteration itself is never stored, so a loaded
      // object starts outside any loop.
      Requirement = Requirement.MayBeMissing;
      Iteration = -1;
    }

    #endregion

    #region protected and internal methods

    /// <summary>
    /// Creates the best available attributes for this object.
    /// </summary>
    /// <remarks>Implementers should override and return their own attribute types.</remarks>
    protected override IAttributes CreateAttributes() => new LoopIterationAttributes(this);

    /// <inheritdoc cref="Parameter.PickOneItem"/>
    protected override IPear PickOneItem() => null; // Won't be shown.

    /// <inheritdoc cref="Parameter.PickManyItems"/>
    protected override ITree PickManyItems() => null;

    #endregion

    #region Special Objects

    /// <inheritdoc cref="Parameter.EditPersistentValues"/>
    public override void EditPersistentValues(bool preferPick, bool preferEdit)
    {
      //Do nothing, this parameter has no editable values.
    }

    /// <inheritdoc cref="Parameter.AppendToInputPanel"/>
    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);
    }

    #endregion

    #region Utility

    /// <summary>
    /// Set by the looping machinery for each pass; any value below -1 is clamped to -1 when solved.
    /// </summary>
    internal int Iteration
    {
      get => _iteration;
      set => _iteration = value;
    }

    #endregion

    #region solving

    /// <inheritdoc cref="Parameter.ComputeInternal" />
    protected override SolutionData ComputeInternal(Solution solution, CallStack stack)
    {
      //If the solve steering has not been started, set to -1
      var local = Math.Max(Iteration, -1);

      //Single branched tree
      var tree = Garden.TreeFromList(new[] { local });
      // Zero duration is recorded because producing one integer costs nothing worth timing.
      var data = SolutionData.FromData(solution.Id, TimeSpan.FromMilliseconds(0), tree);

      //Attach message if this parameter is outside of looping context
      if (local < 0)
      {
        data.AddMessage(Message.Warning("No Looping Context", "This object only contains meaningful integers while it's part of a looping cluster."));
      }

      return data;
    }

    #endregion
  }

  /// <summary>
  /// Represents an object that can help build attributes for loop iteration parameters.
  /// </summary>
  internal sealed class LoopIterationAttributes : FloatingParameterAttributes
  {

    #region constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="LoopIterationAttributes"/> class.
    /// </summary>
    /// <param name="owner">The owner of these attributes.</param>
    public LoopIterationAttributes(LoopIteration owner) : base(owner)
    {
      //Do nothing
    }

    #endregion

    #region protected and internal methods

    /// <inheritdoc cref="FloatingParameterAttributes.HasInlet"/>
    public override bool HasInlet => false;

    #endregion
  }
}
