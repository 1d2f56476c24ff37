/*
 * Defines the common base for graph arguments, each identified by an integer index in its
 * collection, an optional parent index and a random Guid. Vector and scalar kinds are told apart
 * by type tests. The To... helpers cast to the expected kind, so callers check IsVector or
 * IsScalar first. Changes are announced through ArgumentChanged. The reader constructor and Store
 * carry the id, index, parent and Nomen.
 */
using GrasshopperIO;
using Grasshopper.Extensions;
using Rhino.Geometry;
using Eto.Forms;
using Grasshopper.Types.Functions;
using Eto.Drawing;
using System;

namespace Grasshopper.UI.Graphing
{
    //==========================================================================================================
    // class: Argument
    //==========================================================================================================
    #region class: Argument
    public abstract class Argument :
        IStorable
    {
        /// <summary>
        /// Sentinel meaning "no index". It is also the parent value of an argument that has no
        /// parent.
        /// </summary>
        public const int UnsetIndex = int.MinValue;

        internal Argument(int index, int parent, Nomen nomen)
        {
            // An argument must have a real index, though its parent may be unset. It also cannot
            // be its own parent.
            if (index == UnsetIndex)
                throw new ArgumentException($"The index may not be equal to {index}.");

            if (index == parent)
                throw new ArgumentException("The 'index' and 'parent' must be different.");

            this.Index = index;
            this.Parent = parent;

            this.Id = Guid.NewGuid();
            // With no Nomen supplied, one is built from the index, so index 3 is named "Argument
            // 3".
            this.Nomen = nomen ?? new Nomen(name: $"Argument {index}", description: $"Argument {index} for function.", rank:Rank.Normal);
        }

        public event EventHandler<EventArgs> ArgumentChanged;

        protected void OnArgumentChanged()
        {
            this.ArgumentChanged?.Invoke(this, EventArgs.Empty);
        }

        public int Index { get; }
        public int Parent { get; }
        public Guid Id { get; }
        public Nomen Nomen { get; set; }
        internal RectangleF Bounds { get; set; }

        public bool IsVector => this is VectorArgument;
        public bool IsScalar => this is ScalarArgument;
        public bool AsVector(out VectorArgument vector)
        {
            vector = this as VectorArgument;
            return (vector is object);
        }
        public bool AsScalar(out ScalarArgument scalar)
        {
            scalar = this as ScalarArgument;
            return (scalar is object);
        }

        /// <summary>
        /// The cast throws InvalidCastException when this is not a VectorArgument.
        /// </summary>
        public Point2d ToVector()
        {
            var arg = (VectorArgument)this;
            return arg.Location;
        }

        public double ToScalar()
        {
            var arg = (ScalarArgument)this;

            // A referenced scalar yields a number only when its referent is a ConstantFunction or
            // a ScalarFunction; any other referent function throws.
            if (arg.IsReferenced)
            {
                if (arg.Referent is Types.Functions.Standard.ConstantFunction c)
                    return c.Constant;
                if (arg.Referent is ScalarFunction s)
                    return s.A;
                throw new InvalidOperationException("The ToScalar method cannot be called on a Referent argument.");
            }


            return arg.Number.Value;
        }

        /// <summary>
        /// A referenced scalar returns its referent unchanged. Otherwise the current number is
        /// wrapped in a new ScalarFunction.
        /// </summary>
        public Function ToFunction()
        {
            var arg = (ScalarArgument)this;

            if (arg.IsReferenced)
                return arg.Referent;

            return new ScalarFunction(arg.Number.Value);
        }

        #region IO

        /// <summary>
        /// Unlike the other constructor, this one runs no index or parent checks, so stored values
        /// are accepted as read.
        /// </summary>
        protected Argument(IReader reader)
        {
            this.Id = reader.Guid128("Id");
            this.Index = reader.Integer32("Index");
            this.Parent = reader.Integer32("Parent");
            this.Nomen = reader.Storable<Nomen>("Nomen");
        }

        public virtual void Store(IWriter writer)
        {
            writer.Guid128("Id", this.Id);
            writer.Storable("Nomen", this.Nomen);
            writer.Integer32("Index", this.Index);
            writer.Integer32("Parent", this.Parent);
        }
        #endregion // IO
    }
    #endregion // Argument
}
