/*
 * Implements a Grasshopper 2 parameter that stands for one variable of a script component. It
 * carries a variable name, an access mode (item, twig or tree) and a value converter chosen from
 * those offered for the script's language. Changes to the name, access or converter go through
 * setters that can record an undo action first, then call ParamsApply on the parent script object
 * and schedule a re-solve. The nested undo actions swap their stored value with the current one,
 * so a single method serves both undo and redo. The converter drives most other behaviour: the
 * script parameter type reported, which data buttons and pickers work, which standard parameter
 * Extract creates, and what gets persisted. When the parent is a script object, the input panel is
 * built from custom sections, ending in a grid of converter toggles; otherwise the base panel is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH2;
using RhinoCodePlatform.PriviZa.Languages.GH2.Converters;
using GH2 = RhinoCodePlatform.PriviZa.Languages.GH2.Grasshopper2;
using ArcParameter = Grasshopper2.Parameters.Standard.ArcParameter;
using BooleanParameter = Grasshopper2.Parameters.Standard.BooleanParameter;
using BoxParameter = Grasshopper2.Parameters.Standard.BoxParameter;
using CircleParameter = Grasshopper2.Parameters.Standard.CircleParameter;
using ComplexParameter = Grasshopper2.Parameters.Standard.ComplexParameter;
using ColourParameter = Grasshopper2.Parameters.Standard.ColourParameter;
using CurveParameter = Grasshopper2.Parameters.Standard.CurveParameter;
using DateTimeParameter = Grasshopper2.Parameters.Standard.DateTimeParameter;
using GenericParameter = Grasshopper2.Parameters.Standard.GenericParameter;
using GuidParameter = Grasshopper2.Parameters.Standard.GuidParameter;
using IntegerParameter = Grasshopper2.Parameters.Standard.IntegerParameter;
using IntervalParameter = Grasshopper2.Parameters.Standard.IntervalParameter;
using LineParameter = Grasshopper2.Parameters.Standard.LineParameter;
using MeshParameter = Grasshopper2.Parameters.Standard.MeshParameter;
using NumberParameter = Grasshopper2.Parameters.Standard.NumberParameter;
using Point3Parameter = Grasshopper2.Parameters.Standard.Point3Parameter;
using PlaneParameter = Grasshopper2.Parameters.Standard.PlaneParameter;
using PolylineParameter = Grasshopper2.Parameters.Standard.PolylineParameter;
using RectangleParameter = Grasshopper2.Parameters.Standard.RectangleParameter;
using SurfaceParameter = Grasshopper2.Parameters.Standard.SurfaceParameter;
using Access = Grasshopper2.Parameters.Access;
using Result = Rhino.Commands.Result;
using TextParameter = Grasshopper2.Parameters.Standard.TextParameter;
using TextDotParameter = Grasshopper2.Parameters.Standard.TextDotParameter;
using TransformParameter = Grasshopper2.Parameters.Standard.TransformParameter;
using VectorParameter = Grasshopper2.Parameters.Standard.VectorParameter;

namespace ScriptComponents.Parameters
{
  /// <summary>
  /// Every assignment to m_converter either coalesces null to GH2.PearConverter or goes through
  /// SetConverterOrPear, which does the same. Members such as GetPickType therefore read its
  /// TargetType without a null check.
  /// </summary>
  [IoId("00000000-ddda-4730-86a4-f3fa2e3029cf")]
  [Author("Alex Sample")]
  public class ScriptVariableParameter : Parameter, IScriptParameter
  {
    /// <summary>
    /// Key under which Store and the reader constructor persist the converter id.
    /// ScriptConverterUndoAction uses CONVERTER_SECTION instead, so the two stored formats are
    /// independent.
    /// </summary>
    const string CONVERTER_ID = "ConverterId";
    const string CONVERTER_SECTION = "Converter";
    /// <summary>
    /// Maximum number of converter toggles in one row. Rows of icon toggles that are only partly
    /// filled are padded with spacers up to this count, so the columns line up.
    /// </summary>
    const int CONVERTERS_PER_ROW = 7;

    /// <summary>
    /// Indices into _dataButtons. They match the order in which AppendDataToInputPanel fills that
    /// array: clear first, internalise fifth. Reordering the buttons there means updating these
    /// constants.
    /// </summary>
    const int BTN_CLEAR = 0;
    // ReSharper disable once InconsistentNaming
    const int BTN_INTERNALISE = 4;

    /// <summary>
    /// Passed to ScriptParam as its expands-items flag and controlled by the output's Unwrap Data
    /// toggle. Store writes it only when false, which matches the reader's default of true.
    /// </summary>
    public bool ExpandsItems { get; set; } = true;

    /// <summary>
    /// Object filter for the Guid pickers. When importing object ids, the user can only select
    /// Rhino objects of these kinds.
    /// </summary>
    const ObjectType ObjectTypes = ObjectType.Point |
                                   ObjectType.PointSet |
                                   ObjectType.Curve |
                                   ObjectType.Surface |
                                   ObjectType.Brep |
                                   ObjectType.Mesh |
                                   ObjectType.Light |
                                   ObjectType.InstanceReference |
                                   ObjectType.TextDot |
                                   ObjectType.Hatch |
                                   ObjectType.SubD |
                                   ObjectType.ClipPlane |
                                   ObjectType.Extrusion;

    /// <summary>
    /// Maps a converter's target type to the standard parameter that ExtractData creates. Brep,
    /// SubD and Extrusion all map to the surface parameter. Any type not listed falls back to
    /// GenericParameter in GetExtractParameterType.
    /// </summary>
    static readonly Dictionary<Type, Type> s_extractParameters = new()
    {
      { typeof(bool), typeof(BooleanParameter) },
      { typeof(int), typeof(IntegerParameter) },
      { typeof(double), typeof(NumberParameter) },
      { typeof(float), typeof(NumberParameter) },

      { typeof(string), typeof(TextParameter) },

      { typeof(System.Numerics.Complex), typeof(ComplexParameter) },
      { typeof(DateTime), typeof(DateTimeParameter) },
      { typeof(System.Drawing.Color), typeof(ColourParameter) },
      { typeof(Guid), typeof(GuidParameter) },

      { typeof(Point3d), typeof(Point3Parameter) },
      { typeof(Vector3d), typeof(VectorParameter) },
      { typeof(Plane), typeof(PlaneParameter) },
      { typeof(Interval), typeof(IntervalParameter) },
      { typeof(Box), typeof(BoxParameter) },
      { typeof(Transform), typeof(TransformParameter) },

      { typeof(Line), typeof(LineParameter) },
      { typeof(Circle), typeof(CircleParameter) },
      { typeof(Arc), typeof(ArcParameter) },
      { typeof(Curve), typeof(CurveParameter) },
      { typeof(Polyline), typeof(PolylineParameter) },
      { typeof(Rectangle3d), typeof(RectangleParameter) },
      { typeof(Mesh), typeof(MeshParameter) },
      { typeof(Surface), typeof(SurfaceParameter) },
      { typeof(Brep), typeof(SurfaceParameter) },
      { typeof(SubD), typeof(SurfaceParameter) },
      { typeof(Extrusion), typeof(SurfaceParameter) },

      { typeof(TextDot), typeof(TextDotParameter) }
    };

    /// <summary>
    /// Target types for which SetOneValue and SetManyValues start an interactive Rhino pick. Types
    /// not listed here, such as Vector3d or Interval, open the persistent value editor instead.
    /// File-path converters are allowed separately by CanPick.
    /// </summary>
    static readonly HashSet<Type> s_pickableTypes = new()
    {
      typeof(Guid),
      typeof(Point3d),
      typeof(Plane),
      typeof(Box),
      typeof(Transform),
      typeof(Line),
      typeof(Circle),
      typeof(Arc),
      typeof(Curve),
      typeof(Polyline),
      typeof(Rectangle3d),
      typeof(Mesh),
      typeof(Surface),
      typeof(Brep),
      typeof(SubD),
      typeof(Extrusion)
    };

    protected static readonly IIcon s_iconTwig = StandardIcons.AccessTwig();
    protected static readonly IIcon s_iconTree = StandardIcons.AccessTree();
    /// <summary>
    /// Pear icon, used both as the modifier icon prepended when PicksPears is set and as the icon
    /// on the Pick Pears toggle.
    /// </summary>
    protected static readonly IIcon s_iconPear = AbstractIcon.FromResource("Pear", typeof(Instances));

    /// <summary>
    /// Icon for each converter toggle, keyed by the converter's target type. A converter whose type
    /// is not listed gets no icon, because GetConverterIcon returns null.
    /// </summary>
    static readonly Dictionary<Type, IIcon> s_converterIcons = new()
    {
      [typeof(object)] = StandardIcons.Parameters.Generic,
      [typeof(bool)] = StandardIcons.Parameters.Boolean,
      [typeof(int)] = StandardIcons.Parameters.Integer,
      [typeof(double)] = StandardIcons.Parameters.Number,
      [typeof(float)] = StandardIcons.Parameters.Number,
      [typeof(string)] = StandardIcons.Parameters.Text,
      [typeof(System.Numerics.Complex)] = StandardIcons.Parameters.Complex,
      [typeof(DateTime)] = StandardIcons.Parameters.Date,
      [typeof(System.Drawing.Color)] = StandardIcons.Parameters.Colour,
      [typeof(Guid)] = StandardIcons.Parameters.Guid,
      [typeof(Point3d)] = StandardIcons.Parameters.Point,
      [typeof(Vector3d)] = StandardIcons.Parameters.Vector,
      [typeof(Plane)] = StandardIcons.Parameters.Plane,
      [typeof(Interval)] = StandardIcons.Parameters.Interval,
      [typeof(Box)] = StandardIcons.Parameters.Box,
      [typeof(Transform)] = StandardIcons.Parameters.Transform,
      [typeof(Line)] = StandardIcons.Parameters.Line,
      [typeof(Circle)] = StandardIcons.Parameters.Circle,
      [typeof(Arc)] = StandardIcons.Parameters.Arc,
      [typeof(Curve)] = StandardIcons.Parameters.Curve,
      [typeof(Polyline)] = StandardIcons.Parameters.Polyline,
      [typeof(Rectangle3d)] = StandardIcons.Parameters.Rectangle,
      [typeof(Mesh)] = StandardIcons.Parameters.Mesh,
      [typeof(Surface)] = StandardIcons.Parameters.Surface,
      [typeof(Brep)] = StandardIcons.Parameters.Surface,
      [typeof(SubD)] = StandardIcons.Parameters.Surface,
      [typeof(Extrusion)] = StandardIcons.Parameters.Surface,
      [typeof(PointCloud)] = StandardIcons.Parameters.NPoint,
      [typeof(TextDot)] = StandardIcons.Parameters.TextDot,
      [typeof(TextEntity)] = StandardIcons.Parameters.Text
    };

    protected IParamValueConverter m_converter = GH2.PearConverter;

    #region IScriptParameter

    [IoId("00000000-d68b-49fe-a4df-af6325c8c2b7")]
    [UiName("Variable Access")]
    public sealed class ScriptAccessUndoAction : ObjectAction<ScriptVariableParameter>
    {
      /// <summary>
      /// Snapshots the current access, so it must be created before the access changes. SetAccess
      /// records it ahead of the assignment for this reason.
      /// </summary>
      public ScriptAccessUndoAction(ScriptVariableParameter owner) : base(owner.InstanceId, Effects.ExpireSolution)
      {
        Access = owner.Access;
      }

      public ScriptAccessUndoAction(IReader reader) : base(reader)
      {
        // Access is stored as its integer enum value under the key "Access", mirroring Store
        // below.
        Access = (Access)reader.Integer32("Access");
      }

      public override void Store(IWriter writer)
      {
        base.Store(writer);

        writer.Integer32("Access", (int)Access);
      }

      Access Access { get; set; }
      protected override void PerformUndoInternalT(Document doc, ScriptVariableParameter obj)
      {
        Access prevAccess = obj.Access;
        // Passing false keeps the undo step itself from recording a new undo record.
        obj.SetAccess(Access, false);
        Access = prevAccess;
      }

      protected override void PerformRedoInternalT(Document doc, ScriptVariableParameter obj)
      {
        PerformUndoInternalT(doc, obj);
      }
    }

    [IoId("00000000-6307-4813-a60f-39b7fb46b337")]
    [UiName("Variable Converter")]
    public sealed class ScriptConverterUndoAction : ObjectAction<ScriptVariableParameter>
    {
      public ScriptConverterUndoAction(ScriptVariableParameter owner) : base(owner.InstanceId, Effects.ExpireSolution)
      {
        Converter = owner.m_converter;
      }

      public ScriptConverterUndoAction(IReader reader) : base(reader)
      {
        // Rebuilds the converter from its id alone through GH2.GetConverter. No further converter
        // state is read on this path.
        Guid converterId = reader.Guid128(CONVERTER_SECTION);
        Converter = GH2.GetConverter(converterId);
      }

      public override void Store(IWriter writer)
      {
        base.Store(writer);

        // A null converter is written as Guid.Empty.
        writer.Guid128(CONVERTER_SECTION, Converter?.Id.Id ?? Guid.Empty);
      }

      IParamValueConverter Converter { get; set; }

      protected override void PerformUndoInternalT(Document doc, ScriptVariableParameter obj)
      {
        IParamValueConverter prevConverter = obj.m_converter;
        obj.SetConverter(Converter, false);
        Converter = prevConverter;
      }

      protected override void PerformRedoInternalT(Document doc, ScriptVariableParameter obj)
      {
        PerformUndoInternalT(doc, obj);
      }
    }
    
    /// <summary>
    /// Changes access and reapplies the parameters to the script object. Unlike SetAccess, it
    /// records no undo and does not expire the solution. The two access enums are converted by
    /// casting the underlying numeric value.
    /// </summary>
    ScriptParamAccess IScriptParameter.Access
    {
      get => (ScriptParamAccess)Access;
      set
      {
        Grasshopper2.Parameters.Access access = (Grasshopper2.Parameters.Access)value;
        if (access == Access)
        {
          return;
        }

        Access = access;
        UpdateScriptObject();
      }
    }

    /// <summary>
    /// The variable name is the parameter's UserName. Assigning an equal string does nothing; any
    /// other value reapplies the parent script object's parameters.
    /// </summary>
    public string VariableName
    {
      get => UserName;
      set
      {
        if (value == UserName)
        {
          return;
        }

        UserName = value;
        UpdateScriptObject();
      }
    }

    /// <summary>
    /// PrettyName and Description map to the Nomen name and info. Each setter passes the other part
    /// through unchanged to ModifyNameAndInfo.
    /// </summary>
    public string PrettyName
    {
      get => Nomen.Name;
      set => ModifyNameAndInfo(value, Nomen.Info);
    }

    public string Description
    {
      get => Nomen.Info;
      set => ModifyNameAndInfo(Nomen.Name, value);
    }


    /// <summary>
    /// A null assignment becomes the pear converter. The skip test compares references, so a
    /// different instance with the same id still triggers an update, unlike SetConverter, which
    /// compares ids.
    /// </summary>
    IParamValueConverter IScriptParameter.Converter
    {
      get => m_converter;
      set
      {
        if (ReferenceEquals(value, m_converter))
        {
          return;
        }

        m_converter = value ?? GH2.PearConverter;
        UpdateScriptObject();
      }
    }

    /// <summary>
    /// Builds the ScriptParam that describes this variable to the script runtime. The kind is
    /// PathString only for a file-path converter, and isAnnex is true for every kind except Output.
    /// isOptional is always false, visibility follows Display, and the required flag is set unless
    /// Requirement is MayBeMissing. Example: a tree-access input with Requirement MayBeMissing
    /// gives isAnnex true and required false.
    /// </summary>
    ScriptParam IScriptParameter.CreateScriptParam()
    {
      ScriptParamAccess access = (ScriptParamAccess)Access;
      ScriptParamKind kind = m_converter is FilePathConverter ? ScriptParamKind.PathString : ScriptParamKind.Default;
      bool isAnnex = Grasshopper2.Parameters.Kind.Output != Kind;
      string name = VariableName;
      ParamType type = GetParamType();
      string prettyName = PrettyName;
      string description = Description;
      ScriptParamAccess accessType = access;
      ScriptParamKind kindType = kind;
      bool isOptional = false;
      bool expandsItems = ExpandsItems;

      return new RhinoCodePlatform.PriviZa.Languages.GH2.Params.ScriptParam(name, type,
        prettyName, description, accessType, kindType, isOptional, isAnnex, Display == ObjectDisplay.Visible,
        Requirement != Grasshopper2.Parameters.Requirement.MayBeMissing, expandsItems);
    }

    #endregion

    #region Undo

    /// <summary>
    /// These record helpers construct actions that snapshot the current value, so callers invoke
    /// them before mutating the parameter.
    /// </summary>
    void RecordConverterUndoEvent()
    {
      AddUndoRecord(
        new VerbNoun("Modify", CONVERTER_SECTION),
        new ScriptConverterUndoAction(this));
    }

    void RecordAccessUndoEvent()
    {
      AddUndoRecord(
        new VerbNoun("Modify", "Access"),
        new ScriptAccessUndoAction(this));
    }

    void RecordPropertyUndoEvent(VerbNoun name, string propertyName)
    {
      // PropertyAction captures the named property so undo can restore it, and it expires the
      // solution when applied.
      AddUndoRecord(name, new PropertyAction(this, propertyName, Effects.ExpireSolution, true));
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// When true on an input, the script receives pears instead of plain values. This changes
    /// GetParamType and adds the pear modifier icon. The flag is persisted only when true.
    /// </summary>
    public bool PicksPears { get; set; }

    /// <summary>
    /// No type assistant is exposed. CreateDisplayFromTree uses the tree's assistant or looks one
    /// up per item instead.
    /// </summary>
    public override ITypeAssistant TypeAssistantWeak => null;

    #endregion

    #region Constructors

    /// <summary>
    /// Restores the converter from its stored id. If the id cannot be resolved, GetConverter's
    /// result (or the pear fallback) carries a different id, so a MissingConverter takes its place.
    /// That converter keeps the stored id and an error text that ProcessResult later reports. If
    /// the id is the cast identity, a fresh CastConverter reads its own state and replaces the
    /// looked-up one only when that read succeeds.
    /// </summary>
    public ScriptVariableParameter(IReader reader) : base(reader)
    {
      if (reader.HasItem(CONVERTER_ID))
      {
        Guid converterId = reader.Guid128(CONVERTER_ID);
        SetConverterOrPear(GH2.GetConverter(converterId));
        if (m_converter.Id.Id != converterId)
        {
          SetConverterOrPear(
            new MissingConverter(converterId,
              $"Parameter \"{GetParamRepr()}\" failed to find converter. (Missing Converter: {converterId})"));
        }
        else if (CastConverter.Identity.Id == converterId)
        {
          CastConverter c = new CastConverter();
          if (c.Read(reader))
          {
            SetConverterOrPear(c);
          }
        }
      }

      // These defaults match Store, which writes PicksPears only when true and ExpandsItems only
      // when false.
      PicksPears = reader.TryRead<bool>("PicksPears", false);
      ExpandsItems = reader.TryRead<bool>("ExpandsItems", true);
    }

    /// <summary>
    /// The default parameter is named "var" and starts with tree access. Every constructor allows
    /// switching between item, twig and tree access.
    /// </summary>
    public ScriptVariableParameter() : base(new Nomen("var", "var", "Maths", "Script", 1, Rank.Hidden), Grasshopper2.Parameters.Access.Tree) =>
      AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
    public ScriptVariableParameter(Nomen nomen, Grasshopper2.Parameters.Access access = default) : base(nomen, access) =>
      AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
    public ScriptVariableParameter(string name, string userName, string info, Grasshopper2.Parameters.Access access = default) : base(name, userName, info, access) =>
      AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // A MissingConverter writes the id it failed to resolve, so saving and reopening keeps
      // pointing at that converter instead of silently becoming pear.
      if (m_converter is MissingConverter missingConverter)
      {
        writer.Guid128(CONVERTER_ID, missingConverter.ConverterId);
      }
      else if (m_converter is { })
      {
        writer.Guid128(CONVERTER_ID, m_converter.Id.Id);
      }

      // Extra cast state is written after the id. The reader constructor reads it back only when
      // that id equals CastConverter.Identity.
      if (m_converter is CastConverter cast)
      {
        cast.Write(writer);
      }

      if (PicksPears)
      {
        writer.Boolean("PicksPears", PicksPears);
      }

      if (false == ExpandsItems)
      {
        writer.Boolean("ExpandsItems", ExpandsItems);
      }
    }
    
    #endregion

    #region Setters

    /// <summary>
    /// Single place that turns a null converter into the pear converter, keeping m_converter
    /// non-null.
    /// </summary>
    void SetConverterOrPear(IParamValueConverter converter)
    {
      m_converter = converter ?? GH2.PearConverter;
    }

    /// <summary>
    /// Does nothing for an unchanged access. Otherwise it records undo before assigning, reapplies
    /// the script object's parameters and schedules a delayed expire; the expire is skipped when
    /// there is no document.
    /// </summary>
    void SetAccess(Grasshopper2.Parameters.Access access, bool undoable)
    {
      if (access == Access)
      {
        return;
      }

      if (undoable)
      {
        RecordAccessUndoEvent();
      }

      Access = access;
      UpdateScriptObject();
      Document?.Solution.DelayedExpire(this);
    }

    /// <summary>
    /// Uses the same pattern as SetAccess, but for PicksPears, recorded through a PropertyAction.
    /// </summary>
    void SetPicksPears(bool picksPears, bool undoable)
    {
      if (picksPears == PicksPears)
      {
        return;
      }

      if (undoable)
      {
        RecordPropertyUndoEvent(new VerbNoun("Pick", "Pears"), nameof(PicksPears));
      }

      PicksPears = picksPears;
      UpdateScriptObject();
      Document?.Solution.DelayedExpire(this);
    }

    /// <summary>
    /// Null is ignored rather than replaced by the pear converter. A converter with the same Id as
    /// the current one counts as no change, so swapping in another instance with an equal id is
    /// skipped.
    /// </summary>
    void SetConverter(IParamValueConverter converter, bool undoable)
    {
      if (converter is null)
      {
        return;
      }

      if (m_converter is { } && m_converter.Id == converter.Id)
      {
        return;
      }

      if (undoable)
      {
        RecordConverterUndoEvent();
      }

      SetConverterOrPear(converter);
      UpdateScriptObject();
      Document?.Solution.DelayedExpire(this);
    }

    #endregion

    #region Display

    public override bool DisplayCapable => true;

    /// <summary>
    /// A null or empty tree draws nothing. If the tree has an assistant that cannot draw, the whole
    /// tree is skipped. With no tree-wide assistant, each pear's own type assistant is looked up.
    /// The token is checked before each item, so a long preview can stop between items.
    /// </summary>
    protected override void CreateDisplayFromTree(ITree tree, DisplayBag bag, System.Threading.CancellationToken token)
    {
      if (tree is null)
      {
        return;
      }

      if (0 == tree.ItemCount)
      {
        return;
      }

      ITypeAssistant assistant = tree.TypeAssistant;
      if (assistant is { } && false == assistant.ZupportsDraw)
      {
        return;
      }

      foreach (IPear pear in tree.NonNullPears)
      {
        token.ThrowIfCancellationRequested();

        ITypeAssistant drawAssistant = assistant ?? TypeAssistantServer.FindByType(pear.Type);
        if (drawAssistant is { } && drawAssistant.ZupportsDraw)
        {
          drawAssistant.Draw(pear, bag);
        }
      }
    }

    #endregion

    #region Input Panel

    /// <summary>
    /// The custom panel is used only under a script parent. The Data section and the converter grid
    /// appear only for inputs; the name, modifiers, bake, requirement and variable sections appear
    /// for both kinds.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel)
    {
      if (TryGetScriptParent(out IScriptObject parent))
      {
        AppendNameToInputPanel(panel);
        AppendStateInput(panel, true, true);
        if (Kind == Grasshopper2.Parameters.Kind.Input)
        {
          AppendDataToInputPanel(panel);
        }

        AppendTopologyModifierElements(panel);
        AppendOrderingModifierElements(panel);
        AppendCleaningModifiers(panel);
        this.AppendExpressionModifier(panel);
        AppendBakeInput(panel);
        AppendRequirementToInputPanel(panel);
        AppendVariableToInputPanel(panel, parent);
        if (Kind == Grasshopper2.Parameters.Kind.Input)
        {
          AppendConverterToInputPanel(panel);
        }
      }
      else
      {
        base.AppendToInputPanel(panel);
      }
    }

    /// <summary>
    /// Removes at most one icon: the first whose name equals the current access, compared
    /// case-insensitively. It then appends a Tree or Twig icon with script-specific tooltips. Item
    /// access gets no replacement icon. Example: for a twig input, the base "Twig" icon is removed
    /// and re-added at the end with the per-iteration tooltip.
    /// </summary>
    protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
    {
      for (int i = 0; i < icons.Count; i++)
      {
        if (Grasshopper2.Parameters.Access.Item == Access &&
            string.Equals(icons.Name(i), "item", StringComparison.InvariantCultureIgnoreCase))
        {
          icons = icons.Remove(i);
          break;
        }

        if (Grasshopper2.Parameters.Access.Twig == Access &&
            string.Equals(icons.Name(i), "twig", StringComparison.InvariantCultureIgnoreCase))
        {
          icons = icons.Remove(i);
          break;
        }

        if (Grasshopper2.Parameters.Access.Tree == Access &&
            string.Equals(icons.Name(i), "tree", StringComparison.InvariantCultureIgnoreCase))
        {
          icons = icons.Remove(i);
          break;
        }
      }

      if (Kind == Grasshopper2.Parameters.Kind.Input)
      {
        if (Grasshopper2.Parameters.Access.Tree == Access)
        {
          icons = icons.Append(s_iconTree, "Tree", "The script receives the entire data tree in this input in one go.");
        }
        else if (Grasshopper2.Parameters.Access.Twig == Access)
        {
          icons = icons.Append(s_iconTwig, "Twig", "The script receives one twig of the data tree in this input per iteration.");
        }
      }
      else if (Kind == Grasshopper2.Parameters.Kind.Output)
      {
        if (Grasshopper2.Parameters.Access.Tree == Access)
        {
          icons = icons.Append(s_iconTree, "Tree", "The script sends an entire data tree to this output every iteration.");
        }
        else if (Grasshopper2.Parameters.Access.Twig == Access)
        {
          icons = icons.Append(s_iconTwig, "Twig", "The script sends an entire list of values to this output every iteration.");
        }
      }

      // Prepended so the pear marker appears before every other modifier icon.
      if (PicksPears && Kind == Grasshopper2.Parameters.Kind.Input)
      {
        icons = icons.Prepend(s_iconPear, "Pick Pears", "Inputs are exposed as IPears instead of naked values.");
      }

      return icons;
    }

    /// <summary>
    /// Builds two bars of data buttons and keeps them in fields so UpdateDataEnabledStates can
    /// refresh them later, including after a converter toggle changes.
    /// </summary>
    void AppendDataToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Data"))
      {
        Bar dataSourceBar = panel.AddBar();
        dataSourceBar.ElementHeight = 32;

        Nomen clear = "Assign.Assign.Clear Values//Remove all values from the data in this parameter.";
        Nomen setOne = "Assign.Assign.Set One Value//Replace the data in this parameter with a single value.";
        Nomen setMany = "Assign.Assign.Set Many Values//Replace the data in this parameter with multiple values.";

        PushButton clearButton = dataSourceBar.AddPushButton(
          DataIcon("ClearPersistent"),
          clear,
          ClearData,
          new BarShortcut(Keys.X, "Clear all locally defined values."));
        PushButton setOneButton = dataSourceBar.AddPushButton(
          DataIcon("SetOnePersistent"),
          setOne,
          SetOneValue,
          new BarShortcut(Keys.V, "Pick a single value."));
        PushButton setManyButton = dataSourceBar.AddPushButton(
          DataIcon("SetManyPersistent"),
          setMany,
          SetManyValues,
          new BarShortcut(Keys.W, "Pick a collection of values."));

        Bar dataModifierBar = panel.AddBar();

        Nomen extract = "Modify.Modify.Extract Data//Extract the persistent data in this parameter to a free floating one.";
        Nomen internalise = "Modify.Modify.Internalise Data//Internalise the data flowing through this parameter as persistent values.";
        Nomen edit = "Modify.Modify.Edit//Edit the values in the persistent data in this parameter.";
        PushButton extractButton = dataModifierBar.AddPushButton(
          DataIcon("ExtractPersistent"),
          extract,
          () =>
          {
            ExtractData();
            UpdateDataEnabledStates();
          });
        PushButton internaliseButton = dataModifierBar.AddPushButton(
          DataIcon("InternalisePersistent"),
          internalise,
          () =>
          {
            InternaliseData();
            UpdateDataEnabledStates();
          },
          new BarShortcut(Keys.I, "Internalise the current data."));
        PushButton editButton = dataModifierBar.AddPushButton(
          DataIcon("EditPersistent"),
          edit,
          () => EditPersistentValues(false, true),
          new BarShortcut(Keys.D2, "Edit the locally defined values."));

        // The order of this array defines the BTN_CLEAR and BTN_INTERNALISE indices.
        _dataBars = new[] { dataSourceBar, dataModifierBar };
        _dataButtons = new[] { clearButton, setOneButton, setManyButton, extractButton, internaliseButton, editButton };

        UpdateDataEnabledStates();
      }
    }

    /// <summary>
    /// Sets enable states from the wiring and the converter. With no wires, every data button
    /// except internalise is enabled, and clear is enabled only when persistent data has paths.
    /// With wires, only internalise is enabled. Both bars are disabled while the converter is pear
    /// or missing. Example: a double converter with no wires and empty persistent data enables set
    /// one, set many, extract and edit.
    /// </summary>
    void UpdateDataEnabledStates()
    {
      // Returns when the Data section was never built, for example on outputs or outside a script
      // parent.
      if (_dataBars is null)
      {
        return;
      }

      bool exists = m_converter is { } x && x.Id != PearConverter.Identity && x.Id != MissingConverter.Identity;
      bool connected = 0 == Inputs.Count;
      foreach (PushButton button in _dataButtons)
      {
        button.Enabled = connected;
      }

      _dataButtons[BTN_CLEAR].Enabled = connected && PersistentDataWeak.PathCount > 0;
      _dataButtons[BTN_INTERNALISE].Enabled = !connected;

      foreach (Bar bar in _dataBars)
      {
        bar.Enabled = exists;
        bar.Invalidate();
      }
    }

    Bar[] _dataBars;
    PushButton[] _dataButtons;

    /// <summary>
    /// Empty persistent data does nothing and records no undo. The undo action is created before
    /// the data is nulled, so it snapshots the old values; then the parameter expires and the
    /// solution restarts.
    /// </summary>
    void ClearData()
    {
      if (0 == PersistentDataWeak.PathCount)
      {
        return;
      }

      AddUndoRecord(new VerbNoun("Clear", "Data"),
        new PersistentDataAction(this, Guid.Empty));
      PersistentDataWeak = null;
      Expire();
      Document?.Solution.Start();
    }

    /// <summary>
    /// Types that cannot be picked open the value editor instead. A cancelled pick returns null and
    /// leaves the data and undo stack untouched. A picked pear becomes a single-item tree.
    /// </summary>
    void SetOneValue()
    {
      if (!CanPick())
      {
        EditPersistentValues(false, true);
        return;
      }

      IPear pear = PickOneItem();
      if (pear is { })
      {
        AddUndoRecord(new VerbNoun("Set", "One"),
          new PersistentDataAction(this, Guid.Empty));
        PersistentDataWeak = Garden.ITreeFromIPears(new[] { pear });
        Expire();
        Document?.Solution.Start();
      }
    }

    /// <summary>
    /// A null tree, or one with zero paths, counts as a cancelled pick and changes nothing.
    /// </summary>
    void SetManyValues()
    {
      if (!CanPick())
      {
        EditPersistentValues(false, true);
        return;
      }

      ITree tree = PickManyItems();
      if (tree is { } && tree.PathCount > 0)
      {
        AddUndoRecord(new VerbNoun("Set", "Many"),
          new PersistentDataAction(this, Guid.Empty));
        PersistentDataWeak = tree;
        Expire();
        Document?.Solution.Start();
      }
    }

    /// <summary>
    /// Runs only with no wires and a document. It creates the standard parameter matching the
    /// converter type, copies the persistent data into it, places it 120 units left of this
    /// parameter's inlet and connects it as the source. Creation, connection and this parameter's
    /// data state go into one ActionList, so a single undo reverts all of them. If no proxy exists
    /// for the type, only the data action is recorded.
    /// </summary>
    void ExtractData()
    {
      if (Inputs.Count > 0)
      {
        return;
      }

      Document doc = Document;
      if (doc is null)
      {
        return;
      }

      ActionList actions = new ActionList();
      ObjectProxy parameterProxy = ObjectProxies.FindByType(GetExtractParameterType());
      AbstractParameter parameter = parameterProxy?.Emit() as AbstractParameter;
      if (parameter is { })
      {
        // A file-path converter makes the extracted text parameter use the open-file flavour.
        if (parameter is TextParameter txtParam && IsFilePath())
        {
          txtParam.Flavour = TextFlavour.OpenFile;
        }

        parameter.PersistentDataWeak = PersistentDataWeak;
        doc.Objects.Add(parameter, ((IParameterAttributes)Attributes).Inlet.Move(-120.0f, 0.0f));
        actions.Add(new CreateObjectAction(parameter));

        Connections.Connect(parameter, this, actions);
      }

      actions.Add(new PersistentDataAction(this, Guid.Empty));
      Expire();

      AddUndoRecord(actions.ToRecord(new VerbNoun("Extract", DisplayName)));
      doc.Solution.Start();
    }

    /// <summary>
    /// Looks up the converter's target type, for example double gives NumberParameter and Brep
    /// gives SurfaceParameter. Types not in the table, such as PointCloud, give GenericParameter.
    /// </summary>
    Type GetExtractParameterType()
    {
      if (m_converter is { } && s_extractParameters.TryGetValue(m_converter.TargetType.Type, out Type type))
      {
        return type;
      }

      return typeof(GenericParameter);
    }

    /// <summary>
    /// With wires, takes the parameter's current solution data. It returns early while the phase is
    /// Irrelevant or Computing, or when there is no state or data. It then disconnects every
    /// source, iterating over a copy because disconnecting changes Inputs. Without wires, the
    /// existing persistent data is reprocessed.
    /// </summary>
    void InternaliseData()
    {
      ActionList doAction = new ActionList();
      ITree tree = PersistentDataWeak;

      if (Inputs.Count > 0)
      {
        if (State is null)
        {
          return;
        }

        switch (State.Phase)
        {
          case Phase.Irrelevant:
          case Phase.Computing:
            return;
        }

        ITree liveData = State.Data.Tree();
        if (liveData is null)
        {
          return;
        }

        foreach (Guid inputGuid in Inputs.ToArray())
        {
          IParameter param = Document?.Objects.FindParameter(inputGuid);
          if (param is { })
          {
            Connections.Disconnect(param, this, doAction);
          }
        }

        tree = liveData;
      }

      // Strips the Rhino Id and IdOrigin metadata so the internalised values no longer carry those
      // references.
      tree = Garden.RemoveMeta(tree, StandardNames.Rhino.Id, StandardNames.Rhino.IdOrigin);

      // When the resulting tree is the same instance as the current persistent data, nothing is
      // recorded or expired.
      if (ReferenceEquals(PersistentDataWeak, tree))
      {
        return;
      }

      doAction.Add(new PersistentDataAction(this, Guid.Empty));
      PersistentDataWeak = tree;
      Expire();
      AddUndoRecord(doAction.ToRecord(new VerbNoun("Internalise", DisplayName)));
      Document?.Solution.Start();
    }

    void AppendNameToInputPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Name"))
      {
        Bar bar = panel.AddBar();
        TextField userNameField = bar.AddTextField(null,
          new Nomen("Variable Name", "Modify the name of the variable backing this parameter.", null, null),
          UserName,
          "Custom Name");
        // The new name is trimmed, and blank or unchanged names are ignored. Otherwise the setter
        // reapplies the script parameters, validation posts any naming warning or error, and the
        // display is expired so the new name is drawn.
        userNameField.TextChanged += (_, newName) =>
        {
          newName = newName.Trim();
          if (string.IsNullOrWhiteSpace(newName))
          {
            return;
          }

          if (VariableName == newName)
          {
            return;
          }

          VariableName = newName;

          ValidateVariableName();

          ExpireDisplay();
        };
      }
    }

    void AppendRequirementToInputPanel(InputPanel panel)
    {
#pragma warning disable CS0612 // Type or member is obsolete
      using (panel.BeginCategory("Variable"))
      {
        if (Kind == Grasshopper2.Parameters.Kind.Input)
        {
          Bar bar = panel.AddBar();
          RadioToggle button = bar.AddRadioToggle(
            null,
            new Nomen("Required", "Specify whether this variable is required. " +
                                  "If true and the parameter contains no values, the component won't run.", "Converters", "Meta"),
            Requirement == Grasshopper2.Parameters.Requirement.MayBeMissing,
            state =>
            {
              Requirement = state ? Grasshopper2.Parameters.Requirement.MayBeMissing : Grasshopper2.Parameters.Requirement.MustExist;
              Document?.Solution.DelayedExpire(this);
            },
            null);

          button.OnColour = OpenColor.Yellow6;
        }
      }
#pragma warning restore CS0612 // Type or member is obsolete
    }

    /// <summary>
    /// Builds the Pick Pears toggle for inputs, the Unwrap Data toggle for outputs and the three
    /// access toggles for both kinds. Unwrap is disabled while access is tree.
    /// </summary>
    void AppendVariableToInputPanel(InputPanel panel, IScriptObject parent)
    {
      using (panel.BeginCategory("Variable"))
      {
        if (Kind == Grasshopper2.Parameters.Kind.Input)
        {
          Bar converterBar = panel.AddBar();
          Nomen nomen = new Nomen("Pick Pears", "Passes IPear instances to input. Pears are used to access the metadata of an item.");
          RadioToggle converterButton = converterBar.AddRadioToggle(
            s_iconPear,
            nomen,
            PicksPears,
            state => SetPicksPears(state, true));
          converterButton.Style = IconTextStyle.Both;
          converterButton.OnColour = OpenColor.Lime3;
        }

        if (Kind == Grasshopper2.Parameters.Kind.Output)
        {
          Bar itemizeBar = panel.AddBar();
          Nomen nomen = new Nomen("Unwrap Data", "Convert collections into proper Grasshopper data trees and twigs.");
          RadioToggle itemizeButton = itemizeBar.AddRadioToggle(
            null,
            nomen,
            ExpandsItems,
            state =>
            {
              if (state == ExpandsItems)
              {
                return;
              }

              // The undo record is taken before ExpandsItems changes, so it holds the old value.
              RecordPropertyUndoEvent(new VerbNoun("Toggle", "Unwrap"), nameof(ExpandsItems));
              ExpandsItems = state;
              Document?.Solution.DelayedExpire(this);
            });
          itemizeButton.OnColour = OpenColor.Lime3;
          itemizeButton.Enabled = !(Grasshopper2.Parameters.Access.Tree == Access);
        }

        if (Kind == Grasshopper2.Parameters.Kind.Input || Kind == Grasshopper2.Parameters.Kind.Output)
        {
          Bar accessBar = panel.AddBar(true);
          Nomen access =
            new Nomen("Item Access", "Values assigned to this output are treated as individual entries, even if they are collection types.", "Access", "Meta");
          Nomen twigAccess =
            new Nomen("Twig Access", "Values assigned to this output are treated as linear collections. Individual values will become single-value lists.", "Access", "Meta");
          Nomen treeAccess =
            new Nomen("Tree Access", "Values assigned to this output are expected to be Grasshopper data trees.", "Access", "Meta");

          // Callbacks with state false are ignored, so only the toggle being switched on changes
          // the access.
          void change(bool state, Grasshopper2.Parameters.Access newAccess)
          {
            if (state)
            {
              SetAccess(newAccess, true);
            }
          }

          RadioToggle itemButton = accessBar.AddRadioToggle(
            StandardIcons.AccessItem(),
            access,
            Grasshopper2.Parameters.Access.Item == Access,
            state => change(state, Grasshopper2.Parameters.Access.Item),
            null);
          RadioToggle twigButton = accessBar.AddRadioToggle(
            StandardIcons.AccessTwig(),
            twigAccess,
            Grasshopper2.Parameters.Access.Twig == Access,
            state => change(state, Grasshopper2.Parameters.Access.Twig));
          RadioToggle treeButton = accessBar.AddRadioToggle(
            StandardIcons.AccessTree(),
            treeAccess,
            Grasshopper2.Parameters.Access.Tree == Access,
            state => change(state, Grasshopper2.Parameters.Access.Tree));

          itemButton.OnColour = OpenColor.Lime4;
          twigButton.OnColour = OpenColor.Lime5;
          treeButton.OnColour = OpenColor.Lime6;
        }
      }
    }

    /// <summary>
    /// Lists the converters for the parent's language and returns without a section when there are
    /// none. Converters are split into rows, an extra locked row is added for cast or missing
    /// converters, and one toggle is made per converter.
    /// </summary>
    void AppendConverterToInputPanel(InputPanel panel)
    {
      IParamValueConverter[] converters = GH2.GetConverters(GetScriptLanguageSpec()).ToArray();
      if (converters.Length == 0)
      {
        return;
      }

      using (panel.BeginCategory(CONVERTER_SECTION))
      {
        List<Bar> bars = new List<Bar>();
        // ReSharper disable once InconsistentNaming
        RadioToggle[] m_options = new RadioToggle[converters.Length];
        // ReSharper disable once InconsistentNaming
        RadioToggle m_locked = null;

        List<List<IParamValueConverter>> groupedConverters = new List<List<IParamValueConverter>>();
        string prevCategory = null;
        bool prevStandalone = false;

        foreach (IParamValueConverter converter in converters)
        {
          bool standalone = IsStandaloneConverter(converter);
          // A new row starts for the first converter, for any standalone converter, right after a
          // standalone one, when the group category changes, or when the row already holds seven.
          // Example: [Pear, int, double, string] in System followed by [Point3d, Line] in Rhino.A
          // gives rows [Pear], [int, double, string] and [Point3d, Line].
          if (0 == groupedConverters.Count || standalone || prevStandalone || GetGroupCategory(converter) != prevCategory || groupedConverters[groupedConverters.Count - 1].Count == CONVERTERS_PER_ROW)
          {
            groupedConverters.Add(new List<IParamValueConverter>());
          }

          prevCategory = GetGroupCategory(converter);
          prevStandalone = standalone;
          groupedConverters[groupedConverters.Count - 1].Add(converter);
        }

        // A cast or missing converter gets its own disabled toggle, shown on, above the grid.
        // Choosing any listed converter switches it off.
        if (m_converter is CastConverter or MissingConverter)
        {
          Bar lockedBar = panel.AddBar();
          bars.Add(lockedBar);
          Nomen nomen = new Nomen(m_converter is CastConverter ? "Direct Cast" : $"{m_converter}",
            GetConverterInfo(m_converter), CONVERTER_SECTION, CONVERTER_SECTION);
          m_locked = lockedBar.AddRadioToggle(
            null,
            nomen,
            true, null);
          m_locked.Style = IconTextStyle.Text;
          m_locked.OnColour = GetConverterColour(m_converter);
          m_locked.Enabled = false;
        }

        // i runs across all groups in the order of converters, so m_options[j] matches
        // converters[j]. The change handler relies on that alignment to turn on exactly the toggle
        // whose converter id equals the pick.
        int i = 0;
        foreach (List<IParamValueConverter> group in groupedConverters)
        {
          Bar selectionBar = panel.AddBar();
          bars.Add(selectionBar);

          // A group holding a single pear or Python dynamic converter shows a text label; every
          // other group shows icons.
          bool standaloneGroup = 1 == group.Count && IsStandaloneConverter(group[0]);

          foreach (IParamValueConverter converter in group)
          {
            // On selection, it clears the locked toggle, syncs every toggle's state and applies
            // the converter with undo. It then refreshes the data buttons, because the converter
            // decides whether their bars are enabled, and redraws all converter bars.
            void change(bool s)
            {
              if (s)
              {
                IParamValueConverter picked = converter;
                m_locked?.SetState(false);
                for (int j = 0; j < m_options.Length; j++)
                {
                  m_options[j].SetState(converters[j].Id == picked.Id);
                }

                SetConverter(converter, true);

                UpdateDataEnabledStates();

                foreach (Bar bar in bars)
                {
                  bar.Invalidate();
                }
              }
            }

            Nomen nomen = new Nomen(converter.Id.Name, GetConverterInfo(converter), CONVERTER_SECTION,
              CONVERTER_SECTION);
            m_options[i] = selectionBar.AddRadioToggle(standaloneGroup ? null : GetConverterIcon(converter),
              nomen, m_converter.Id == converter.Id, change);
            m_options[i].Style = standaloneGroup ? IconTextStyle.Text : IconTextStyle.Icon;
            m_options[i].OnColour = GetConverterColour(converter);
            i++;
          }

          // Icon rows are padded with 24-wide spacers up to CONVERTERS_PER_ROW so columns align
          // across rows.
          if (!standaloneGroup)
          {
            for (int j = group.Count; j < CONVERTERS_PER_ROW; j++)
            {
              selectionBar.AddSpacer(Nomen.Empty, 24);
            }
          }
        }
      }
    }

    /// <summary>
    /// A file-path converter gets the path icon. Otherwise the icon is looked up by target type,
    /// giving null when the type is unlisted.
    /// </summary>
    static IIcon GetConverterIcon(IParamValueConverter converter)
    {
      if (converter is FilePathConverter)
      {
        return StandardIcons.Parameters.Path;
      }

      if (s_converterIcons.TryGetValue(converter.TargetType.Type, out IIcon icon))
      {
        return icon;
      }

      return null;
    }

    /// <summary>
    /// These converters always occupy a row of their own in the converter grid.
    /// </summary>
    static bool IsStandaloneConverter(IParamValueConverter converter) =>
      converter is PearConverter or PythonDynamicConverter;

    /// <summary>
    /// Python converters share rows with System converters for grouping, but GetConverterColour
    /// still gives them a different colour.
    /// </summary>
    static string GetGroupCategory(IParamValueConverter converter) => "Python" == converter.Category ? "System" : converter.Category;

    /// <summary>
    /// Falls back to a generated text. A converter named Integer with no description gives "Convert
    /// data to Integer."
    /// </summary>
    static string GetConverterInfo(IParamValueConverter converter) =>
      !String.IsNullOrEmpty(converter.Description)
        ? converter.Description
        : $"Convert data to {converter.Id.Name}.";

    /// <summary>
    /// Colours toggles by converter category; any category not listed gets Lime3.
    /// </summary>
    static Color GetConverterColour(IParamValueConverter converter)
    {
      switch (converter.Category)
      {
        case "System":
          return OpenColor.Cyan6;
        case "Python":
          return OpenColor.Cyan7;
        case "Rhino.A":
          return OpenColor.Yellow7;
        case "Rhino.B":
          return OpenColor.Yellow8;
        case "Rhino.C":
          return OpenColor.Pink6;
        case "Rhino.D":
          return OpenColor.Pink7;
        case "Annotations":
          return OpenColor.Teal7;
      }

      return OpenColor.Lime3;
    }

    #endregion

    #region Utility Functions

    /// <summary>
    /// The variable name, used in converter and validation messages.
    /// </summary>
    string GetParamRepr() => (this as IScriptParameter).VariableName;

    bool TryGetScriptParent(out IScriptObject parent)
    {
      parent = ParentObject as IScriptObject;
      return parent is { };
    }

    /// <summary>
    /// Takes the language of the script object that owns this parameter's attributes. It returns
    /// LanguageSpec.Any when there is no such parent or its spec is null.
    /// </summary>
    LanguageSpec GetScriptLanguageSpec()
    {
      LanguageSpec spec = LanguageSpec.Any;
      if (Attributes.Owner.ParentObject is IScriptObject parent)
      {
        spec = parent.LanguageSpec ?? spec;
      }

      return spec;
    }

    /// <summary>
    /// Checks the current variable name against the language's syntax and posts at most one
    /// message. Validation is skipped for LanguageSpec.Any or when the language or its support
    /// cannot be found.
    /// </summary>
    void ValidateVariableName()
    {
      IScriptParameter parameter = this;
      LanguageSpec langSpec = GetScriptLanguageSpec();

      if (langSpec == LanguageSpec.Any)
      {
        return;
      }

      ILanguage language = RhinoCode.Languages.QueryLatest(langSpec);
      if (language is null)
      {
        return;
      }

      ISupport support = language.Support;
      if (support is null)
      {
        return;
      }

      string name = GetParamRepr();
      // Earlier warnings and errors keyed by this name are removed first, so a corrected name
      // clears its old message.
      State?.Data?.RemoveMessages(MessageLevel.Warning, name);
      State?.Data?.RemoveMessages(MessageLevel.Error, name);

      bool messageIssue = false;
      MessageLevel level = MessageLevel.Error;

      StringBuilder displayMessage = new StringBuilder();
      string doubleClickSolution = string.Empty;

      // Any kind other than Input is reported as Output.
      displayMessage.Append(Grasshopper2.Parameters.Kind.Input == Kind ? "Input" : "Output");

      // The keyword test runs before the identifier test, so a reserved word never gets the
      // invalid-identifier message as well.
      if (support.Syntax.Keywords.Contains(parameter.VariableName))
      {
        messageIssue = true;
        displayMessage.Append(" parameter \"");
        displayMessage.Append(name);
        displayMessage.Append('\"');

        // Python only gets a warning. Example: an output named class produces "Output parameter
        // "class" is using reserved keyword "class" as variable name." The short text is captured
        // before the extra sentence is appended.
        if (LanguageSpec.Python.Matches(langSpec))
        {
          level = MessageLevel.Warning;
          displayMessage.Append(" is using reserved keyword ");
          displayMessage.Append('\"');
          displayMessage.Append(parameter.VariableName);
          displayMessage.Append('\"');
          displayMessage.AppendLine(" as variable name.");

          doubleClickSolution = displayMessage.ToString();

          displayMessage.Append(" Script either fails to run or might override a builtin function.");
        }
        else
        {
          displayMessage.Append(" can not use reserved keyword ");
          displayMessage.Append('\"');
          displayMessage.Append(parameter.VariableName);
          displayMessage.Append('\"');
          displayMessage.Append(" as variable name.");

          doubleClickSolution = displayMessage.ToString();
        }
      }
      else if (!support.Syntax.IsValidParam(parameter.VariableName))
      {
        messageIssue = true;
        displayMessage.Append(" parameter name \"");
        displayMessage.Append(parameter.VariableName);
        displayMessage.Append("\" is invalid identifier");

        doubleClickSolution = displayMessage.ToString();
      }

      if (false == messageIssue)
      {
        return;
      }

      // The short text is passed as the first argument and the full text as the second.
      switch (level)
      {
        case MessageLevel.Warning:
          {
            State?.Data?.AddMessage(Message.Warning(doubleClickSolution, displayMessage.ToString()));
            break;
          }
        case MessageLevel.Error:
          {
            State?.Data?.AddMessage(Message.Error(doubleClickSolution, displayMessage.ToString()));
            break;
          }
      }
    }

    /// <summary>
    /// Asks the parent script object to reapply its parameters. Nothing happens when the parent is
    /// not a script object.
    /// </summary>
    void UpdateScriptObject()
    {
      IScriptObject component = ParentObject as IScriptObject;
      component?.ParamsApply();
    }

    #endregion

    #region Context

    /// <summary>
    /// Adapts the converter when the script language changes. First, a converter with the same id
    /// is taken from the new language's list, except for file-path converters, which keep their own
    /// instance. Then language-specific remaps are applied, based on the converter held before this
    /// method started.
    /// </summary>
    public void UpdateConverter(LanguageSpec spec)
    {
      spec ??= LanguageSpec.Any;
      IEnumerable<IParamValueConverter> converters = GH2.GetConverters(spec);

      IParamValueConverter prevConverter = m_converter;
      if (prevConverter is { })
      {
        if (prevConverter is not FilePathConverter)
        {
          IParamValueConverter desiredConverter = converters.FirstOrDefault(c => c.Id == prevConverter.Id);
          if (desiredConverter is { })
          {
            SetConverterOrPear(desiredConverter);
          }
        }
      }

      // For Python, pear becomes the configured Python converter, double becomes the Python float
      // converter and non-path string becomes the Python string converter.
      if (LanguageSpec.Python.Matches(spec))
      {
        if (prevConverter is PearConverter)
        {
          SetConverterOrPear(GH2.GetConfiguredPythonConverter());
        }
        else if (prevConverter?.TargetType.Type == typeof(double))
        {
          SetConverterOrPear(GH2.PythonFloatConverter);
        }
        else if (prevConverter?.TargetType.Type == typeof(string) && prevConverter is not FilePathConverter)
        {
          SetConverterOrPear(GH2.PythonStringConverter);
        }
      }
      else if (LanguageSpec.CSharp.Matches(spec))
      {
        if (prevConverter is PythonDynamicConverter)
        {
          SetConverterOrPear(GH2.PearConverter);
        }
        else if (prevConverter?.TargetType.Type == typeof(double))
        {
          SetConverterOrPear(GH2.DoubleConverter);
        }
        else if (prevConverter?.TargetType.Type == typeof(string) && prevConverter is not FilePathConverter)
        {
          SetConverterOrPear(GH2.StringConverter);
        }
      }
      else if (m_converter is null)
      {
        SetConverterOrPear(GH2.PearConverter);
      }
    }

    /// <summary>
    /// Sets the converter the language offers for a given type. A file-path converter is kept when
    /// the new converter targets Any or the same type. With no offered converter, a specific type
    /// gets a CastConverter and Any falls back to pear through null.
    /// </summary>
    public void UpdateConverter(LanguageSpec spec, ParamType paramType)
    {
      IParamValueConverter prevConverter = m_converter;
      if (GH2.TryGetConverter(spec, paramType.Type, out IParamValueConverter converter))
      {
        if (prevConverter is FilePathConverter && (converter.TargetType == ParamType.Any || converter.TargetType == prevConverter.TargetType))
        {
          return;
        }

        SetConverterOrPear(converter);
      }
      else
      {
        if (ParamType.Any != paramType)
        {
          SetConverterOrPear(new CastConverter(paramType));
        }
        else
        {
          SetConverterOrPear(null);
        }
      }
    }

    /// <summary>
    /// Outputs report the generic target type for their access without pears. Inputs ask the
    /// converter, passing PicksPears.
    /// </summary>
    public ParamType GetParamType()
    {
      switch (Kind)
      {
        case Grasshopper2.Parameters.Kind.Output:
          return ParamConverterExtensions.GetTargetType(Access, false);
        default:
          return m_converter?.GetTargetType(Access, PicksPears) ?? ParamConverterExtensions.GetTargetType(Access, PicksPears);
      }
    }

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // When a document URI is available, a file-path converter is rebuilt from the current one
      // and that URI on every solution.
      if (m_converter is FilePathConverter pathConv && GH2.TryGetDocumentUri(Document, out Uri uri))
      {
        SetConverterOrPear(new FilePathConverter(pathConv, uri));
      }

      // A missing converter adds an error message to every solution result.
      if (m_converter is MissingConverter missingConv)
      {
        intermediateResult.AddMessage(Message.Error("Missing Converter", missingConv.MissingMessage));
      }

      return base.ProcessResult(solution, intermediateResult);
    }

    #endregion

    #region Pickers

    /// <summary>
    /// Returns the first pear only when the tree holds exactly one leaf; zero or several leaves
    /// give null.
    /// </summary>
    static Grasshopper2.Data.IPear PickOne(ITree tree) => tree is { LeafCount: 1 } ? tree.Pears[0] : null;
    bool IsFilePath() => m_converter is FilePathConverter;

    /// <summary>
    /// Opens a single-file dialog. Cancelling returns null; a chosen file becomes a pear holding
    /// its path string.
    /// </summary>
    IPear PickOneFile()
    {
      OpenFileDialog dlg = new OpenFileDialog
      {
        MultiSelect = false,
        Title = "Select file…"
      };
      if (DialogResult.Ok != dlg.ShowDialog(Editor.ThisOrRhino))
      {
        return null;
      }

      return Garden.Pear(dlg.FileName);
    }

    ITree PickManyFiles()
    {
      OpenFileDialog dlg = new OpenFileDialog
      {
        MultiSelect = true,
        Title = "Select files…"
      };
      if (DialogResult.Ok != dlg.ShowDialog(Editor.ThisOrRhino))
      {
        return null;
      }

      return Garden.TreeFromList(dlg.Filenames);
    }


    /// <summary>
    /// The last chosen transform kind is kept in CustomValues under "PickType", so the next
    /// transform pick starts from it. It defaults to 0 when nothing is stored.
    /// </summary>
    StandardPickers.TransformType GetPickTransformType()
    {
      return (StandardPickers.TransformType)CustomValues.Get("PickType", 0);
    }

    void SetPickTransformType(StandardPickers.TransformType transformType)
    {
      CustomValues.Set("PickType", (int)transformType);
    }

    /// <summary>
    /// File-path converters can always pick files; other converters need a target type listed in
    /// s_pickableTypes.
    /// </summary>
    bool CanPick() => IsFilePath() || s_pickableTypes.Contains(GetPickType());

    Type GetPickType()
    {
      // Relies on m_converter never being null.
      return m_converter.TargetType.Type;
    }

    /// <summary>
    /// Handles curve, mesh and the surface family with the standard parameter pickers. Any other
    /// type returns null, which callers treat as nothing picked.
    /// </summary>
    ITree PickTree(bool allowMultiple)
    {
      Type goalType = GetPickType();

      //Curve
      if (typeof(Curve) == goalType)
      {
        return CurveParameter.PickCurves(allowMultiple, null);
      }

      //Mesh
      if (typeof(Mesh) == goalType)
      {
        return MeshParameter.PickMeshes(allowMultiple, null);
      }

      //Surface
      if (typeof(Surface) == goalType ||
          typeof(Brep) == goalType ||
          typeof(SubD) == goalType ||
          typeof(Extrusion) == goalType)
      {
        return SurfaceParameter.PickSurfaces(allowMultiple, false, null);
      }

      return null;
    }

    /// <summary>
    /// Repeats plane picks until one does not succeed. Planes already picked are previewed through
    /// a PostDrawObjects handler. The finally block removes the handler and redraws, even after an
    /// exception, so the preview disappears. It returns null when no plane was picked.
    /// </summary>
    static Tree<Plane> PickManyPlanes()
    {
      List<Plane> planes = new List<Plane>();
      DisplayPipeline.PostDrawObjects += OnPostDrawObjects;
      try
      {
        Plane plane = default;
        while (true)
        {
          if (StandardPickers.GetPlane(out plane) != Result.Success)
          {
            break;
          }

          planes.Add(plane);

          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
        }

        return planes.Count > 0 ? Garden.TreeFromList(planes) : null;
      }
      finally
      {
        DisplayPipeline.PostDrawObjects -= OnPostDrawObjects;
        RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
      }

      void OnPostDrawObjects(object sender, DrawEventArgs e)
      {
        foreach (Plane plane in planes)
        {
          e.Display.DrawPlane(plane, OpenColor.Red8, 2, OpenColor.Green8, 2, OpenColor.Flat6, 1, 3);
        }
      }
    }

    /// <summary>
    /// Repeats box picks until one fails, previewing each box's edges in a CustomDisplay that is
    /// disposed when the method returns. It returns null when no box was picked.
    /// </summary>
    static Tree<Box> PickManyBoxes()
    {
      List<Box> boxes = new List<Box>();
      Box box = default;
      using (CustomDisplay cd = new CustomDisplay(true))
      {
        while (true)
        {
          if (StandardPickers.GetBox(out box) != Result.Success)
          {
            break;
          }

          boxes.Add(box);
          Point3d[] corners = box.GetCorners();
          // The indexing assumes corners 0–3 form the bottom face and 4–7 the top, as
          // Box.GetCorners returns them. Each i adds a bottom edge, a vertical edge and a top
          // edge; for i=3 these are 3–0, 3–7 and 7–4, giving 12 edges over the loop.
          for (int i = 0; i < 4; i++)
          {
            cd.AddLine(new Line(corners[i], corners[(i + 1) % 4]));
            cd.AddLine(new Line(corners[i], corners[i + 4]));
            cd.AddLine(new Line(corners[i + 4], corners[(i + 1) % 4 + 4]));
          }

          RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
        }

        return boxes.Count > 0 ? Garden.TreeFromList(boxes) : null;
      }
    }

    /// <summary>
    /// File paths use a dialog without starting a Rhino getter. Otherwise a failed BeginRhinoGetter
    /// returns null, the target type picks the matching Rhino prompt, and a cancelled prompt
    /// returns null. Types with no prompt here go through PickTree and PickOne.
    /// </summary>
    protected override Grasshopper2.Data.IPear PickOneItem()
    {
      if (IsFilePath())
      {
        return PickOneFile();
      }

      if (!Editor.BeginRhinoGetter())
      {
        return null;
      }

      Type goalType = GetPickType();
      if (typeof(Point3d) == goalType)
      {
        if (Result.Success != RhinoGet.GetPoint("Pick a point", true, out Point3d point))
        {
          return null;
        }

        return Garden.Pear(point);
      }

      if (typeof(Line) == goalType)
      {
        Line line = default;
        if (Result.Success != StandardPickers.GetLine(out line))
        {
          return null;
        }

        return Garden.Pear(line);
      }

      if (typeof(Circle) == goalType)
      {
        Circle circle = default;
        if (Result.Success != StandardPickers.GetCircle(out circle))
        {
          return null;
        }

        return Garden.Pear(circle);
      }

      if (typeof(Arc) == goalType)
      {
        Arc arc = default;
        if (Result.Success != StandardPickers.GetArc(out arc))
        {
          return null;
        }

        return Garden.Pear(arc);
      }

      if (typeof(Polyline) == goalType)
      {
        if (Result.Success != StandardPickers.GetPolyline(out Polyline polyline))
        {
          return null;
        }

        return Garden.Pear(polyline);
      }

      if (typeof(Rectangle3d) == goalType)
      {
        Rectangle3d rect = default;
        if (Result.Success != StandardPickers.GetRectangle(out rect))
        {
          return null;
        }

        return Garden.Pear(rect);
      }

      if (typeof(Plane) == goalType)
      {
        Plane pln = default;
        if (Result.Success != StandardPickers.GetPlane(out pln))
        {
          return null;
        }

        return Garden.Pear(pln);
      }

      if (typeof(Box) == goalType)
      {
        Box box = default;
        if (Result.Success != StandardPickers.GetBox(out box))
        {
          return null;
        }

        return Garden.Pear(box);
      }

      if (typeof(Transform) == goalType)
      {
        // The transform kind is passed by ref so the user's choice in the prompt is stored for the
        // next pick.
        StandardPickers.TransformType type = GetPickTransformType();
        Transform xform = default;
        if (Result.Success != StandardPickers.GetTransform(ref type, out xform))
        {
          return null;
        }

        SetPickTransformType(type);
        return Garden.Pear(xform);
      }

      if (typeof(Guid) == goalType)
      {
        // Imports the id of one selected object, limited to the ObjectTypes filter.
        if (Result.Success != RhinoGet.GetOneObject("Object whose ID to import.", false, ObjectTypes, out ObjRef objRef))
        {
          return null;
        }

        return Garden.Pear(objRef.ObjectId);
      }

      return PickOne(PickTree(false));
    }

    /// <summary>
    /// Mirrors PickOneItem for several values. Points come back as a tree directly; planes and
    /// boxes use the repeat-until-cancel loops; every other result is wrapped with TreeFromList. A
    /// failed prompt returns null.
    /// </summary>
    protected override ITree PickManyItems()
    {
      if (IsFilePath())
      {
        return PickManyFiles();
      }

      if (!Editor.BeginRhinoGetter())
      {
        return null;
      }

      Type goalType = GetPickType();
      if (typeof(Point3d) == goalType)
      {
        if (Result.Success != StandardPickers.GetManyPoints(out Tree<Point3d> points))
        {
          return null;
        }

        return points;
      }

      if (typeof(Line) == goalType)
      {
        if (Result.Success != StandardPickers.GetLines(out Line[] lines))
        {
          return null;
        }

        return Garden.TreeFromList(lines);
      }

      if (typeof(Circle) == goalType)
      {
        if (Result.Success != StandardPickers.GetCircles(out Circle[] circles))
        {
          return null;
        }

        return Garden.TreeFromList(circles);
      }

      if (typeof(Arc) == goalType)
      {
        if (Result.Success != StandardPickers.GetArcs(out Arc[] arcs))
        {
          return null;
        }

        return Garden.TreeFromList(arcs);
      }

      if (typeof(Polyline) == goalType)
      {
        if (Result.Success != StandardPickers.GetPolylines(out Polyline[] polylines))
        {
          return null;
        }

        return Garden.TreeFromList(polylines);
      }

      if (typeof(Rectangle3d) == goalType)
      {
        if (Result.Success != StandardPickers.GetAdjacentRectangles(out Rectangle3d[] rects))
        {
          return null;
        }

        return Garden.TreeFromList(rects);
      }

      if (typeof(Transform) == goalType)
      {
        StandardPickers.TransformType type = GetPickTransformType();
        Transform[] xforms = null;
        if (Result.Success != StandardPickers.GetTransforms(ref type, out xforms))
        {
          return null;
        }

        SetPickTransformType(type);
        return Garden.TreeFromList(xforms);
      }

      if (typeof(Plane) == goalType)
      {
        return PickManyPlanes();
      }

      if (typeof(Box) == goalType)
      {
        return PickManyBoxes();
      }

      if (typeof(Guid) == goalType)
      {
        if (Result.Success != RhinoGet.GetMultipleObjects("Objects whose ID to import.", false, ObjectTypes, out ObjRef[] objRefs))
        {
          return null;
        }

        // Each selected object reference becomes a pear holding its ObjectId.
        return Garden.TreeFromPears<Guid>(objRefs.Convert(objRef => Garden.Pear(objRef.ObjectId)));
      }

      return PickTree(true);
    }

    #endregion

    #region Icons

    /// <summary>
    /// Loads the named icon from the resources of the assembly that defines Instances.
    /// </summary>
    static IIcon DataIcon(string name) => AbstractIcon.FromResource(name, typeof(Instances));

    #endregion
  }
}
