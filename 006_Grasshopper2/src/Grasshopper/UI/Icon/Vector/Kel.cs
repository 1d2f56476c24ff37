using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Kel, or colour, is a state-dependent colour construct used in <see cref="IconContext"/>.
  /// </summary>
  public abstract class Kel : IStateDependent, IStorable
  {
    #region API

    /// <summary>
    /// Updates the state of this colour dependent object.
    /// </summary>
    /// <param name="name">The name of the state being updated.</param>
    /// <param name="value">The value of the state being updated.</param>
    public abstract void Update(string name, double value);

    /// <summary>
    /// The value of this colour. Defaults if this colour depends on state.
    /// </summary>
    public Color Value { get; protected set; }

    /// <summary>
    /// Resolves the current colour based on the <see cref="IconContext"/>. Override this method if your colour is state-dependent.
    /// </summary>
    /// <param name="context">The parent context.</param>
    /// <returns>A result colour.</returns>
    public virtual Color Resolve(IconContext context)
    {
      // The base resolve passes the stored colour through the context, so constant colours can
      // still be substituted by the context.
      return context.ResolveSpecialColour(Value);
    }

    /// <summary>
    /// A Grasshopper code constructor that recreates this colour object.
    /// This is used for serialisation.
    /// </summary>
    public abstract string Constructor { get; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new <see cref="Kel"/> instance.
    /// </summary>
    /// <param name="colour">The static colour of this instance. State-dependent derivatives may replace it when they are updated.</param>
    protected Kel(Color colour)
    {
      Value = colour;
    }

    /// <summary>
    /// Initializes a new <see cref="Kel"/> instance from deserialisation.
    /// </summary>
    /// <param name="reader">The deserialiser.</param>
    protected Kel(IReader reader)
    {
      Value = reader.EtoColor("Value");
    }

    /// <summary>
    /// Serializes this <see cref="Kel"/> instance.
    /// </summary>
    /// <param name="writer">The serialiser.</param>
    public virtual void Store(IWriter writer)
    {
      writer.EtoColor("Value", Value);
    }

    #endregion

    #region Static Constructors

    /// <summary>
    /// Constructs a new constant <see cref="Kel"/> object of exactly one colour.
    /// </summary>
    /// <param name="value">The colour of this constant.</param>
    public static implicit operator Kel(Color value) => Make(value);

    /// <summary>
    /// Constructs a new constant <see cref="Kel"/> object of exactly one colour from a <see cref="SpecialColour"/>.
    /// </summary>
    /// <param name="code">The colour of this constant.</param>
    public static implicit operator Kel(SpecialColour code)
    {
      // None is mapped to Error, so a special colour always resolves to something visible rather
      // than to no colour at all.
      if (code == SpecialColour.None)
        code = SpecialColour.Error;

      return new KelSpecial(code);
    }

    /// <summary>
    /// Constructs a new constant <see cref="Kel"/> object of exactly one colour.
    /// </summary>
    /// <param name="colour">The colour of this constant.</param>
    /// <returns>A <see cref="Kel"/> instance.</returns>
    public static Kel Make(Color colour) => new KelConstant(colour);

    /// <summary>
    /// Constructs a new <see cref="Kel"/> object dependent a variable. The colour shifts between the first and second colours depending on a state. If the name does not exist in a state, or if that state is outisde the domain, then the first colour is used.
    /// </summary>
    /// <param name="stateName">The name of the state that defines this colour.</param>
    /// <param name="colour0">The first colour. Use when a state is below or equal to '0'.</param>
    /// <param name="colour1">The second colour. Use when a state is above of equal to '1'.</param>
    /// <returns>A <see cref="Kel"/> instance.</returns>
    public static Kel Make(string stateName, Color colour0, Color colour1) => new KelDual(stateName, colour0, colour1);

    /// <summary>
    /// Constructs a state-dependent <see cref="Kel"/> object whose channels are defined by numbers. The alpha value is fixed at 1.
    /// </summary>
    /// <param name="red">The red component, as numerical state.</param>
    /// <param name="green">The green component, as numerical state.</param>
    /// <param name="blue">The blue component, as numerical state.</param>
    public static Kel Make(Nem red, Nem green, Nem blue) => new KelVariable(red, green, blue);

    /// <summary>
    /// Constructs a state-dependent <see cref="Kel"/> object whose channels are defined by numbers.
    /// </summary>
    /// <param name="red">The red component, as numerical state.</param>
    /// <param name="green">The green component, as numerical state.</param>
    /// <param name="blue">The blue component, as numerical state.</param>
    /// <param name="alpha">The alpha component, as numerical state.</param>
    public static Kel Make(Nem red, Nem green, Nem blue, Nem alpha) => new KelVariable(red, green, blue, alpha);

    /// <summary>
    /// Constructs a state-dependent <see cref="Kel"/> object whose alpha value follows a state.
    /// </summary>
    /// <param name="stateName">The name of the state that defines the alpha of this colour.</param>
    /// <param name="colour">The colour, its alpha is replaced by the state value clipped to the 0~1 range.</param>
    public static Kel Make(string stateName, Color colour) => new KelFading(stateName, colour);

    /// <summary>
    /// Constructs a <see cref="Kel"/> object that mixes two colours together.
    /// </summary>
    /// <param name="a">The first colour.</param>
    /// <param name="b">The second colour.</param>
    /// <param name="mix">The number that defines the mix of this colour.</param>
    /// <returns>A <see cref="Kel"/> instance.</returns>
    public static Kel Make(Kel a, Kel b, Nem mix) => new KelMixed(a, b, mix);

    /// <summary>
    /// Constructs a new constant <see cref="Kel"/> object of exactly one colour from a <see cref="SpecialColour"/>.
    /// </summary>
    /// <param name="code">The colour of this constant.</param>
    public static Kel Make(SpecialColour code) => code;

    #endregion
  }

  /// <summary>
  /// Kel that never changes.
  /// </summary>
  [IoId("00000000-2102-47a8-85ac-48e99ccaeea1")]
  class KelConstant : Kel
  {
    public KelConstant(Color colour) : base(colour)
    {
    }

    public KelConstant(IReader reader) : base(reader)
    {
    }

    public override void Update(string name, double value)
    {
      // NOOP
    }

    public override string Constructor
    {
      get
      {
        return CodeBuilder.Cs(Value);
      }
    }
  }

  /// <summary>
  /// Kel that varies state variables per channel.
  /// </summary>
  [IoId("00000000-f1f5-4583-8236-b634e013fcfb")]
  class KelVariable : Kel
  {
    readonly Nem R;
    readonly Nem G;
    readonly Nem B;
    readonly Nem A;

    /// <summary>
    /// Without an alpha argument, alpha is fixed at a constant 1 and becomes a constant Nem through
    /// the implicit float conversion.
    /// </summary>
    public KelVariable(Nem red, Nem green, Nem blue) : base(new Color(red, green, blue, 1.0F))
    {
      R = red;
      G = green;
      B = blue;
      A = 1.0F;
    }

    public KelVariable(Nem red, Nem green, Nem blue, Nem alpha) : base(new Color(red, green, blue, alpha))
    {
      R = red;
      G = green;
      B = blue;
      A = alpha;
    }

    public KelVariable(IReader reader) : base(reader)
    {
      R = reader.Storable<Nem>("R");
      G = reader.Storable<Nem>("G");
      B = reader.Storable<Nem>("B");
      A = reader.Storable<Nem>("A");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("R", R);
      writer.Storable("G", G);
      writer.Storable("B", B);
      writer.Storable("A", A);
    }

    /// <summary>
    /// Every channel receives every update; each Nem decides for itself whether the name concerns
    /// it.
    /// </summary>
    public override void Update(string name, double value)
    {
      R.Update(name, value);
      G.Update(name, value);
      B.Update(name, value);
      A.Update(name, value);

      // Channel numbers may run outside 0~1 (for example a linear map with a wide range), so they
      // are clipped before a colour is built.
      var r = R.Value.Clip(0.0F, 1.0F);
      var g = G.Value.Clip(0.0F, 1.0F);
      var b = B.Value.Clip(0.0F, 1.0F);
      var a = A.Value.Clip(0.0F, 1.0F);

      Value = new Color(r, g, b, a);
    }

    public override string Constructor
    {
      get
      {
        var r = R.Constructor;
        var g = G.Constructor;
        var b = B.Constructor;
        // A is always assigned by the shown constructors. The three-argument form is emitted only
        // if the alpha constructor text is blank.
        var a = A?.Constructor;

        if (string.IsNullOrWhiteSpace(a))
          return $"Kel.Make({r}, {g}, {b})";

        return $"Kel.Make({r}, {g}, {b}, {a})";
      }
    }
  }

  /// <summary>
  /// Kel that fades in and out of its own value.
  /// </summary>
  [IoId("00000000-b764-437b-b292-eb349bab4f40")]
  class KelFading : Kel
  {
    readonly string State;

    /// <summary>
    /// The stored colour is made fully opaque, so before any update the colour is drawn at alpha 1
    /// whatever alpha was passed in.
    /// </summary>
    public KelFading(string stateName, Color colour) : base(new Color(colour, 1.0F))
    {
      State = stateName;
    }

    public KelFading(IReader reader) : base(reader)
    {
      State = reader.String("State");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("State", State);
    }

    public override void Update(string name, double value)
    {
      // State names are matched ordinally, so "Hover" and "hover" are different states.
      var same = StringComparer.Ordinal.Equals(State, name);

      if (!same)
        return;

      // The state value becomes the alpha directly. For example, 0.4 becomes alpha 0.4, and -2
      // becomes 0.
      var a = ((float)value).Clip(0.0F, 1.0F);

      Value = Value.WithA(a);
    }

    public override string Constructor
    {
      get
      {
        var name = CodeBuilder.Cs(State);

        // Alpha is reset to 1 because the current alpha comes from state, and the generated code
        // must recreate the unfaded colour.
        var color = Value.WithA(1.0F);
        var code = CodeBuilder.Cs(color);

        return $"Kel.Make({name}, {code})";
      }
    }
  }

  /// <summary>
  /// Two-stage Kel that switches between one or the other.
  /// </summary>
  [IoId("00000000-5544-4475-bcdd-97088573d301")]
  class KelDual : Kel
  {
    readonly Color A;
    readonly Color B;
    readonly string State;

    public KelDual(string stateName, Color colour0, Color colour1) : base(colour0)
    {
      State = stateName;
      A = colour0;
      B = colour1;
    }

    public KelDual(IReader reader) : base(reader)
    {
      A = reader.EtoColor("A");
      B = reader.EtoColor("B");
      State = reader.String("State");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.EtoColor("A", A);
      writer.EtoColor("B", B);
      writer.String("State", State);
    }

    public override void Update(string name, double value)
    {
      // The blend weight is taken from the clipped value, so 0 or below gives colour0 and 1 or
      // above gives colour1. For example, 0.25 gives a = 0.75, so each channel is 75% of A plus
      // 25% of B.
      var a = (1.0F - ((float)value).Clip(0.0F, 1.0F));
      var u = (1.0F - a);

      // Only a matching state (ordinal, case-sensitive) changes the colour; any other name leaves
      // the last computed value in place.
      if (!StringComparer.Ordinal.Equals(name, State))
        return;

      var r = a * A.R + u * B.R;
      var g = a * A.G + u * B.G;
      var b = a * A.B + u * B.B;
      var alpha = a * A.A + u * B.A;

      // The blend of two valid colours already stays within 0~1; Clip keeps the channels in range
      // if the inputs do not.
      Value = new Color(r, g, b, alpha).Clip();
    }

    public override string Constructor
    {
      get
      {
        var name = CodeBuilder.Cs(State);
        var a = CodeBuilder.Cs(A);
        var b = CodeBuilder.Cs(B);

        return $"Kel.Make({name}, {a}, {b})";
      }
    }
  }

  /// <summary>
  /// Custom colour combination that can be modded by state.
  /// </summary>
  [IoId("00000000-0b6f-4e43-8c38-7fb6f98ed3d5")]
  class KelMixed : Kel
  {
    readonly Kel A;
    readonly Kel B;
    readonly Nem F;

    /// <summary>
    /// This base colour is only a placeholder, because Resolve is overridden to mix the resolved A
    /// and B each time.
    /// </summary>
    public KelMixed(Kel colour0, Kel colour1, Nem factor) : base(Colors.DeepPink)
    {
      F = factor;
      A = colour0;
      B = colour1;
    }

    public KelMixed(IReader reader) : base(reader)
    {
      A = reader.Storable<Kel>("A");
      B = reader.Storable<Kel>("B");
      F = reader.Storable<Nem>("F");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable("A", A);
      writer.Storable("B", B);
      writer.Storable("F", F);
    }

    /// <summary>
    /// The factor and both child colours are updated, so either child may itself depend on state.
    /// </summary>
    public override void Update(string name, double value)
    {
      F.Update(name, value);
      A.Update(name, value);
      B.Update(name, value);
    }

    public override Color Resolve(IconContext context)
    {
      var a = A.Resolve(context);
      var b = B.Resolve(context);

      // Mixing happens after both children are resolved against the context, so special colours
      // are substituted before blending.
      return a.MoveTo(b, F.Value, true);
    }

    public override string Constructor
    {
      get
      {
        var a = A.Constructor;
        var b = B.Constructor;
        var f = F.Constructor;

        return $"Kel.Make({a}, {b}, {f})";
      }
    }
  }

  /// <summary>
  /// A colour based on the ghost's current mode.
  /// </summary>
  [IoId("00000000-e0db-47f7-af3a-998bd0356d5b")]
  class KelSpecial : Kel
  {
    #region Fields

    public readonly SpecialColour Code;

    #endregion

    /// <summary>
    /// The gray base is replaced on the next line by the UI colour for the code.
    /// </summary>
    public KelSpecial(SpecialColour code) : base(Colors.Gray)
    {
      Value = code.UiColour();
      Code = code;
    }

    /// <summary>
    /// Only the integer code is read back, and it is cast without range checking. Value comes from
    /// the stored Value field.
    /// </summary>
    public KelSpecial(IReader reader) : base(reader)
    {
      var read = reader.Integer32("Code");
      Code = (SpecialColour)read;
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Code", (int)Code);
    }

    public override void Update(string name, double value)
    {
      // noop
    }

    /// <summary>
    /// The colour is looked up from the code on every resolve, so it follows the context rather
    /// than the Value captured at construction.
    /// </summary>
    public override Eto.Drawing.Color Resolve(IconContext context)
    {
      return context.ResolveSpecialColour(Code);
    }

    public override string Constructor
    {
      get
      {
        // This relies on the enum member name matching its C# identifier, so the generated code
        // compiles back to the same code.
        return $"{nameof(Kel)}.{nameof(Make)}({nameof(SpecialColour)}.{Code})";
      }
    }
  }
}
