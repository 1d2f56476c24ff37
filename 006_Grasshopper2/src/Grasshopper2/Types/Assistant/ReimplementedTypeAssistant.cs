/*
 * Lets an assistant written for a base type TBase serve as the assistant for a more derived type
 * T, by forwarding every member to the wrapped Base assistant. Values of type T go down to Base as
 * TBase unchanged, and each Pear<T> is rewrapped as a Pear<TBase> through ToBasePear. Anything
 * coming back (Copy, Parse, Read, Pick) is tested with an `is T` check, and if it fails the result
 * becomes default, null or a failed result. Name, Icon and the Zupports flags are read straight
 * from Base, while construction is switched off. The non-generic ITypeAssistant members send their
 * objects straight to Base with no conversion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Parsing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistant
{
    /// <summary>
    /// ITypeAssistant wrapper class. Used for reimplementing type assistants.
    /// </summary>
    /// <typeparam name="T">Most derived type.</typeparam>
    /// <typeparam name="TBase">Base type. Must be a superclass of <see cref="T"/>.</typeparam>
    internal class ReimplementedTypeAssistant<T, TBase> : ITypeAssistant<T>, ITypeAssistant
        where T : TBase
    {
        /// <summary>
        /// Base is fixed here and never reassigned, and Type always reports T rather than TBase, so
        /// registries key this wrapper under the derived type.
        /// </summary>
        public ReimplementedTypeAssistant(ITypeAssistant<TBase> baseAssistant)
        {
            // Runtime guard on the type pair: if T cannot be assigned to TBase, construction fails
            // with InvalidCastException before any state is set.
            if (!typeof(TBase).IsAssignableFrom(typeof(T)))
                throw new InvalidCastException("T is not a more derived version of TBase.");

            this.Base = baseAssistant ?? throw new ArgumentNullException(nameof(baseAssistant));
            this.Type = typeof(T);
        }

        /// <summary>
        /// Rewraps a derived pear for the base assistant, keeping the same item and meta data; a
        /// null pear stays null so Base receives null rather than an empty pear.
        /// </summary>
        private static Pear<TBase> ToBasePear(Pear<T> pear)
        {
            if (pear is null)
                return null;

            return Pear<TBase>.Create(pear.Item, pear.Meta);
        }

        /// <summary>
        /// Reverse of ToBasePear, used for Pick results: a null pear, or a pear whose item is not a
        /// T (for example a plain TBase the base assistant made), gives null instead of a pear of
        /// the wrong type.
        /// </summary>
        private static Pear<T> FromBasePear(Pear<TBase> pear)
        {
            if (pear is not null && pear.Item is T item)
            {
                return Pear<T>.Create(item, pear.Meta);
            }

            return null;
        }
        
        ///<inheritdoc/>
        public Type Type { get; }

        ///<inheritdoc/>
        public bool IsReimplementation => true;

        ///<inheritdoc/>
        ITypeAssistant ITypeAssistant.ReimplementationBase => this.Base;

        /// <inheritdoc cref="ITypeAssistant.ReimplementationBase"/>
        public ITypeAssistant<TBase> Base { get; }

        ///<inheritdoc/>
        public string Name => Base.Name;

        ///<inheritdoc/>
        public IIcon Icon => Base.Icon;

        public int Hash(T instance) => Base.Hash(instance);
        public bool Test(T instance) => Base.Test(instance);
        public bool Test(T instance, out string invalidReason) => Base.Test(instance, out invalidReason);
        public int Sort(T a, T b) => Base.Sort(a, b);
        public bool Same(T a, T b) => Base.Same(a, b);
        Text ITypeAssistant<T>.Text(T instance) => Base.Text(instance);
        /// <summary>
        /// Base.Copy returns a TBase; if the copy is not also a T, the caller gets default (null
        /// for reference types) instead of an invalid cast.
        /// </summary>
        public T Copy(T instance) => Base.Copy(instance) is T t ? t : default;

        /// <summary>
        /// Goes through the non-generic Link of Base, so the Pear&lt;T&gt; is handed over as an
        /// IPear without being rewrapped; relinked comes back as whatever Base produces.
        /// </summary>
        LinkResult ITypeAssistant<T>.Link(Pear<T> existing, out IPear relinked, RhinoDoc document)
            => ((ITypeAssistant)Base).Link(existing, out relinked, document);

        /// <summary>
        /// Show, Draw, ToGeometry and the document bake overload all follow the same pattern:
        /// rewrap the pear as Pear&lt;TBase&gt;, then delegate.
        /// </summary>
        public IValueDisplay Show(Pear<T> pear)
        {
            var basePear = ToBasePear(pear);
            return Base.Show(basePear);
        }

        public void Draw(Pear<T> pear, DisplayBag bag)
        {
            var basePear = ToBasePear(pear);
            Base.Draw(basePear, bag);
        }

        public IEnumerable<GeometryBase> ToGeometry(Pear<T> pear)
        {
            var basePear = ToBasePear(pear);
            return Base.ToGeometry(basePear);
        }

        public ObjectAttributes ModifyBakeAttributes(Pear<T> pear, RhinoDoc document, ObjectAttributes initial)
        {
            var basePear = ToBasePear(pear);
            return Base.ModifyBakeAttributes(basePear, document, initial);
        }

        /// <summary>
        /// Rewraps like the others, but calls Base's non-generic overload taking an IPear, which
        /// also accepts the Pear&lt;TBase&gt;.
        /// </summary>
        public ObjectAttributes ModifyBakeAttributes(Pear<T> pear, File3dm file, ObjectAttributes initial)
        {
            var basePear = ToBasePear(pear);
            return ((ITypeAssistant)Base).ModifyBakeAttributes(basePear, file, initial);
        }

        public string Format(T instance) => Base.Format(instance);

        /// <summary>
        /// Parsing runs through Base's non-generic Parse, so existing is passed as is; the untyped
        /// IResult is then narrowed to a Result&lt;T&gt;.
        /// </summary>
        public Result<T> Parse(string constructor, string text, Pear<T> existing)
        {
            IResult result = ((ITypeAssistant)Base).Parse(constructor, text, existing);
            if (result.Success)
            {
                // A successful parse whose value is not a T (for example a TBase) is turned into a
                // failure below, keeping the original Start and After span so error positions
                // still point into text.
                if (result.Value is T value)
                    return result.WithValue(value);

                return Result<T>.Fail("Parsing failed due to a type mismatch.", text, result.Start, result.After);
            }

            // A failed parse keeps Base's failure details; only its value type changes, to T with
            // a default value.
            return result.WithValue<T>(default);
        }

        /// <summary>
        /// The description methods pass the Pear&lt;T&gt; to Base's non-generic overloads without
        /// rewrapping.
        /// </summary>
        public string DescribePrimary(Pear<T> pear)
            => ((ITypeAssistant)Base).DescribePrimary(pear);

        public string DescribeSecondary(Pear<T> pear)
            => ((ITypeAssistant)Base).DescribeSecondary(pear);

        /// <summary>
        /// Yields an empty sequence, in line with ZupportsConstruction being false, so the wrapper
        /// offers no constructor names even if Base does.
        /// </summary>
        public IEnumerable<string> Constructors
        {
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// Transform and Deform return object, so a result that is no longer a T passes through
        /// unchecked.
        /// </summary>
        public object Transform(T instance, Transform matrix) => Base.Transform(instance, matrix);
        public object Deform(T instance, SpaceMorph morph) => Base.Deform(instance, morph);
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
        /// Base reads a TBase; the read counts as a success only if Base succeeded and the item is
        /// a T, otherwise instance is default and false is returned.
        /// </summary>
        public bool Read(IReader reader, Name location, out T instance)
        {
            if (Base.Read(reader, location, out TBase item) && item is T t)
            {
                instance = t;
                return true;
            }

            instance = default;
            return false;
        }

        /// <summary>
        /// The existing pear goes down as Pear&lt;TBase&gt; and the picked pear comes back through
        /// FromBasePear. The bool is Base's own result, so it can be true while pear is null when
        /// the picked item is not a T.
        /// </summary>
        public bool Pick(Pear<T> existing, out Pear<T> pear)
        {
            var basePear = ToBasePear(existing);
            bool r = Base.Pick(basePear, out var result);

            pear = FromBasePear(result);
            return r;
        }

        /// <summary>
        /// Capability flags mirror Base, so callers check the same features the wrapped assistant
        /// supports.
        /// </summary>
        public bool ZupportsLink => Base.ZupportsLink;
        public bool ZupportsDraw => Base.ZupportsDraw;
        public bool ZupportsBake => Base.ZupportsBake;
        public bool ZupportsPick => Base.ZupportsPick;
        public bool ZupportsRoundTripping => Base.ZupportsRoundTripping;
        public bool ZupportsReadWrite => Base.ZupportsReadWrite;
        public bool ZupportsTransform => Base.ZupportsTransform;
        public bool ZupportsDeform => Base.ZupportsDeform;
        public bool ZupportsBoundingBox => Base.ZupportsBoundingBox;
        public bool ZupportsTransformBox => Base.ZupportsTransformBox;
        public bool ZupportsLength => Base.ZupportsLength;
        public bool ZupportsArea => Base.ZupportsArea;
        public bool ZupportsAreaCentroid => Base.ZupportsAreaCentroid;
        public bool ZupportsVolume => Base.ZupportsVolume;
        public bool ZupportsVolumeCentroid => Base.ZupportsVolumeCentroid;
        public bool ZupportsClosestPoint => Base.ZupportsClosestPoint;
        public bool ZupportsFurthestPoint => Base.ZupportsFurthestPoint;
        /// <summary>
        /// Fixed to false regardless of Base, matching the empty Constructors sequences in both
        /// interface views.
        /// </summary>
        public bool ZupportsConstruction => false; //what on earth would this mean?

        #region ITypeAssistant Implementation

        /// <summary>
        /// Object-typed calls go to Base without any check against T, so an instance of the base
        /// type is accepted here even though the generic members take only T.
        /// </summary>
        int ITypeAssistant.Hash(object instance) => Base.Hash(instance);
        bool ITypeAssistant.Test(object instance) => Base.Test(instance);
        bool ITypeAssistant.Test(object instance, out string invalidReason) => Base.Test(instance, out invalidReason);
        Text ITypeAssistant.Text(object instance) => Base.Text(instance);
        int ITypeAssistant.Sort(object a, object b) => Base.Sort(a, b);
        bool ITypeAssistant.Same(object a, object b) => Base.Same(a, b);
        object ITypeAssistant.Copy(object instance) => Base.Copy(instance);

        LinkResult ITypeAssistant.Link(IPear existing, out IPear relinked, RhinoDoc document)
            => Base.Link(existing, out relinked, document);

        IEnumerable<GeometryBase> ITypeAssistant.ToGeometry(IPear pear) => Base.ToGeometry(pear);

        ObjectAttributes ITypeAssistant.ModifyBakeAttributes(IPear pear, RhinoDoc document, ObjectAttributes initial)
            => Base.ModifyBakeAttributes(pear, document, initial);

        ObjectAttributes ITypeAssistant.ModifyBakeAttributes(IPear pear, File3dm file, ObjectAttributes initial)
            => Base.ModifyBakeAttributes(pear, file, initial);

        IValueDisplay ITypeAssistant.Show(IPear pear) => Base.Show(pear);
        void ITypeAssistant.Draw(IPear pear, DisplayBag bag) => Base.Draw(pear, bag);
        bool ITypeAssistant.Write(IWriter writer, Name location, object instance) => Base.Write(writer, location, instance);
        bool ITypeAssistant.Read(IReader reader, Name location, out object instance) => Base.Read(reader, location, out instance);
        string ITypeAssistant.Format(object instance) => Base.Format(instance);
        IResult ITypeAssistant.Parse(string constructor, string text, IPear existing) => Base.Parse(constructor, text, existing);
        /// <summary>
        /// Same empty sequence as the public Constructors, so both views agree on having no
        /// constructor names.
        /// </summary>
        IEnumerable<string> ITypeAssistant.Constructors
        {
            get
            {
                yield break;
            }
        }

        string ITypeAssistant.DescribePrimary(IPear pear) => Base.DescribePrimary(pear);
        string ITypeAssistant.DescribeSecondary(IPear pear) => Base.DescribeSecondary(pear);
        /// <summary>
        /// Unlike the generic Pick, the picked pear is returned as Base made it, with no filtering
        /// to T.
        /// </summary>
        bool ITypeAssistant.Pick(IPear existing, out IPear pear) => Base.Pick(existing, out pear);
        object ITypeAssistant.Transform(object instance, Transform matrix) => Base.Transform(instance, matrix);
        object ITypeAssistant.Deform(object instance, SpaceMorph morph) => Base.Deform(instance, morph);
        BoundingBox ITypeAssistant.BoundingBox(object instance) => Base.BoundingBox(instance);
        BoundingBox ITypeAssistant.TransformBox(object instance, Transform transformation) => Base.TransformBox(instance, transformation);
        bool ITypeAssistant.Length(object instance, out double length) => Base.Length(instance, out length);
        bool ITypeAssistant.Area(object instance, out double area) => Base.Area(instance, out area);
        bool ITypeAssistant.Volume(object instance, out double volume) => Base.Volume(instance, out volume);
        bool ITypeAssistant.AreaCentroid(object instance, out double area, out Point3d centroid) => Base.AreaCentroid(instance, out area, out centroid);
        bool ITypeAssistant.VolumeCentroid(object instance, out double volume, out Point3d centroid) => Base.VolumeCentroid(instance, out volume, out centroid);
        bool ITypeAssistant.ClosestPoint(object instance, Point3d locus, out Point3d site) => Base.ClosestPoint(instance, locus, out site);
        bool ITypeAssistant.FurthestPoint(object instance, Point3d locus, out Point3d site) => Base.FurthestPoint(instance, locus, out site);

        #endregion
    }
}
