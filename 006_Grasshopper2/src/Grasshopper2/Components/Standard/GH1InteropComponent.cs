/*
 * Wraps a Grasshopper 1.0 component so it can run inside a Grasshopper 2 document. The wrapper
 * constructor records the GH1 component's id, XML, name and icon. It then builds this component's
 * inputs and outputs by migrating each GH1 parameter and forcing tree access. Store and the reader
 * constructor save and restore the recorded values, so a saved component reloads without needing
 * the wrapper again. When solving, Process sends every input tree and the stored XML to the
 * Grasshopper1 instance and writes each returned tree to the output with the same index.
 */
using System;
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-c696-44af-8f1f-44b67ba4e4d0")]
  [Author("AuthorX")]
  public sealed class GH1InteropComponent : Component
  {
    #region Constructors
    /// <summary>
    /// Creates a hidden component with blank names; the wrapper constructor chains to it before
    /// filling in the GH1 data.
    /// </summary>
    public GH1InteropComponent() : 
      base(new Nomen(String.Empty, String.Empty, String.Empty, String.Empty, default, Rank.Hidden, null))
    {
    }
    public GH1InteropComponent(IGH_Component wrapper) : this()
    {
      Grasshopper1Id = wrapper.ComponentId;
      // Falls back to an empty string when CreateXml gives null, so Process always has a non-null
      // XML string to pass on.
      Grasshopper1Xml = Grasshopper1.Instance.CreateXml(wrapper) ?? String.Empty;
      UserName = wrapper.UserName ?? String.Empty;
      Grasshopper1Name = wrapper.Name ?? String.Empty;
      Grasshopper1Icon = wrapper.Icon;

      // The GH1 info text is kept, followed by a blank line and a fixed note marking this as an
      // interop component.
      ModifyNameAndInfo(Grasshopper1Name, wrapper.Info + Environment.NewLine + Environment.NewLine + "This is a Grasshopper 1.0 interop component.");

      wrapper.TransferInstanceId(this);

      // Parameters are added in GH1 index order, so input i and output i line up with the wrapped
      // component's own slots and with the result array in Process.
      AddInputs(wrapper);
      AddOutputs(wrapper);
    }
    #endregion

    #region Serialisation
    /// <summary>
    /// These keys are shared by Store and the reader constructor; renaming one breaks loading of
    /// saved files.
    /// </summary>
    private static readonly GrasshopperIO.Name _GH1_ID_Name = (GrasshopperIO.Name)"Grasshopper1Id";
    private static readonly GrasshopperIO.Name _GH1_XML_Name = (GrasshopperIO.Name)"Grasshopper1Xml";
    private static readonly GrasshopperIO.Name _GH1_Name_Name = (GrasshopperIO.Name)"Grasshopper1Name";
    private static readonly GrasshopperIO.Name _GH1_Icon_Name = (GrasshopperIO.Name)"Grasshopper1Icon";

    public override void Store(IWriter writer)
    {
      writer.Guid128(_GH1_ID_Name, Grasshopper1Id);
      writer.String(_GH1_XML_Name, Grasshopper1Xml);
      writer.String(_GH1_Name_Name, Grasshopper1Name);
      // The icon is optional, so it is written only when present and the reader checks HasItem
      // before reading it.
      if (Grasshopper1Icon is not null)
        writer.EtoBitmap(_GH1_Icon_Name, Grasshopper1Icon);

      base.Store(writer);
    }
    public GH1InteropComponent(IReader reader) : base(reader)
    {
      Grasshopper1Id = reader.Guid128(_GH1_ID_Name);
      Grasshopper1Xml = reader.String(_GH1_XML_Name);
      Grasshopper1Name = reader.String(_GH1_Name_Name);
      if (reader.HasItem(_GH1_Icon_Name))
        Grasshopper1Icon = reader.EtoBitmap(_GH1_Icon_Name);
    }
    #endregion

    #region Attributes

    protected override Doc.IAttributes CreateAttributes()
    {
      return new GH1InteropComponentAttributes(this);
    }

    #endregion

    #region Input/Output

    /// <summary>
    /// Left empty because the parameters come from the wrapped GH1 component in the wrapper
    /// constructor.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
    }

    private void AddInputs(IGH_Component component)
    {
      for (int i = 0; i < component.InputCount; i++)
      {
        IGH_Param input = component.Input(i); // Access the input by index
        // Only the first migrated parameter is used.
        IParameter p = (IParameter)input.Migrate()[0];
        // Tree access lets each input pass its whole data tree to GH1 in a single call.
        if (p is AbstractParameter ap) ap.OverrideAccess(Access.Tree, false);
        p.Requirement = IsOptional(input) ? Requirement.MayBeMissing : Requirement.MustExist;

        input.TransferObjectName(p);

        Parameters.AddInput(p);
      }
    }

    private static bool IsOptional(IGH_Param input)
    {
      try
      {
        // Reads Optional through dynamic; any failure, such as a missing member or a non-bool
        // value, lands in the catch and counts as required.
        return (bool)((dynamic)input.UnderlyingObject).Optional;
      }
      catch
      {
        return false;
      }
    }

    private void AddOutputs(IGH_Component component)
    {
      for (int i = 0; i < component.OutputCount; i++)
      {
        IGH_Param output = component.Output(i); // Access the output by index
        IParameter p = (IParameter)output.Migrate()[0];
        // A parameter that is not an AbstractParameter and lacks tree access is replaced by a
        // tree-access GenericParameter, and Transfer copies the GH1 output's settings onto it.
        if (p is AbstractParameter ap) ap.OverrideAccess(Access.Tree, false);
        else if (p.Access is not Access.Tree)
        {
          p = new Grasshopper2.Parameters.Standard.GenericParameter(Nomen.Empty, Access.Tree);
          output.Transfer(p);
        }
        output.TransferObjectName(p);

        Parameters.AddOutput(p);
      }
    }

    #endregion

    #region Fields

    public Guid Grasshopper1Id { get; }
    public string Grasshopper1Xml { get; }
    public string Grasshopper1Name { get; }
    public Bitmap Grasshopper1Icon { get; }

    #endregion

    /// <summary>
    /// A new icon is built on each access; it draws the stored GH1 bitmap or a "?".
    /// </summary>
    protected override IIcon IconInternal => new InteropIcon(this);

    protected override void Process(IDataAccess access)
    {
      Grasshopper1 gh1 = Grasshopper1.Instance;
      if (gh1 is null)
      {
        access.AddError("Interop Error", "Grasshopper 1.0 went to voicemail when Grasshopper 2.0 called.");
        return;
      }

      // Inputs are gathered in parameter order to match the GH1 component's input indices.
      ITree[] inputs = new ITree[Parameters.InputCount];
      for (int i = 0; i < Parameters.InputCount; i++)
        inputs[i] = Parameters.Input(i).State.Data.Tree();

      // The number of returned trees decides how many outputs get set.
      gh1.IterateComponent(Grasshopper1Xml, inputs, out ITree[] results);
      for (int i = 0; i < results.Length; i++)
        access.SetTree(i, results[i]);
    }

    private sealed class InteropIcon : AbstractIcon
    {
      public InteropIcon(GH1InteropComponent component) : base(IconType.Code)
      {
        Component = component;
      }

      private GH1InteropComponent Component { get; }

      protected override void DrawInternal(IconContext context)
      {
        Bitmap icon = Component?.Grasshopper1Icon;
        if (icon is null)
          context.Context.Graphics.DrawCenteredText(context.Frame.Center, Eto.Drawing.StandardFonts.Serif(Eto.Drawing.FontSize.Large), context.Background.Contrast(0.8f), "?");
        else
          context.Context.Graphics.DrawImage(icon, context.Frame);
      }
    }

  }
}
