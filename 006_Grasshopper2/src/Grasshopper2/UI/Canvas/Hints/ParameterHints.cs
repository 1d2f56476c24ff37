/*
 * Defines the floating tip texts the canvas can show for particular object types, each as a small
 * Hint subclass that passes its text and Kind.Floating to the base constructor. Most classes only
 * bind a text to a type through the generic argument. A few override Applies to narrow which
 * objects get the tip, and some override Draw to move the anchor point before the base class
 * draws. Several checks read members of an object's Attributes through dynamic, so an attributes
 * type lacking the member makes the hint not apply, or keeps the default position.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints
{
  #region Object-Specific Hints
  internal sealed class CherryPickerFieldHint : Hint<CherryPickerObject>
  {
    /// <summary>
    /// The \n breaks set the line layout of the floating text by hand.
    /// </summary>
    public CherryPickerFieldHint() : base("Double-click a field to\nedit its selection rule.", Kind.Floating) { }
  }

  internal sealed class PathMapperFieldHint : Hint<PathMapperObject>
  {
    public PathMapperFieldHint() : base("Double-click a mapping\nrule to edit it.", Kind.Floating) { }
  }

  internal sealed class GeometryStashNameHint : Hint<GeometryStashObject>
  {
    public GeometryStashNameHint() : base("Double-click the name\nto rename this stash.", Kind.Floating) { }
  }

  internal sealed class ValueObjectFieldHint : Hint<ValueObject>
  {
    public ValueObjectFieldHint() : base("Double-click the text\nto start editing it.", Kind.Floating) { }
  }
  #endregion

  #region Zooming Hints
  internal sealed class ComponentZuiHint : Hint<Components.Component>
  {
    /// <summary>
    /// Fixed IO identifier of one component type that is excluded by its IoId rather than by class;
    /// it is compared against the id GrasshopperIO reports for the object's runtime type.
    /// </summary>
    private static readonly Guid DissolveTupleId = new Guid("00000000-39f1-4ad5-b699-015d1d796345");

    public ComponentZuiHint() : base("Zoom in on this\ncomponent to\nadd or remove\nparameters.", Kind.Floating) { }
    /// <summary>
    /// Untyped filter: rejects graph mapper, constraint, data-from-file and modular components
    /// outright, as well as any type whose registered IO id equals DissolveTupleId. A type with no
    /// IO id passes that test. Only objects that pass every test go on to the base check.
    /// </summary>
    public override bool Applies(IDocumentObject obj)
    {
      // Excuse me while I spew this little monster of a switch-less condition.
      return
        obj is not Components.Standard.GraphMapperComponent         &&
        obj is not Components.Standard.ConstraintComponent          &&
        obj is not Components.Standard.DataFromFile                 &&
        obj is not Components.ModularComponent                      &&
        (!IO.TryGetIoId(obj.GetType(), out var id) || id != DissolveTupleId) &&
        base.Applies(obj);
    }
    /// <summary>
    /// Typed filter: only components that report support for variable parameters get the zoom tip.
    /// </summary>
    public override bool Applies(Components.Component obj) => obj.SupportsVariableParameters;
  }
  #endregion

  #region File Hints
  internal sealed class DataFromFileHint : Hint<Components.Standard.DataFromFile>
  {
    public DataFromFileHint() : base("Use this component to\nimport Grasshopper 1.0\ndata from a *.ghdata file.", Kind.Floating) { }
  }

  internal sealed class DataToFileHint : Hint<Components.Standard.DataToFile>
  {
    public DataToFileHint() : base("Use this component\nto export data to a\n*.ghdata file compatible\nwith Grasshopper 1.0.", Kind.Floating) { }
  }
  #endregion

  #region Graph Object Hints
  internal sealed class GraphSortingHint : Hint<QuickGraphObject>
  {
    public GraphSortingHint() : base("Use the 'Sort' or 'Reverse'\nmodifiers in the graph menu\nto adjust the drawn graphs.", Kind.Floating) { }
  }
  #endregion

  #region General Parameter Hints
  internal sealed class InputObjectHint : Hint<IParameter>
  {
    public InputObjectHint() : base("Click on this bar\nto show the input\nUI for this object.", Kind.Floating) { }
    /// <summary>
    /// ShowUiButton is read late-bound. When the attributes lack that member or it doesn't convert
    /// to bool, the runtime binder throws, the empty catch swallows it, and the hint does not
    /// apply.
    /// </summary>
    public override bool Applies(IParameter obj)
    {
      try
      {
        dynamic param = obj.Attributes;
        return param.ShowUiButton;
      }
      catch { }
      return false;
    }
    /// <summary>
    /// Centres the hint horizontally on the UI button by taking the middle X of UiButtonBounds. If
    /// that lookup fails, the caller's point is used unchanged. Since point is a struct parameter,
    /// the change affects only this call.
    /// </summary>
    public override void Draw(Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.Color colour, global::Eto.Drawing.PointF point, IParameter obj)
    {
      try
      {
        dynamic param = obj.Attributes;
        global::Eto.Drawing.RectangleF bounds = param.UiButtonBounds;
        point.X = bounds.MiddleX;
      }
      catch { }
      base.Draw(context, font, colour, point, obj);
    }
  }

  internal sealed class ListenWildcardHint : Hint<Listen>
  {
    public ListenWildcardHint() : base("Use * or ? wildcards in the name\nto collect data from a variety\nof shouting objects.", Kind.Floating) { }
  }

  internal sealed class ListenDependencyHint : Hint<Listen>
  {
    public ListenDependencyHint() : base("Set a file dependency here\nto collect data from another\ngrasshopper file.", Kind.Floating) { }
  }

  internal sealed class ModularComponentHint : Hint<Components.ModularComponent>
  {
    /// <summary>
    /// Overrides Applies only to hand straight back to the base check, so the type argument alone
    /// decides.
    /// </summary>
    public override bool Applies(Components.ModularComponent obj) => base.Applies(obj);
    public ModularComponentHint() : base("Many inputs and outputs\ncan be hidden and shown\nvia the component menu.", Kind.Floating) { }
  }
  #endregion

  #region Navigation Hints
  internal sealed class NestedGestureHint : Hint<DocumentObject>
  {
    public NestedGestureHint() : base("Hold Shift to enable\ntrackpad gesture navigation\nof this object.", Kind.Floating) { }
    /// <summary>
    /// Shows whenever the attributes support nested navigation with at least one motion type, no
    /// matter which.
    /// </summary>
    public override bool Applies(DocumentObject obj) => obj.Attributes is INestedNavigation nav && nav.MotionTypes != MotionType.None;
  }

  internal sealed class NestedPanningHint : Hint<IParameter>
  {
    public NestedPanningHint() : base("Use Shift+RMB to\npan the contents\nof this object.", Kind.Floating) { }
    public override bool Applies(IParameter obj)
    {
      if (obj.Attributes is INestedNavigation nav)
      {
        // Any one of the three pan flags is enough; attributes without INestedNavigation never
        // qualify.
        if (nav.MotionTypes.HasFlag(MotionType.PanHorizontal) ||
            nav.MotionTypes.HasFlag(MotionType.PanVertical)   ||
            nav.MotionTypes.HasFlag(MotionType.Pan)) return true;
      }
      return false;
    }
  }

  internal sealed class AnimatableHint : Hint<DocumentObject>
  {
    public AnimatableHint() : base("This object can be animated.\nClick the ▶️ button\non the object menu.", Kind.Floating) { }
    /// <summary>
    /// The test is the runtime interface, so any DocumentObject that implements IAnimatableObject
    /// qualifies.
    /// </summary>
    public override bool Applies(DocumentObject obj) => obj is Grasshopper2.Animation.IAnimatableObject;
  }

  internal sealed class NestedZoomingHint : Hint<IParameter>
  {
    public NestedZoomingHint() : base("Use Shift+Ctrl+RMB\nto zoom the contents\nof this object.", Kind.Floating) { }
    public override bool Applies(IParameter obj)
    {
      // Requires the Zoom flag specifically; navigation with only pan flags gets NestedPanningHint
      // instead.
      if (obj.Attributes is INestedNavigation nav && nav.MotionTypes.HasFlag(MotionType.Zoom)) return true;
      return false;
    }
  }
  #endregion

  #region Panel Hints
  internal sealed class PanelColumnsHint : Hint<DataPanelObject>
  {
    public PanelColumnsHint() : base("Toggle the 'Show Columns'\noption in the panel menu\nto show all values vertically.", Kind.Floating) { }
  }

  internal sealed class PanelInputHint : Hint<DataPanelObject>
  {
    public PanelInputHint() : base("Panels cannot be used\nto input values. Use\nthe 'Value Object' or\nthe 'Text Input' instead.", Kind.Floating) { }
  }

  internal sealed class PanelPanHint : Hint<DataPanelObject>
  {
    public PanelPanHint() : base("Use Shift+RMB to pan\nthe contents of the\npanel if they exceed\nthe panel height.", Kind.Floating) { }
  }
  #endregion

  #region Special Objects
  internal sealed class PresetPickerHint : Hint<PresetPickerObject>
  {
    public PresetPickerHint() : base("Connect this object to\nan input parameter to\nchoose from its available\npresets. Note that only\nsome parameters have\ndefined presets.", Kind.Floating) { }
  }

  internal sealed class ProtractorDiscHint : Hint<ProtractorObject>
  {
    public ProtractorDiscHint() : base("Stretch the protractor\nhorizontally to show\nmore accurate dials.", Kind.Floating) { }
  }
  internal sealed class ProtractorUnitHint : Hint<ProtractorObject>
  {
    public ProtractorUnitHint() : base("Switch between different\navailable angle units via\nthe protractor menu.", Kind.Floating) { }
  }
  #endregion

  #region Relay Hints
  internal sealed class RelayDeleteHint : Hint<Relay>
  {
    public RelayDeleteHint() : base("Deleting connected relays\nwill reinstate all connections.", Kind.Floating) { }
  }

  internal sealed class RelayFrozenHint : Hint<Relay>
  {
    public RelayFrozenHint() : base("Double-click the relay to\nfreeze or thaw it. Frozen\nrelays transmit old data.", Kind.Floating) { }
  }

  internal sealed class RelayInsertHint : Hint<Relay>
  {
    public RelayInsertHint() : base("Drop a relay directly\nonto a wire to insert\nit there.", Kind.Floating) { }
  }

  internal sealed class RelayNameHint : Hint<Relay>
  {
    public RelayNameHint() : base("Custom names assigned\nto relays will be inherited\nby all unnamed down-\nstream relays.", Kind.Floating) { }
  }
  #endregion

  #region Resize Hints
  internal sealed class ResizeHorizontallyHint : Hint<IParameter>
  {
    public ResizeHorizontallyHint() : base("Click and drag the middle\ngrip to horizontally resize\nthis object.", Kind.Floating) { }
    /// <summary>
    /// Applies when the attributes also allow vertical resizing, which points the user at the
    /// middle grip. A missing or non-bool member makes this and the hint below both return false.
    /// </summary>
    public override bool Applies(IParameter obj)
    {
      try
      {
        dynamic param = obj.Attributes;
        return param.AllowVerticalResize;
      }
      catch { }
      return false;
    }
    public override void Draw(Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.Color colour, global::Eto.Drawing.PointF point, IParameter obj)
    {
      // Anchors the hint 8 units left of the right edge of the attribute bounds, e.g. bounds
      // ending at X=200 put it at X=192; the caller's Y is kept.
      point.X = obj.Attributes.Bounds.Right - 8f;
      base.Draw(context, font, colour, point, obj);
    }
  }

  internal sealed class ResizeOnlyHorizontallyHint : Hint<IParameter>
  {
    public ResizeOnlyHorizontallyHint() : base("Click and drag this grip\nto horizontally resize\nthis object.", Kind.Floating) { }
    /// <summary>
    /// Mirror of the previous check: it applies only when AllowVerticalResize is false. For any
    /// attributes exposing that bool, exactly one of the two resize hints applies.
    /// </summary>
    public override bool Applies(IParameter obj)
    {
      try
      {
        dynamic param = obj.Attributes;
        return !param.AllowVerticalResize;
      }
      catch { }
      return false;
    }
    public override void Draw(Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.Color colour, global::Eto.Drawing.PointF point, IParameter obj)
    {
      point.X = obj.Attributes.Bounds.Right - 8f;
      base.Draw(context, font, colour, point, obj);
    }
  }
  #endregion
}
