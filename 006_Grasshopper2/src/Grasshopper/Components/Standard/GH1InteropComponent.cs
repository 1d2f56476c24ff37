/*
 * Wraps a Grasshopper 1.0 component so it runs through the Grasshopper1 bridge on every solution.
 * The wrapping constructor captures the component id, its XML from CreateXml, its names and its
 * icon, and turns each 1.0 parameter into a tree-access parameter. Store and the reader
 * constructor round-trip the id, XML, name and icon. Process collects every input tree, hands them
 * to IterateComponent together with the stored XML, and copies the returned trees onto the
 * outputs.
 */
using System;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using GrasshopperIO;
using Grasshopper.UI.Icon;

namespace Grasshopper.Components.Standard
{
  [IoId("00000000-c696-44af-8f1f-44b67ba4e4d0")]
  public sealed class GH1InteropComponent : Component
  {
    /// <summary>
    /// Draws the stored 1.0 bitmap into the icon frame, or a centred "?" when there is no bitmap.
    /// </summary>
    private sealed class InteropIcon : AbstractIcon
    {
      public InteropIcon(GH1InteropComponent component) : base(IconType.Code) => Component = component;
      private GH1InteropComponent Component { get; }
      protected override void DrawInternal(IconContext context)
      {
        var icon = Component?.Grasshopper1Icon;
        if (icon is null)
        {
          var cen = context.Frame.Center;
          var fon = StandardFonts.Serif(FontSize.Large);
          var clr = context.Background.Contrast(0.8f);
          context.Context.Graphics.DrawCenteredText(cen, fon, clr, "?");
          return;
        }
        context.Context.Graphics.DrawImage(icon, context.Frame);
      }
    }

    /// <summary>
    /// Uses an empty, hidden nomen; the wrapping constructor fills in the name and info afterwards.
    /// </summary>
    public GH1InteropComponent() : base(new Nomen(string.Empty,
      string.Empty, string.Empty, string.Empty, 0, Rank.Hidden))
    {
    }

    public GH1InteropComponent(IGH_Component wrapper) : this()
    {
      Grasshopper1Id = wrapper.ComponentId;
      // Falls back to an empty string when CreateXml returns null.
      Grasshopper1Xml = Grasshopper1.Instance.CreateXml(wrapper) ?? string.Empty;
      UserName = wrapper.NickName ?? string.Empty;
      Grasshopper1Name = wrapper.Name ?? string.Empty;
      Grasshopper1Icon = wrapper.Icon;

      ModifyNameAndInfo(Grasshopper1Name, wrapper.Info + Environment.NewLine
        + Environment.NewLine + "This is a Grasshopper 1.0 interop component.");

      wrapper.TransferInstanceId(this);
      AddInputs(wrapper);
      AddOutputs(wrapper);
    }

    /// <summary>
    /// The icon is written only when one exists, and the reader constructor checks HasItem before
    /// reading it back.
    /// </summary>
    public override void Store(IWriter writer)
    {
      writer.Guid128("Grasshopper1Id", Grasshopper1Id);
      writer.String("Grasshopper1Xml", Grasshopper1Xml);
      writer.String("Grasshopper1Name", Grasshopper1Name);
      if (Grasshopper1Icon is not null)
        writer.EtoBitmap("Grasshopper1Icon", Grasshopper1Icon);
      base.Store(writer);
    }

    /// <summary>
    /// Grasshopper1Icon stays null when no icon was stored, and InteropIcon then draws "?".
    /// </summary>
    public GH1InteropComponent(IReader reader) : base(reader)
    {
      Grasshopper1Id = reader.Guid128("Grasshopper1Id");
      Grasshopper1Xml = reader.String("Grasshopper1Xml");
      Grasshopper1Name = reader.String("Grasshopper1Name");
      if (reader.HasItem("Grasshopper1Icon"))
        Grasshopper1Icon = reader.EtoBitmap("Grasshopper1Icon");
    }

    protected override IAttributes CreateAttributes() => new GH1InteropComponentAttributes(this);
    protected override void AddInputs(InputAdder inputs) { }
    protected override void AddOutputs(OutputAdder outputs) { }

    /// <summary>
    /// Uses the first object returned by Upgrade. Inputs of type AbstractParameter are forced to
    /// tree access, so a whole tree always reaches IterateComponent.
    /// </summary>
    private void AddInputs(IGH_Component component)
    {
      for (var i = 0; i < component.InputCount; i++)
      {
        var input = component.Input(i);
        var upgraded = (IParameter)input.Upgrade()[0];
        if (upgraded is AbstractParameter abstr)
          abstr.Access = Parameters.Access.Tree;
        input.TransferObjectName(upgraded);
        Parameters.AddInput(upgraded);
      }
    }

    private void AddOutputs(IGH_Component component)
    {
      for (var i = 0; i < component.OutputCount; i++)
      {
        var output = component.Output(i);
        var upgraded = (IParameter)output.Upgrade()[0];
        // An output that isn't an AbstractParameter and doesn't use tree access is replaced by a
        // generic tree parameter, with Transfer applied from the 1.0 output.
        if (upgraded is AbstractParameter abstr)
          abstr.Access = Parameters.Access.Tree;
        else if (upgraded.Access != Parameters.Access.Tree)
        {
          upgraded = new GenericParameter(Nomen.Empty, Parameters.Access.Tree);
          output.Transfer(upgraded);
        }
        output.TransferObjectName(upgraded);
        Parameters.AddOutput(upgraded);
      }
    }

    public Guid Grasshopper1Id { get; }
    public string Grasshopper1Xml { get; }
    public string Grasshopper1Name { get; }
    public Bitmap Grasshopper1Icon { get; }
    /// <summary>
    /// Builds a new icon object on every access.
    /// </summary>
    protected override IIcon IconInternal => new InteropIcon(this);

    protected override void Process(IDataAccess access)
    {
      var core = Grasshopper1.Instance;
      if (core is null)
      {
        access.AddError("Interop Error", "Grasshopper 1.0 went to voicemail when Grasshopper 2.0 called.");
        return;
      }
      var ins = new Data.ITree[Parameters.InputCount];
      for (var i = 0; i < Parameters.InputCount; i++)
        ins[i] = Parameters.Input(i).State.Data.Tree();
      core.IterateComponent(Grasshopper1Xml, ins, out var outs);
      // The number of outputs set follows the number of returned trees, not
      // Parameters.OutputCount.
      for (var i = 0; i < outs.Length; i++)
        access.SetTree(i, outs[i]);
    }
  }
}
