/*
 * Adapts an assistant written for a base type TBase so it can serve a more derived type T, passing
 * every operation on to that base assistant. Typed calls hand T values straight to the base,
 * because a T is already a TBase. Values that come back typed as TBase are kept only if they
 * really are a T; otherwise they are replaced by default or Pear<T>.Null. Pears are rewrapped on
 * the way in and out by two static helpers, while the untyped ITypeAssistant members forward
 * objects and pears unchanged. Name and every Zupports flag mirror the base.
 */
using System;

using GrasshopperIO;

using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Persistence;
using Grasshopper.Preview;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistant
{
  internal class ReimplementedTypeAssistant<T, TBase> : ITypeAssistant<T>, ITypeAssistant
  where T : TBase
  {
    /// <summary>
    /// Throws InvalidCastException when TBase cannot be assigned from T, and ArgumentNullException
    /// when no base assistant is given; the base is kept for the object's lifetime and every member
    /// delegates to it.
    /// </summary>
    public ReimplementedTypeAssistant(ITypeAssistant<TBase> baseAssistant)
    {
      if (!(typeof(TBase).IsAssignableFrom(typeof(T))))
        throw new InvalidCastException("T is not a more derived version of TBase.");

      Base = baseAssistant ?? throw new ArgumentNullException(nameof(baseAssistant));
      // Type reports the derived T rather than TBase, while Name and all behaviour come from the
      // base.
      Type = typeof(T);
    }

    /// <summary>
    /// Upcasts a typed pear for the base assistant. An empty pear becomes Pear&lt;TBase&gt;.Null;
    /// otherwise the same item and Meta are rewrapped, which always succeeds because T derives from
    /// TBase.
    /// </summary>
    static Pear<TBase> ToBasePear(Pear<T> pear)
    {
      if (pear.IsEmpty)
        return Pear<TBase>.Null;

      return new Pear<TBase>(pear.Item, pear.Meta);
    }
    /// <summary>
    /// Downcasts a pear returned by the base. The item is kept with its Meta only when it is
    /// actually a T, so a result of some other TBase subtype, or a null item, yields
    /// Pear&lt;T&gt;.Null just as an empty pear does.
    /// </summary>
    static Pear<T> FromBasePear(Pear<TBase> pear)
    {
      if (pear.IsEmpty)
        return Pear<T>.Null;

      if (pear.Item is T basePearItem)
        return new Pear<T>(basePearItem, pear.Meta);

      return Pear<T>.Null;
    }

    public System.Type Type { get; }
    /// <summary>
    /// Always true; ReimplementationBase exposes the wrapped base through the untyped interface.
    /// </summary>
    public bool IsReimplementation => true;
    ITypeAssistant ITypeAssistant.ReimplementationBase => Base;
    public ITypeAssistant<TBase> Base { get; }

    public string Name => Base.Name;

    /// <summary>
    /// The comparison, validation and text members pass T values through unchanged, relying on the
    /// implicit conversion from T to TBase.
    /// </summary>
    public int Hash(T instance) => Base.Hash(instance);
    public bool Test(T instance) => Base.Test(instance);
    public bool Test(T instance, out string invalidReason) => Base.Test(instance, out invalidReason);
    public int Sort(T a, T b) => Base.Sort(a, b);
    public bool Same(T a, T b) => Base.Same(a, b);

    Prose.Text ITypeAssistant<T>.Text(T instance) => Base.Text(instance);

    /// <inheritdoc/>
    public T Copy(T instance)
    {
      // The base copy is typed as TBase and need not be a T. In that case default is returned
      // (null for reference types) rather than a value of the wrong type.
      var basePearItem = Base.Copy(instance);
      if (basePearItem is T derivedPearItem)
        return derivedPearItem;

      return default;
    }

    /// <inheritdoc/>
    bool ITypeAssistant<T>.Link(Pear<T> existing, out IPear relinked, RhinoDoc document)
    {
      // Since T is derived from TBase, we can simply go straight to ITypeAssistant.
      return((ITypeAssistant)Base).Link(existing, out relinked, document);
    }
    /// <summary>
    /// Display, preview, geometry and bake calls rewrap the pear through ToBasePear, so an empty
    /// pear reaches the base as Pear&lt;TBase&gt;.Null.
    /// </summary>
    public IDisplayProxy Show(Pear<T> pear) => Base.Show(ToBasePear(pear));
    public void Draw(Pear<T> pear, PreviewBag bag) => Base.Draw(ToBasePear(pear), bag);
    public System.Collections.Generic.IEnumerable<GeometryBase> ToGeometry(Pear<T> pear) => Base.ToGeometry(ToBasePear(pear));

    /// <inheritdoc/>
    public ObjectAttributes ModifyBakeAttributes(Pear<T> pear, RhinoDoc document, ObjectAttributes initial) => Base.ModifyBakeAttributes(ToBasePear(pear), document, initial);

    public string Format(T instance) => Base.Format(instance);
    /// <summary>
    /// Succeeds only when the base parses the text and the result is a T. If the base succeeds with
    /// a different TBase, this returns false with instance set to default, while failure keeps
    /// whatever the base wrote.
    /// </summary>
    public bool Parse(string text, out T instance, out ParseFailure failure)
    {
      if (Base.Parse(text, out var basePearItem, out failure))
      {
        if (basePearItem is T derivedPearItem)
        {
          instance = derivedPearItem;
          return true;
        }
      }

      instance = default;
      return false;
    }

    public string FormatPartial(T instance) => Base.FormatPartial(instance);
    /// <summary>
    /// Same rule as Parse: existing is passed up as a TBase, and a result that is not a T is
    /// reported as false with a default instance.
    /// </summary>
    public bool ParsePartial(string text, T existing, out T instance, out ParseFailure failure)
    {
      if (Base.ParsePartial(text, existing, out var basePearItem, out failure))
      {
        if (basePearItem is T derivedPearItem)
        {
          instance = derivedPearItem;
          return true;
        }
      }

      instance = default;
      return false;
    }
    /// <summary>
    /// Both descriptions go through the untyped interface and hand over the Pear&lt;T&gt; without
    /// rewrapping it.
    /// </summary>
    public string DescribePrimary(Pear<T> pear) => ((ITypeAssistant)Base).DescribePrimary(pear);
    public string DescribeSecondary(Pear<T> pear) => ((ITypeAssistant)Base).DescribeSecondary(pear);

    /// <summary>
    /// Transform, Deform and ControlPointsAssign return the base's object directly, with no check
    /// that the result is still a T.
    /// </summary>
    public object Transform(T instance, Transform matrix) => Base.Transform(instance, matrix);

    /// <inheritdoc/>
    public object Deform(T instance, SpaceMorph morph) => Base.Deform(instance, morph);
    public ControlPoint[] ControlPointsExtract(T instance) => Base.ControlPointsExtract(instance);

    /// <inheritdoc/>
    public object ControlPointsAssign(T instance, ControlPoint[] points) => Base.ControlPointsAssign(instance, points);
    /// <summary>
    /// The measurement members forward unchanged; their bool results and out values are exactly
    /// those of the base.
    /// </summary>
    public BoundingBox BoundingBox(T instance) => Base.BoundingBox(instance);
    public BoundingBox TransformBox(T instance, Transform transformation) => Base.TransformBox(instance, transformation);
    public bool Length(T instance, out double length) => Base.Length(instance, out length);
    public bool Area(T instance, out double area) => Base.Area(instance, out area);
    public bool Volume(T instance, out double volume) => Base.Volume(instance, out volume);
    public bool AreaCentroid(T instance, out double area, out Point3d centroid) => Base.AreaCentroid(instance, out area, out centroid);
    public bool VolumeCentroid(T instance, out double volume, out Point3d centroid) => Base.VolumeCentroid(instance, out volume, out centroid);
    public bool ClosestPoint(T instance, Point3d locus, out Point3d site) => Base.ClosestPoint(instance, locus, out site);
    public bool FurthestPoint(T instance, Point3d locus, out Point3d site) => Base.FurthestPoint(instance, locus, out site);

    public bool Write(IWriter writer, Name location, T instance) => Base.Write(writer, location, instance);

    /// <summary>
    /// Reads through the base and keeps the value only if it is a T. A stored value of another
    /// TBase subtype makes Read return false with instance set to default, even though the base
    /// read succeeded.
    /// </summary>
    public bool Read(IReader reader, Name location, out T instance)
    {
      if (Base.Read(reader, location, out var basePearItem))
      {
        if (basePearItem is T derivedPearItem)
        {
          instance = derivedPearItem;
          return true;
        }
      }

      instance = default;
      return false;
    }

    /// <summary>
    /// Every capability flag mirrors the base, so this wrapper claims exactly the features the base
    /// assistant offers for TBase.
    /// </summary>
    public bool ZupportsLink => Base.ZupportsLink;
    public bool ZupportsDraw => Base.ZupportsDraw;
    public bool ZupportsBake => Base.ZupportsBake;
    public bool ZupportsPick => Base.ZupportsPick;
    public bool ZupportsFullRoundTripping => Base.ZupportsFullRoundTripping;
    public bool ZupportsPartialRoundTripping => Base.ZupportsPartialRoundTripping;
    public bool ZupportsReadWrite => Base.ZupportsReadWrite;
    public bool ZupportsTransform => Base.ZupportsTransform;
    public bool ZupportsDeform => Base.ZupportsDeform;
    public bool ZupportsControlPoints => Base.ZupportsControlPoints;
    public bool ZupportsBoundingBox => Base.ZupportsBoundingBox;
    public bool ZupportsTransformBox => Base.ZupportsTransformBox;
    public bool ZupportsLength => Base.ZupportsLength;
    public bool ZupportsArea => Base.ZupportsArea;
    public bool ZupportsAreaCentroid => Base.ZupportsAreaCentroid;
    public bool ZupportsVolume => Base.ZupportsVolume;
    public bool ZupportsVolumeCentroid => Base.ZupportsVolumeCentroid;
    public bool ZupportsClosestPoint => Base.ZupportsClosestPoint;
    public bool ZupportsFurthestPoint => Base.ZupportsFurthestPoint;

    #region Rethrows
    /// <summary>
    /// The untyped members below forward objects and IPear values unchanged, without the T check
    /// the typed members apply. An object that is a TBase but not a T is therefore handled here
    /// exactly as the base would handle it.
    /// </summary>
    int ITypeAssistant.Hash(object instance) => ((ITypeAssistant)Base).Hash(instance);
    bool ITypeAssistant.Test(object instance) => ((ITypeAssistant)Base).Test(instance);
    bool ITypeAssistant.Test(object instance, out string invalidReason) => ((ITypeAssistant)Base).Test(instance, out invalidReason);
    Prose.Text ITypeAssistant.Text(object instance) => ((ITypeAssistant)Base).Text(instance);
    int ITypeAssistant.Sort(object a, object b) => ((ITypeAssistant)Base).Sort(a, b);
    bool ITypeAssistant.Same(object a, object b) => ((ITypeAssistant)Base).Same(a, b);
    object ITypeAssistant.Copy(object instance) => ((ITypeAssistant)Base).Copy(instance);
    bool ITypeAssistant.Link(IPear existing, out IPear relinked, RhinoDoc document) => ((ITypeAssistant)Base).Link(existing, out relinked, document);
    System.Collections.Generic.IEnumerable<GeometryBase> ITypeAssistant.ToGeometry(IPear pear) => ((ITypeAssistant)Base).ToGeometry(pear);
    ObjectAttributes ITypeAssistant.ModifyBakeAttributes(IPear pear, RhinoDoc document, ObjectAttributes initial) => ((ITypeAssistant)Base).ModifyBakeAttributes(pear, document, initial);
    IDisplayProxy ITypeAssistant.Show(IPear pear) => ((ITypeAssistant)Base).Show(pear);
    void ITypeAssistant.Draw(IPear pear, PreviewBag bag) => ((ITypeAssistant)Base).Draw(pear, bag);
    bool ITypeAssistant.Write(IWriter writer, Name location, object instance) => ((ITypeAssistant)Base).Write(writer, location, instance);
    bool ITypeAssistant.Read(IReader reader, Name location, out object instance) => ((ITypeAssistant)Base).Read(reader, location, out instance);
    string ITypeAssistant.Format(object instance) => ((ITypeAssistant)Base).Format(instance);
    bool ITypeAssistant.Parse(string text, out object instance, out ParseFailure failure) => ((ITypeAssistant)Base).Parse(text, out instance, out failure);
    string ITypeAssistant.FormatPartial(object instance) => ((ITypeAssistant)Base).FormatPartial(instance);
    bool ITypeAssistant.ParsePartial(string text, object existing, out object instance, out ParseFailure failure) => ((ITypeAssistant)Base).ParsePartial(text, existing, out instance, out failure);
    string ITypeAssistant.DescribePrimary(IPear pear) => ((ITypeAssistant)Base).DescribePrimary(pear);
    string ITypeAssistant.DescribeSecondary(IPear pear) => ((ITypeAssistant)Base).DescribeSecondary(pear);

    /// <summary>
    /// Converts the existing pear up to TBase for the base pick, then converts the result back
    /// down. The returned bool is the base's, so a pick that succeeds with a non-T item returns
    /// true alongside Pear&lt;T&gt;.Null.
    /// </summary>
    public bool Pick(Pear<T> existing, out Pear<T> pear)
    {
      var result = Base.Pick(ToBasePear(existing), out var basePearResult);
      pear = FromBasePear(basePearResult);
      return result;
    }

    /// <summary>
    /// The untyped pick passes pears through with no conversion in either direction.
    /// </summary>
    bool ITypeAssistant.Pick(IPear existing, out IPear pear) => ((ITypeAssistant)Base).Pick(existing, out pear);

    /////////////////////////////////////////////////////////////////////////////////////////////////
    // Transformations (untyped variants)
    /////////////////////////////////////////////////////////////////////////////////////////////////
    object ITypeAssistant.Transform(object instance, Transform matrix) => ((ITypeAssistant)Base).Transform(instance, matrix);

    /// <inheritdoc/>
    object ITypeAssistant.Deform(object instance, SpaceMorph morph) => ((ITypeAssistant)Base).Deform(instance, morph);
    ControlPoint[] ITypeAssistant.ControlPointsExtract(object instance) => ((ITypeAssistant)Base).ControlPointsExtract(instance);

    /// <inheritdoc/>
    object ITypeAssistant.ControlPointsAssign(object instance, ControlPoint[] points) => ((ITypeAssistant)Base).ControlPointsAssign(instance, points);

    /////////////////////////////////////////////////////////////////////////////////////////////////
    // Measurement
    /////////////////////////////////////////////////////////////////////////////////////////////////
    BoundingBox ITypeAssistant.BoundingBox(object instance) => ((ITypeAssistant)Base).BoundingBox(instance);
    BoundingBox ITypeAssistant.TransformBox(object instance, Transform transformation) => ((ITypeAssistant)Base).TransformBox(instance, transformation);
    bool ITypeAssistant.Length(object instance, out double length) => ((ITypeAssistant)Base).Length(instance, out length);
    bool ITypeAssistant.Area(object instance, out double area) => ((ITypeAssistant)Base).Area(instance, out area);
    bool ITypeAssistant.Volume(object instance, out double volume) => ((ITypeAssistant)Base).Volume(instance, out volume);
    bool ITypeAssistant.AreaCentroid(object instance, out double area, out Point3d centroid) => ((ITypeAssistant)Base).AreaCentroid(instance, out area, out centroid);
    bool ITypeAssistant.VolumeCentroid(object instance, out double volume, out Point3d centroid) => ((ITypeAssistant)Base).VolumeCentroid(instance, out volume, out centroid);
    bool ITypeAssistant.ClosestPoint(object instance, Point3d locus, out Point3d site) => ((ITypeAssistant)Base).ClosestPoint(instance, locus, out site);
    bool ITypeAssistant.FurthestPoint(object instance, Point3d locus, out Point3d site) => ((ITypeAssistant)Base).FurthestPoint(instance, locus, out site);
    #endregion
  }
}
