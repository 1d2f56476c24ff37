using System;
using IO = GrasshopperIO;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// Defines a single colour grip in a gradient, including colour and parameter.
  /// This class supports discontinuities, i.e. disjoint left and right colours.
  /// </summary>
  [IO.IoId("00000000-F09C-4616-9F59-0CDB195B33C8")]
  public sealed class GradientGrip : IO.IStorable, IComparable<GradientGrip>, IEquatable<GradientGrip>
  {
    #region Constructors

    public GradientGrip(double parameter, Eto.Drawing.Color colour)
      : this(parameter, Colour.FromEto(colour))
    {
    }

    public GradientGrip(double parameter, Eto.Drawing.Color colourIn, Eto.Drawing.Color colourOut)
      : this(parameter, Colour.FromEto(colourIn), Colour.FromEto(colourOut))
    {
    }

    public GradientGrip(double parameter, Colour colour)
      : this(parameter, colour, colour)
    {
    }

    public GradientGrip(double parameter, Colour colourIn, Colour colourOut)
      : this(parameter, colourIn, colourOut, Guid.NewGuid())
    {
    }

    /// <summary>
    /// The only constructor that accepts an Id, so the With methods can keep the identity of a
    /// grip.
    /// </summary>
    GradientGrip(double parameter, Colour colourIn, Colour colourOut, Guid id)
    {
      Id = id;
      Parameter = parameter;
      In = colourIn;
      Out = colourOut;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the incoming (left) grip colour.
    /// </summary>
    public Colour In { get; }

    /// <summary>
    /// Gets the outgoing (right) grip colour.
    /// </summary>
    public Colour Out { get; }

    /// <summary>
    /// Gets the average colour of the two, which is the same as the incoming colour
    /// if no discontinuities are used.
    /// </summary>
    public Colour Average
    {
      get
      {
        if (IsContinuous) return In;

        var c0 = In;
        var c1 = Out;

        // Out is converted into In's colour space first, so the channels are averaged in one
        // space.
        if (c0.Space != c1.Space) c1 = c1.WithSpace(c0.Space);

        return c0.WithChannels(
            0.5 * c0[0] + 0.5 * c1[0],
            0.5 * c0[1] + 0.5 * c1[1],
            0.5 * c0[2] + 0.5 * c1[2],
            0.5 * c0[3] + 0.5 * c1[3]).WithAlpha(0.5f * c0.Alpha + 0.5f * c1.Alpha);
      }
    }

    /// <summary>
    /// Indicates whether the colour is continuous or discontinuous (i.e. contains a jump).
    /// </summary>
    public bool IsContinuous => In.Equals(Out);

    /// <summary>
    /// Gets a unique ID identifying this GradientGrip. Modifying methods return a new
    /// grip with the same ID value, except <see cref="WithNewId"/>.
    /// Note that this property is ignored by equality comparisons.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the parameter value at which this grip is located on the master curve.
    /// </summary>
    public double Parameter { get; }

    #endregion Properties

    #region immutable modifications

    public GradientGrip WithParameter(double parameter)
    {
      // Returns the same instance when nothing changes, so reference checks can spot a no-op.
      if (parameter.Equals(Parameter)) return this;

      return new GradientGrip(parameter, In, Out, Id);
    }

    public GradientGrip WithColour(Colour newColour)
    {
      return WithColour(newColour, newColour);
    }

    public GradientGrip WithColour(Colour newColourIn, Colour newColourOut)
    {
      if (In.Equals(newColourIn) && Out.Equals(newColourOut)) return this;

      return new GradientGrip(Parameter, newColourIn, newColourOut, Id);
    }

    public GradientGrip WithNewId()
    {
      // Same colours and parameter under a new identity.
      return new GradientGrip(Parameter, In, Out, Guid.NewGuid());
    }

    #endregion immutable modifications

    #region Comparers

    /// <summary>
    /// Compares two grips based on their parameter value.
    /// </summary>
    int IComparable<GradientGrip>.CompareTo(GradientGrip other)
    {
      return Parameter.CompareTo(other.Parameter);
    }

    /// <summary>
    /// Determines whether two grips are the same based on their parameter value.
    ///
    /// The <see cref="Id"/> value of two grips is not compared or taken into
    /// consideration for equality comparisons.
    /// </summary>
    bool IEquatable<GradientGrip>.Equals(GradientGrip other)
    {
      if (other == null) return false;

      // Equality uses the parameter alone; two grips with different colours at one parameter are
      // equal.
      return Parameter.Equals(other.Parameter);
    }

    #endregion Comparers

    #region IO

    public void Store(IO.IWriter writer)
    {
      // Out is written only for a discontinuous grip; the reader sets Out to In when the item is
      // absent, so both forms load back the same.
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

    public GradientGrip(IO.IReader reader)
    {
      In = reader.Storable<Colour>("In");
      Out = In;

      if (reader.HasItem("Out")) Out = reader.Storable<Colour>("Out");

      Id = reader.Guid128("Id");
      Parameter = reader.Number64("Parameter");
    }

    #endregion IO
  }
}
