using Eto.Drawing;
using Grasshopper.Components;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Interop;
using Grasshopper.Parameters;
using Grasshopper.SpecialObjects;
using Grasshopper.UI;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using GrasshopperIO;
using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// A special document object that wraps one or more objects and manages connections and layouts.
  /// </summary>
  public sealed class MultiObjectWrapper : DocumentObject
  {
    private IDocumentObject[] _objects;

    /// <summary>
    /// Wraps objects for placement only. Attaching it to a document throws, as
    /// DocumentChangedHandler shows.
    /// </summary>
    public MultiObjectWrapper(string title, params IDocumentObject[] objects) : base(Nomen.Empty)
    {
      if (!string.IsNullOrWhiteSpace(title))
        CustomValues.Set("Title", title);

      if(objects.IsNullOrEmpty())
        _objects = new IDocumentObject[0];
      else
        _objects = objects;

      DocumentChanged += DocumentChangedHandler;
    }

    /// <summary>
    /// Returns a fresh array on each call. Null entries and objects that are not their own
    /// FoundingObject are dropped, and duplicate references are removed. When a title is set, a new
    /// green Group around the survivors is appended last.
    /// </summary>
    public IDocumentObject[] Objects
    {
      get
      {
        var prune = _objects.Duplicate();
        // Clean
        for (int i = prune.Length - 1; i >= 0; i--)
          if (prune[i] is null || !ReferenceEquals(prune[i], prune[i].FoundingObject))
            prune = prune.RemoveAt(i);

        // Deduplicate
        for (int i = prune.Length - 1; i > 0; i--)
          for (int j = i - 1; j >= 0; j--)
            if (ReferenceEquals(prune[i], prune[j]))
            {
              prune = prune.RemoveAt(i);
              break;
            }

        var title = CustomValues.Get("Title", string.Empty);
        if (!string.IsNullOrWhiteSpace(title))
        {
          var group = new Group(Eto.Drawing.OpenColor.Family.Green, prune)
          {
            UserName = title
          };
          prune = prune.Append(group);
        }

        return prune;
      }
    }

    /// <summary>
    /// Adds a new object to the collection of objects managed by this wrapper.
    /// When the wrapper object is placed on a canvas, it will also place all objects on that same canvas.
    /// </summary>
    /// <param name="name">Object name. This is a name that can later be used by <see cref="Connect"/>. May be null.</param>
    /// <param name="obj">Manager object to be to be added to the object list.</param>
    public void Add(string name, IDocumentObject obj)
    {
      if (!string.IsNullOrWhiteSpace(name))
      {
        obj.CustomValues.Set("MultiObjectWrapperName", name);
      }

      _objects = _objects.Append(obj);
    }

    /// <summary>
    /// Names may end in "[n]" to pick a parameter index, as in "Slider" or "Comp[2]". A named
    /// object that is itself a parameter is used directly; otherwise the index selects an output on
    /// the source and an input on the target.
    /// </summary>
    public void Connect(string source, string target, OCD.Fixed fix = OCD.Fixed.Left, int verticalMotion = 0)
    {
      source = ParseName(source, out int outIndex);
      target = ParseName(target, out int inIndex);
      var sourceObj = Find(source);
      var targetObj = Find(target);

      var sourceParam = sourceObj as IParameter ?? Find(source, outIndex);
      var targetParam = targetObj as IParameter ?? Find(inIndex, target);
      Connections.Connect(sourceParam, targetParam);

      // Alignment always uses Left; fix only decides which side receives the vertical move.
      OCD.AlignObjects(sourceParam, targetParam, OCD.Fixed.Left);

      if(verticalMotion != 0)
      {
        if (fix == OCD.Fixed.Right)
          sourceObj.Attributes.Move(0, verticalMotion);
        else
          targetObj.Attributes.Move(0, verticalMotion);
      }
    }

    /// <summary>
    /// For example, "Comp[2]" returns "Comp" with index 2. Without brackets the index stays -1. A
    /// non-numeric value between the brackets makes int.Parse throw.
    /// </summary>
    private string ParseName(string name, out int index)
    {
      index = -1;

      if (name.EndsWith("]"))
      {
        int paramIndex = name.LastIndexOf('[');
        index = int.Parse(name.Substring(paramIndex + 1, name.Length - paramIndex - 2));
        name = name.Substring(0, paramIndex);
      }

      return name;
    }

    /// <summary>
    /// When the source has modifiers or an expression, a new parameter of the same registered type
    /// is inserted before dest to carry them. Otherwise the source settings go straight onto dest.
    /// </summary>
    public IParameter Extract([CanBeNull] string name, IGH_Param source)
    {
      var mods = source.Modifiers;
      var expr = source.Expression;

      name = ParseName(name, out int index);
      var dest = Find(name, index);
      Guid id = default;
      if (!mods.IsEmpty || !string.IsNullOrWhiteSpace(expr))
      {
        if (GrasshopperIO.IO.TryGetIoId(dest.GetType(), ref id, false))
        {
          var proxy = ObjectProxies.FindById(id);
          if (proxy?.Emit(null) is IParameter param)
          {
            Add(null, param);
            source.Transfer(param);
            Connections.Connect(dest, param);
            OCD.AlignObjects(dest, param, OCD.Fixed.Left);
            return param;
          }
        }
      }
      source.Transfer(dest);
      return dest;
    }

    /// <summary>
    /// Returns the first object whose stored name matches ordinally, or null. Objects added without
    /// a name match only an empty name.
    /// </summary>
    public IDocumentObject Find(string name)
    {
      for (int i = 0; i < _objects.Length; i++)
        if (string.Equals(_objects[i].CustomValues.Get("MultiObjectWrapperName", string.Empty), name, StringComparison.Ordinal))
          return _objects[i];

      return null;
    }

    /// <summary>
    /// Finds an output parameter on an object managed by this object.
    /// </summary>
    /// <param name="name">Name for the container object. Must have previously been specified when added via <see cref="Add"/>.</param>
    /// <param name="outputIndex">Output index.</param>
    /// <returns>Output parameter or null if no suitable parameter was found.</returns>
    public IParameter Find(string name, int outputIndex)
    {
      for (int i = 0; i < _objects.Length; i++)
        if (_objects[i] is Component comp && string.Equals(_objects[i].CustomValues.Get("MultiObjectWrapperName", string.Empty), name, StringComparison.Ordinal))
        {
          return comp.Parameters.Output(outputIndex);
        }


      return null;
    }

    /// <summary>
    /// Finds an input parameter on an object managed by this object.
    /// </summary>
    /// <param name="name">Name for the container object. Must have previously been specified when added via <see cref="Add"/>.</param>
    /// <param name="inputIndex">Input index.</param>
    /// <returns>Input parameter or null if no suitable parameter was found.</returns>
    public IParameter Find(int inputIndex, string name)
    {
      for (int i = 0; i < _objects.Length; i++)
        if (_objects[i] is Component comp && string.Equals(_objects[i].CustomValues.Get("MultiObjectWrapperName", string.Empty), name, StringComparison.Ordinal))
        {
          return comp.Parameters.Input(inputIndex);
        }

      return null;
    }

    /// <summary>
    /// Picks one of two proxy ids depending on whether the source uses degrees. Any exception while
    /// reading that flag falls back to the first id.
    /// </summary>
    public Component AddAngle([CanBeNull] string name, IGH_Param source)
    {
      var externalGuid = new Guid("00000000-D78A-4771-9C11-7FF4B7D3B668");
      try
      {
        if(source.UnderlyingObject.UseDegrees)
          externalGuid = new Guid("00000000-F423-4FFE-AAF2-D1B8A024B445");
      }
      catch { }

      var proxy = ObjectProxies.FindById(externalGuid);

      if (proxy?.Emit(null) is Component comp)
      {
        name = ParseName(name, out int index);
        var dest = Find(index, name);
        source.Transfer(comp.Parameters.Input(0));
        Connections.Connect(comp.Parameters.Output(0), dest);
        OCD.AlignObjects(comp, dest, OCD.Fixed.Right);
        return comp;
      }

      return null;
    }

    public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;

    private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
    {
      if (!(e.NewDocument is null))
      {
        string msg = $"{nameof(MultiObjectWrapper)} objects may never be added to documents.";
        Logger.Add(Level.Error, msg);
        throw new UpgradeException(msg);
      }
    }

    /// <summary>
    /// Always reports no connections, because the wrapper itself is never wired.
    /// </summary>
    public override IObjectConnectivity Connectivity => new ObjectConnectivity(InstanceId);

    public override SolutionData Compute(Solution solution, CallStack stack)
    {
      return null;
    }

    public override void Expire() { /* Do nothing */ }
    protected override IAttributes CreateAttributes() => new LocalAttributes(this);

    private sealed class LocalAttributes : Attributes<MultiObjectWrapper>
    {
      public LocalAttributes(MultiObjectWrapper owner) : base(owner)
      {
        Bounds = new RectangleF(0, 0, 30, 30);
      }

      protected override void Draw(Context context, Skin skin, Capsule capsule)
      {
        context.Graphics.DrawShape(capsule.Slab, OpenColor.Grape6);
      }

      public override void Invalidate()
      {
        // Called whenever the layout of this object must be refreshed.
      }

      public override void Layout(Shape shape)
      {
      }

      /// <summary>
      /// Bounds are shifted by the pivot delta, which keeps the fixed 30 by 30 box attached to the
      /// pivot.
      /// </summary>
      protected override void PivotMoved(PointF oldPivot, PointF newPivot)
      {
        Bounds = Bounds.Move(newPivot.X - oldPivot.X, newPivot.Y - oldPivot.Y);
      }
    }
  }
}
