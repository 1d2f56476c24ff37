/*
 * Records how two documents, A and B, differ, one class per kind of difference, each tagged with a
 * fixed difference type. Layout and modifier differences keep the id taken from the A object along
 * with the values from both sides; object and wire differences keep which document they belong to;
 * data differences keep both parameters' persistent trees.
 */
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using System;

namespace Grasshopper2.Doc
{
    public abstract class Difference
    {
        protected Difference(DiffType type)
        {
            Type = type;
        }

        public DiffType Type { get; }
    }

    public sealed class LayoutDifference : Difference
    {
        /// <summary>
        /// The id is read only from a, so a and b are expected to be the same object in the two
        /// documents.
        /// </summary>
        public LayoutDifference(IDocumentObject a, IDocumentObject b) : base(DiffType.Shape)
        {
            ObjectId = a.InstanceId;
            BoundsInA = a.Attributes.Bounds;
            BoundsInB = b.Attributes.Bounds;
        }

        public Guid ObjectId { get; }

        public RectangleF BoundsInA { get; }

        public RectangleF BoundsInB { get; }
    }

    public sealed class ObjectDifference : Difference
    {
        public ObjectDifference(IDocumentObject obj, WhichDoc doc) : base(DiffType.Object)
        {
            Doc = doc;
            Object = obj.InstanceId;
        }

        public Guid Object { get; }

        public WhichDoc Doc { get; }
    }

    public sealed class WireDifference : Difference
    {
        public WireDifference(WireEnds wire, WhichDoc doc) : base(DiffType.Wire)
        {
            Doc = doc;
            Wire = wire;
        }

        public WireEnds Wire { get; }

        public WhichDoc Doc { get; }
    }

    public sealed class DataDifference : Difference
    {
        /// <summary>
        /// Captures both parameters' persistent data but no parameter id.
        /// </summary>
        public DataDifference(IParameter a, IParameter b) : base(DiffType.Data)
        {
            DataA = a.PersistentDataWeak;
            DataB = b.PersistentDataWeak;
        }

        public ITree DataA { get; }
        public ITree DataB { get; }
    }

    public sealed class ModifierDifference : Difference
    {
        public ModifierDifference(IParameter a, IParameter b) : base(DiffType.Modifiers)
        {
            ParameterId = a.InstanceId;
            ModifiersA = a.Modifiers;
            ModifiersB = b.Modifiers;
        }

        public Guid ParameterId { get; }

        public Modifiers ModifiersA { get; }
        public Modifiers ModifiersB { get; }
    }
}
