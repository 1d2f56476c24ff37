/*
 * A parameter whose persistent data is one gradient at path zero, taken from a grip interaction
 * the user edits. Assigning Interaction moves the GradientChanged subscription to the new object,
 * rebuilds the data and expires the solution. Each later change to the gradient does the same
 * through the handler. Parameter0 and Parameter1 hold the visible range for drawing, and are
 * stored with the gradient but are not part of the output data.
 */
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.InputPanel;
using System;

namespace Grasshopper.Parameters.Special;

/// <summary> Provides access to a controller that allows the user to interactively edit a colour gradient. </summary>
[IoId("00000000-68A4-4C1A-A559-73F466031EC2")]
public sealed class GradientEditorObject : Parameter<Gradient>, ISolutionPriority
{
    public GradientEditorObject() : this("grad", null) { }
    public GradientEditorObject(string userName, Gradient? gradient)
        : base(new Nomen("Gradient Editor", "An editor for colour gradients.", "Params", "Input", 1, Rank.Normal, null), Access.Item)
    {
        UserName = userName;
        // With no gradient given, the Matter standard gradient is used.
        gradient ??= StandardGradients.Matter;
        // Goes through the setter, so the subscription and persistent data are set up here.
        Interaction = gradient.Interaction;
        (Parameter0, Parameter1) = gradient.DisplayDomain;
    }
    protected override IAttributes CreateAttributes() => new GradientEditorAttributes(this);
    public override void AppendToInputPanel(InputPanel panel) => AppendUserNameInput(panel);
    public double Parameter0 { get; set; }
    public double Parameter1 { get; set; }

    /// <summary> Gets the current gradient. </summary>
    public Gradient Gradient => _interaction.ModifiedGradient;
    private GripGradientInteraction _interaction;
    public GripGradientInteraction Interaction
    {
        get => _interaction;
        set
        {
            // Returning on the same non-null reference prevents a second subscription; null falls
            // through to the default interaction.
            if (value is not null && ReferenceEquals(value, _interaction)) return;

            // Unsubscribing the old interaction stops its later changes from rewriting this
            // parameter's data.
            if (_interaction is not null)
                _interaction.GradientChanged -= GradientChangedHandler;

            value ??= StandardGradients.Matter.Interaction;
            _interaction = value;
            _interaction.GradientChanged += GradientChangedHandler;

            // Replaces the whole tree rather than appending, so there is only ever one gradient at
            // Path.Zero.
            PersistentData = Tree<Gradient>.Empty.Add(Path.Zero, [_interaction.ModifiedGradient]);
            // With no document yet, the data is updated but nothing is expired.
            Document?.Solution.DelayedExpire(this);
        }
    }
    private void GradientChangedHandler(object? sender, EventArgs e)
    {
        PersistentData = Tree<Gradient>.Empty.Add(Path.Zero, [Gradient]);
        Document?.Solution.DelayedExpire(this);
    }

    public GradientEditorObject(IReader reader) : base(reader)
    {
        var gradient = reader.Storable<Gradient>("Gradient");
        // Set through the setter before the range is read; the range values then overwrite nothing
        // the setter depends on.
        Interaction = gradient.Interaction;
        Parameter0 = reader.Number64("Parameter0");
        Parameter1 = reader.Number64("Parameter1");
    }
    public override void Store(IWriter writer)
    {
        base.Store(writer);
        // Writes the modified gradient, so reading it back rebuilds the interaction from the
        // edited state.
        writer.Storable("Gradient", Gradient);
        writer.Number64("Parameter0", Parameter0);
        writer.Number64("Parameter1", Parameter1);
    }
}
