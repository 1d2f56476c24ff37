using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;

namespace Grasshopper.Components
{
  /// <summary>
  /// <para>Provides support for components that may contains optional inputs and/or outputs.</para>
  /// </summary>
  [SuppressMessage("ReSharper", "StringLiteralTypo")]
  public abstract class ModularComponent : Component
  {
    #region Constants

    /// <summary>
    /// Use this key to set a specific icon name for the parameter. If the icon name is not valid, the fallback
    /// icon will be used.
    /// </summary>
    public const string __Icon = "__icon";

    /// <summary>
    /// Use this key to set a specific colour for the toggle button. If the colour is not set, the fallback colour
    /// will be used.
    /// </summary>
    public const string __Colour = "__colour";

    /// <summary>
    /// <para>Use this key to mark a parameter as optional. For instance, if you have a circle parameter named 'C' then
    /// you can mark it as optional like <c>o[C].__optional = true</c>.</para>
    /// <para>By default all parameters are mandatory.</para>
    /// </summary>
    public const string __Optional = "__optional";

    /// <summary>
    /// Use this key to set a custom category for an optional input parameter.
    /// </summary>
    public const string __Category = "__category";

    /// <summary>
    /// Use this key to specify whether a param should be hidden by default. By default it is set to 'false'.
    /// </summary>
    public const string __HideByDefault = "__hideByDefault";

    #endregion

    #region Constructors

    /// <inheritdoc />
    protected ModularComponent(Nomen nomen)
      : base(nomen)
    {
    }

    /// <inheritdoc />
    protected ModularComponent(IReader reader)
      : base(reader)
    {
      // Lists must be built after base(reader) has restored the parameters, and are read in the
      // order inputs then outputs, matching Store.
      ModularInputs  = new ModularList(this, true);
      ModularOutputs = new ModularList(this, false);

      ModularInputs.Restore(reader);
      ModularOutputs.Restore(reader);
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      ModularInputs.Store(writer);
      ModularOutputs.Store(writer);
    }

    #endregion

    #region Attributes

    /// <inheritdoc />
    protected override IAttributes CreateAttributes()
    {
      return new ModularComponentAttributes(this);
    }

    #endregion

    #region Input & outputs

    public ModularList ModularInputs { get; private set; }
    public ModularList ModularOutputs { get; private set; }

    /// <inheritdoc />
    protected sealed override void AddInputs(InputAdder inputs)
    {
      AddInputs(new ModularInputAdder(inputs));
    }

    /// <inheritdoc />
    protected sealed override void AddOutputs(OutputAdder outputs)
    {
      AddOutputs(new ModularOutputAdder(outputs));

      // The modular lists are built only after both inputs and outputs are added, since AddOutputs
      // runs after AddInputs.
      ModularInputs = new ModularList(this, true);
      ModularOutputs = new ModularList(this, false);
    }

    /// <summary>
    /// Adds the metainputs to the component.
    /// </summary>
    protected abstract void AddInputs(ModularInputAdder inputs);
    /// <summary>
    /// Add the metaoutputs of the component.
    /// </summary>
    protected abstract void AddOutputs(ModularOutputAdder outputs);

    #endregion

    #region Appendage

    /// <inheritdoc />
    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      AppendParameterToggles(panel);
    }

    private void AppendParameterToggles(InputPanel panel)
    {
      void Append(bool state, ModularList list, IParameter p)
      {
        var index = list.IndexOf(p);

        // A parameter no longer in the list, or a toggle that matches the current state, causes no
        // expire or recompute.
        if (index < 0) return;

        if (list.IsVisible(index) == state) return;

        if (state)
          list.Show(index);
        else
          list.Hide(index);

        Expire();
        // The component may not be in a document yet, in which case it is expired but not solved.
        this.Document?.Solution.Start();
      }

      void Layout(ModularList list)
      {
        foreach (var categories in list.Categories)
        {
          var bar = new Bar
          {
            ElementHeight = 24
          };
          bar.Style = bar.Style.WithCategories();

          foreach (var p in categories)
          {
            var index = list.IndexOf(p);
            if (index < 0) continue;

            var nomen = Nomen.Empty;
            ModularList.ResolveCategory(p, out var category);
            ModularList.ResolveColour(p, out var colour);
            ModularList.ResolveIcon(p, this.GetType(), out var icon);

            nomen = nomen.WithName(p.Nomen.Name);
            nomen = nomen.WithInfo($"Toggle the visibility of the {nomen.Name} parameter.");
            nomen = nomen.WithChapter(category);
            // A random section puts each option in its own section.
            nomen = nomen.WithSection(Guid.NewGuid().ToString());

            var b = bar.AddPushOption(icon, nomen, list.IsVisible(index), state => Append(state, list, p));
            // A non-zero alpha marks the colour as set; it is then made fully opaque.
            if (colour.A > 0) b.OnColour = colour.WithA(1);
          }

          // Categories with no resolvable parameters add no empty bar.
          if (bar.Count > 0) panel.Add(new BarControl(bar));
        }
      }

      using (panel.BeginCategory("Optional Inputs"))
      {
        Layout(ModularInputs);
      }

      using (panel.BeginCategory("Optional Outputs"))
      {
        Layout(ModularOutputs);
      }
    }

    #endregion

    #region Unsupported parameter management

    /// <inheritdoc />
    public sealed override bool CanCreateParameter(Side side, int index)
    {
      // Parameters come only from the modular adders, so users can't add or remove them.
      return false;
    }

    /// <inheritdoc />
    public sealed override bool CanRemoveParameter(Side side, int index)
    {
      return false;
    }

    /// <inheritdoc />
    public override void DoRemoveParameter(Side side, int index)
    {
    }

    /// <inheritdoc />
    public sealed override void DoCreateParameter(Side side, int index)
    {
    }

    #endregion
  }
}
