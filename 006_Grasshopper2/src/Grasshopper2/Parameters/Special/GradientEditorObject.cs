/*
 * Holds a single gradient as parameter data and keeps it in step with a grip-gradient interaction
 * object. Assigning Interaction moves the GradientChanged subscription to the new object and
 * replaces the persistent data with a one-item tree at path zero. It also schedules a delayed
 * expiry, and the change handler repeats the data update and expiry on every edit. Parameter0 and
 * Parameter1 hold the displayed range, and they are stored with the gradient. The nested undo
 * action swaps gradients, so undo and redo run the same step.
 */
using Grasshopper2.Doc;

namespace Grasshopper2.Parameters.Special
{
  using System;
  using GrasshopperIO;
  using Undo;
  using Undo.Actions;
  using Doc;
  using UI;
  using Data;
  using Types.Colour;
  using G = Types.Colour.Gradient;
  using TG = Types.Colour.GripGradient;
  using TGI = Types.Colour.GripGradientInteraction;

  /// <summary>
  /// Gradient editor parameter: produces an editable <see cref="Types.Colour.Gradient"/>.
  /// </summary>
  [IoId("00000000-68A4-4C1A-A559-73F466031EC2")]
  [Author("ObleDor")]
  public sealed class GradientEditorObject : Parameter<G>, ISolutionPriority
  {
    #region --- private fields ---

    /// <summary>
    /// Once the setter has run, this field is not null, because a null value is replaced by the
    /// Matter interaction.
    /// </summary>
    private TGI _interaction;

    #endregion

    #region --- construction ---

    public GradientEditorObject()
      : this("grad", null)
    { }


    public GradientEditorObject(String userName, TG? gradient)
      : base(new Nomen("Gradient Editor",
        "An editor for colour gradients.",
        "Params",
        "Input",
        10,
        Rank.Normal),
        Parameters.Access.Item)
    {
      UserName = userName;
      if (gradient is null)
      {
        gradient = (TG)StandardGradients.Matter;
      }
      gradient = gradient.NormaliseMapping();
      Interaction = gradient.Interaction;
      var domain = gradient.ApparentDomain;
      // The range is widened by 5% of the domain width on each side; for a domain of (0, 10) the
      // span is 0.5, which gives Parameter0 -0.5 and Parameter1 10.5.
      var span = 0.05 * Math.Abs(domain.Item2 - domain.Item1);
      Parameter0 = domain.Item1 - span;
      Parameter1 = domain.Item2 + span;
    }

    protected override IAttributes CreateAttributes()
    {
      return new GradientEditorAttributes(this);
    }

    #endregion

    #region --- io ---

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      AppendUserNameInput(panel);
    }

    ///<summary>The gradient interval lower bound parameter.</summary>
    public Double Parameter0 { get; set; }

    ///<summary>The gradient interval upper bound parameter.</summary>
    public Double Parameter1 { get; set; }

    ///<summary>The modified grip gradient.</summary>
    public G Gradient
    {
      get
      {
        return _interaction.ModifiedGradient!;
      }
    }

    public TGI Interaction
    {
      get
      {
        return _interaction!;
      }
      set
      {
        // Reassigning the same instance does nothing, which avoids a double subscription and an
        // extra expiry.
        if (value is not null && ReferenceEquals(value, _interaction))
        {
          return;
        }
        if (_interaction is not null)
        {
          // Unsubscribing keeps the old interaction from writing this parameter's data after it is
          // replaced.
          _interaction.GradientChanged -= GradientChangedHandler;
        }
        value ??= StandardGradients.Matter.Interaction!;
        _interaction = value;
        _interaction.GradientChanged += GradientChangedHandler;

        PersistentData = Tree<G>.Empty.Add(
          Path.Zero,
          new TG[] { _interaction.ModifiedGradient });

        // Without a document, only the data is updated.
        Document?.Solution.DelayedExpire(this);
      }
    }

    private void GradientChangedHandler(Object? sender, EventArgs e)
    {
      PersistentData = Tree<G>.Empty.Add(
        Path.Zero,
        new G[] { Gradient });

      Document?.Solution.DelayedExpire(this);
    }

    public GradientEditorObject(IReader reader)
      : base(reader)
    {
      var gradient = reader.Storable<Types.Colour.Gradient>(nameof(Gradient));
      // The Interaction setter runs first and fills in the persistent data; the parameter pair is
      // read afterwards.
      Interaction = gradient.Interaction;
      Parameter0 = reader.Number64(nameof(Parameter0));
      Parameter1 = reader.Number64(nameof(Parameter1));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable(nameof(Gradient), Gradient);
      writer.Number64(nameof(Parameter0), Parameter0);
      writer.Number64(nameof(Parameter1), Parameter1);
    }

    [IoId("00000000-c7f7-23a0-5ba3-480ca3eb0ce4")]
    [UiName(nameof(Gradient))]
    internal sealed class GradientEditorUndoAction : ObjectAction
    {
      public GradientEditorUndoAction(GradientEditorObject editor)
        : base(editor.InstanceId, Effects.ExpireSolution)
      {
        // Captures the gradient at construction time, so it must be built before the change it
        // undoes.
        Gradient = editor.Gradient;
      }

      public GradientEditorUndoAction(IReader reader)
        : base(reader)
      {
        Gradient = reader.Storable<Types.Colour.Gradient>(nameof(Gradient));
      }

      public override void Store(IWriter writer)
      {
        base.Store(writer);

        writer.Storable(nameof(Gradient), Gradient);
      }

      private G Gradient { get; set; }

      protected override void PerformRedoInternal(Doc.Document doc, IDocumentObject obj)
      {
        PerformUndoInternal(doc, obj);
      }

      protected override void PerformUndoInternal(Doc.Document doc, IDocumentObject obj)
      {
        // The stored gradient's interaction is applied, and the replaced gradient is kept in its
        // place, so the next call swaps back; if the stored gradient has no interaction, nothing
        // changes.
        if (obj is GradientEditorObject editor)
        {
          var previous = editor.Gradient;
          var interaction = Gradient?.Interaction;
          if (interaction is not null)
          {
            editor.Interaction = interaction;
            Gradient = previous;
          }
        }
      }
    }

    #endregion
  }
}
