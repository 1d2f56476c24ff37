using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.Types.Colour
{
    /// <summary>
    /// Represents a colour at a fixed location on a gradient.
    /// </summary>
    [IoId("00000000-F09C-4616-9F59-0CDB195B33C8")]
    public sealed class GradientGrip : IStorable, IComparable<GradientGrip>, IEquatable<GradientGrip>
    {
        public GradientGrip(double parameter, Color colour)
          : this(parameter, Colour.FromEto(colour))
        {
        }

        public GradientGrip(double parameter, Color colourIn, Color colourOut)
          : this(parameter, Colour.FromEto(colourIn), Colour.FromEto(colourOut))
        {
        }

        public GradientGrip(double parameter, Grasshopper2.Types.Colour.Colour colour)
          : this(parameter, colour, colour)
        {
        }

        public GradientGrip(double parameter, Grasshopper2.Types.Colour.Colour colourIn, Grasshopper2.Types.Colour.Colour colourOut)
          : this(parameter, colourIn, colourOut, Guid.NewGuid())
        {
        }

        /// <summary>
        /// This private overload keeps an existing Id, so With-copies remain the same grip. The
        /// public constructors always create a new Id.
        /// </summary>
        private GradientGrip(double parameter, Grasshopper2.Types.Colour.Colour colourIn, Grasshopper2.Types.Colour.Colour colourOut, Guid id)
        {
            Id = id;
            Parameter = parameter;
            In = colourIn;
            Out = colourOut;
        }

        /// <summary>
        /// Colour at or before the parameter.
        /// </summary>
        public Grasshopper2.Types.Colour.Colour In { get; }

        /// <summary>
        /// Colour after the parameter.
        /// </summary>
        public Grasshopper2.Types.Colour.Colour Out { get; }

        /// <summary>
        /// Gets the average colour at the grip.
        /// </summary>
        public Grasshopper2.Types.Colour.Colour Average
        {
            get
            {
                if (IsContinuous)
                {
                    return In;
                }

                Grasshopper2.Types.Colour.Colour i = In;
                Grasshopper2.Types.Colour.Colour o = Out;
                // Channels can only be averaged in one space, so Out is converted to In's space
                // first.
                if (i.Space != o.Space)
                {
                    o = o.WithSpace(i.Space);
                }

                // This takes the channel-wise midpoint of In and Out, alpha included.
                return i.WithChannels(
                    0.5 * i[0] + 0.5 * o[0],
                    0.5 * i[1] + 0.5 * o[1],
                    0.5 * i[2] + 0.5 * o[2],
                    0.5 * i[3] + 0.5 * o[3]
                ).WithAlpha(0.5f * i.Alpha + 0.5f * o.Alpha);
            }
        }

        /// <summary>
        /// Whether the gradient is continuous or otherwise.
        /// </summary>
        public bool IsContinuous => In.Equals(Out);

        /// <summary>
        /// Gets the id of this grip.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gradient parameter of this grip.
        /// </summary>
        public double Parameter { get; }

        /// <summary>
        /// Creates a copy of this grip, adjusted to a new parameter.
        /// </summary>
        /// <param name="parameter">New gradient parameter.</param>
        public GradientGrip WithParameter(double parameter)
        {
            // When the parameter is unchanged, the same instance is returned.
            if (parameter.Equals(Parameter))
            {
                return this;
            }
            return new GradientGrip(parameter, In, Out, Id);
        }

        /// <summary>
        /// Creates a copy of this grip, adjusted to a new colour.
        /// </summary>
        /// <param name="newColour">New colour.</param>
        public GradientGrip WithColour(Grasshopper2.Types.Colour.Colour newColour)
        {
            return WithColour(newColour, newColour);
        }

        /// <summary>
        /// Creates a copy of the grip, with discontinuous in/out colours.
        /// </summary>
        /// <param name="newColourIn">New incoming colour.</param>
        /// <param name="newColourOut">New outgoing colour.</param>
        public GradientGrip WithColour(Grasshopper2.Types.Colour.Colour newColourIn, Grasshopper2.Types.Colour.Colour newColourOut)
        {
            // When both colours are unchanged, the same instance is returned.
            if (In.Equals(newColourIn) && Out.Equals(newColourOut))
            {
                return this;
            }
            return new GradientGrip(Parameter, newColourIn, newColourOut, Id);
        }

        /// <summary>
        /// Creates a copy of this grip, but with a new Id.
        /// </summary>
        public GradientGrip WithNewId()
        {
            // The copy is identical except that it gets a fresh Id.
            return new GradientGrip(Parameter, In, Out, Guid.NewGuid());
        }

        #region interface implementation

        int IComparable<GradientGrip>.CompareTo(GradientGrip other)
        {
            return Parameter.CompareTo(other.Parameter);
        }

        /// <summary>
        /// Equality compares the parameter only. Colours and Id are ignored, so two grips at the
        /// same place are equal.
        /// </summary>
        bool IEquatable<GradientGrip>.Equals(GradientGrip other)
        {
            if (other is null)
            {
                return false;
            }
            return Parameter.Equals(other.Parameter);
        }

        public void Store(IWriter writer)
        {
            // A continuous grip writes only In. The reader restores Out from In when Out is
            // absent.
            if (IsContinuous)
            {
                writer.Storable("In", In);
            }
            else
            {
                writer.Storable("In", In);
                writer.Storable("Out", Out);
            }
            writer.Guid128("Id", Id);
            writer.Number64("Parameter", Parameter);
        }

        public GradientGrip(IReader reader)
        {
            In = reader.Storable<Grasshopper2.Types.Colour.Colour>("In");
            // Out defaults to In and is overwritten only if an Out item is present.
            Out = In;
            if (reader.HasItem("Out"))
            {
                Out = reader.Storable<Grasshopper2.Types.Colour.Colour>("Out");
            }
            Id = reader.Guid128("Id");
            Parameter = reader.Number64("Parameter");
        }

        #endregion interface implementation
    }
}
