using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.UI.Icon.Vector
{
    /// <summary>
    /// Represents a state dependent colour used to draw the edges of vector primitives.
    /// 
    /// Edges (<see cref="Kel"/>) only contain descriptions of their own colours.
    /// </summary>
    public abstract class Kel : IStateDependent, IStorable
    {
        #region Factory 

        /// <summary>
        /// Creates an edge that draws with the specified constant colour.
        /// </summary>
        /// <param name="value">A constant colour value.</param>
        public static implicit operator Kel(Color value) => Make(value);

        /// <summary>
        /// Creates whichever edge corresponds to a <see cref="SpecialColour"/>.
        /// </summary>
        /// <param name="code">
        /// Provides a valid icon colouring for cases when you don't know exactly what
        /// the desired colour should be.
        /// </param>
        public static implicit operator Kel(SpecialColour code)
        {
            // SpecialColour.None is never stored; it is swapped for Error so the edge still
            // resolves to a visible colour.
            if (code == SpecialColour.None)
                code = SpecialColour.Error;
            // The returned edge keeps the code, so the context can restyle it on every Resolve
            // instead of fixing one colour now.
            return new KelSpecial(code);
        }

        /// <summary>
        /// Creates an edge that draws with the specified constant colour.
        /// </summary>
        /// <param name="colour">A constant colour value.</param>
        public static Kel Make(Color colour)
        {
            // A constant edge ignores every state update, so the colour given here is the colour
            // drawn.
            return new KelConstant(colour);
        }

        /// <summary>
        /// Creates an edge that is always drawn using the specified colours. If the <paramref name="stateName"/>
        /// matches any change in value, KelDual will update accordingly.
        /// </summary>
        /// <param name="stateName">The name of the state that controls the edge.</param>
        /// <param name="colour0">The edge will draw using this colour when the control state has a value of 0 (or less than 0).</param>
        /// <param name="colour1">The edge will draw using this colour when the control state has a value of 1 (or more than 1).</param>
        public static Kel Make(string stateName, Color colour0, Color colour1)
        {
            // Only state values in 0..1 blend; anything outside is clamped to colour0 or colour1.
            return new KelDual(stateName, colour0, colour1);
        }

        /// <summary>
        /// Creates an edge that draws with the specified colour components.
        /// </summary>
        /// <param name="red">Numeric value for the red component, regardless of its origins.</param>
        /// <param name="green">Numeric value for the green component, regardless of its origins.</param>
        /// <param name="blue">Numeric value for the blue component, regardless of its origins.</param>
        public static Kel Make(Nem red, Nem green, Nem blue)
        {
            // Alpha is fixed at 1 here, so the result is opaque until a component Nem changes the
            // colour.
            return new KelVariable(red, green, blue);
        }

        /// <summary>
        /// Creates an edge that draws with the specified colour components.
        /// </summary>
        /// <param name="red">Numeric value for the red component, regardless of its origins.</param>
        /// <param name="green">Numeric value for the green component, regardless of its origins.</param>
        /// <param name="blue">Numeric value for the blue component, regardless of its origins.</param>
        /// <param name="alpha">Numeric value for the alpha component, regardless of its origins.</param>
        public static Kel Make(Nem red, Nem green, Nem blue, Nem alpha)
        {
            return new KelVariable(red, green, blue, alpha);
        }

        /// <summary>
        /// Creates an edge that draws with the same RGB colours, but either fades away or becomes
        /// fully apparent as its A value is changed.
        /// </summary>
        /// <param name="stateName">The name of the state that affects the A value of the colour.</param>
        /// <param name="colour">The colour that will be used to determine the RGB components of the output edge colour.</param>
        public static Kel Make(string stateName, Color colour)
        {
            // Only the alpha channel follows the state; RGB stays that of the given colour, and
            // alpha starts at 1.
            return new KelFading(stateName, colour);
        }

        /// <summary>
        /// Creates an edge that fades between two other edges. While both sub-edges are themselves state sensitive,
        /// this edge will only automatically update due to the <paramref name="mix"/> state factor.
        /// </summary>
        /// <param name="a">The edge used when the mix factor is 0.</param>
        /// <param name="b">The edge used when the mix factor is 1.</param>
        /// <param name="mix">The factor that blends between the two edges.</param>
        public static Kel Make(Kel a, Kel b, Nem mix)
        {
            // The blend is computed at Resolve time from the current colours of both sub-edges, so
            // special colours in a or b still follow the context.
            return new KelMixed(a, b, mix);
        }

        /// <summary>
        /// Creates whichever edge corresponds to a <see cref="SpecialColour"/>.
        /// </summary>
        /// <param name="code">
        /// Provides a valid icon colouring for cases when you don't know exactly what
        /// the desired colour should be.
        /// </param>
        public static Kel Make(SpecialColour code)
        {
            // Goes through the implicit conversion, so None is mapped to Error here too.
            return code;
        }

        #endregion
        #region Protected

        /// <summary>
        /// Initialise a <see cref="Kel"/> with a fixed constant value.
        /// </summary>
        protected Kel(Color colour)
        {
            Value = colour;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        protected Kel(IReader reader)
        {
            // Every subclass reads this base "Value" first, so the same key has to be written by
            // Store before any subclass keys.
            Value = reader.EtoColor("Value");
        }

        #endregion
        #region Public
        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public virtual void Store(IWriter writer)
        {
            // Subclasses call this before writing their own keys; the reading constructors rely on
            // "Value" being present.
            writer.EtoColor("Value", Value);
        }

        /// <summary>
        /// The value colour that would be drawn if resolved in absence of a context.
        /// </summary>
        public Color Value { get; protected set; }

        /// <summary>
        /// Determine a definite colour value given a context.
        /// If it is impossible to resolve, try to provide the best available value as a backup.
        /// </summary>
        public virtual Color Resolve(IconContext context)
        {
            // Value is passed through the context, so a plain colour may still be restyled by it.
            return context.ResolveSpecialColour(Value);
        }

        #endregion
        /// <summary>
        /// Update any internal state that depends on the named variable.
        /// </summary>
        public abstract void Update(string name, double value);
    }

    /// <summary>
    /// Represents an edge that is a single fixed color regardless of state.
    /// </summary>
    [IoId("00000000-2102-47A8-85AC-48E99CCAEEA1")]
    internal class KelConstant : Kel
    {
        #region Construtors
        /// <summary>
        /// Initialise a <see cref="KelConstant"/> with a fixed constant value.
        /// </summary>
        public KelConstant(Color colour) : base(colour)
        {

        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public KelConstant(IReader reader) : base (reader)
        {

        }

        #endregion
        #region Public

        /// <summary>
        /// Changing state is ignored by this edge.
        /// </summary>
        public override void Update(string name, double value)
        {

        }

        #endregion
    }

    /// <summary>
    /// Represents an edge whose colour components are numbers that may depend on state.
    /// </summary>
    [IoId("00000000-f1f5-4583-8236-b634e013fcfb")]
    internal class KelVariable : Kel
    {
        #region Fields

        private readonly Nem R;
        private readonly Nem G;
        private readonly Nem B;
        private readonly Nem A;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="KelVariable"/> with opaque colour components.
        /// </summary>
        public KelVariable(Nem red, Nem green, Nem blue) : base(new Color(red, green, blue, 1.0f))
        {
            // Each Nem is kept as well as its current value, so later state updates can rebuild
            // the colour.
            R = red;
            G = green;
            B = blue;
            // The float converts to a constant Nem, so alpha never responds to state in this
            // overload.
            A = 1.0f;
        }

        /// <summary>
        /// Initialise a <see cref="KelVariable"/> with colour components.
        /// </summary>
        public KelVariable(Nem red, Nem green, Nem blue, Nem alpha) : base(new Color(red, green, blue, alpha))
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public KelVariable(IReader reader) : base(reader)
        {
            // The key order here matches Store; each Nem is rebuilt with its own stored type and
            // value.
            R = reader.Storable<Nem>("R");
            G = reader.Storable<Nem>("G");
            B = reader.Storable<Nem>("B");
            A = reader.Storable<Nem>("A");
        }

        #endregion
        #region Properties

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("R", R);
            writer.Storable("G", G);
            writer.Storable("B", B);
            writer.Storable("A", A);
        }

        #endregion
        /// <summary>
        /// Any change in state will be forwarded to all colour nems.
        /// </summary>
        public override void Update(string name, double value)
        {
            // All four components get every update, because each may follow a different state
            // name.
            R.Update(name, value);
            G.Update(name, value);
            B.Update(name, value);
            A.Update(name, value);

            // Nem values are not bounded, so each channel is clamped to 0..1 before building the
            // colour, e.g. a red of 1.4 draws as 1.
            float r = R.Value.Clip(0.0f, 1.0f);
            float g = G.Value.Clip(0.0f, 1.0f);
            float b = B.Value.Clip(0.0f, 1.0f);
            float a = A.Value.Clip(0.0f, 1.0f);
            Value = new Color(r, g, b, a);
        }
    }
    /// <summary>
    /// Represents an edge whose alpha depends on a named state and that uses a common RGB as a reference.
    /// </summary>
    [IoId("00000000-b764-437b-b292-eb349bab4f40")]
    internal class KelFading : Kel
    {
        #region Fields

        private readonly string State;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="KelFading"/> with a fixed constant value.
        /// </summary>
        public KelFading(string stateName, Color colour) : base(new Color(colour, 1.0f))
        {
            State = stateName;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public KelFading(IReader reader) : base(reader)
        {
            State = reader.String("State");
        }

        #endregion
        #region Properties

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.String("State", State);
        }

        #endregion
        /// <summary>
        /// If names match, change the alpha value of the fixed colour accordingly.
        /// </summary>
        public override void Update(string name, double value)
        {
            // Names are compared ordinally, so "Hover" and "hover" are separate states.
            if (string.Equals(State, name, StringComparison.Ordinal) is false)
                return;

            // A state of -0.5 gives alpha 0 and 2 gives alpha 1; RGB is left as it was.
            var alpha = ((float)value).Clip(0.0f, 1.0f);
            Value = Value.WithA(alpha);
        }
    }
    /// <summary>
    /// Represents an edge whose colour depends on a named state and that interpolates between two other colours.
    /// </summary>
    [IoId("00000000-5544-4475-bcdd-97088573d301")]
    internal class KelDual : Kel
    {
        #region Fields

        private readonly Color A;
        private readonly Color B;
        private readonly string State;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="KelDual"/> with a fixed colours and state name.
        /// </summary>
        public KelDual(string stateName, Color colour0, Color colour1) : base(colour0)
        {
            State = stateName;
            A = colour0;
            B = colour1;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public KelDual(IReader reader) : base(reader)
        {
            // These keys are read after the base "Value", matching the order Store writes them.
            A = reader.EtoColor("A");
            B = reader.EtoColor("B");
            State = reader.String("State");
        }

        #endregion
        #region Properties

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.EtoColor("A", A);
            writer.EtoColor("B", B);
            writer.String("State", State);
        }

        #endregion
        /// <summary>
        /// If names match, interpolate between the two colours accordingly.
        /// </summary>
        public override void Update(string name, double value)
        {
            // Updates for other state names leave the last blended colour in place.
            if (string.Equals(name, State, StringComparison.Ordinal) is false)
                return;

            // Linear blend per channel. With factor 0.25, A.R 0 and B.R 1, the result red is
            // 0.75*0 + 0.25*1 = 0.25.
            var factor = ((float)value).Clip(0.0f, 1.0f);
            float r = ((1.0f - factor) * A.R) + (factor * B.R);
            float g = ((1.0f - factor) * A.G) + (factor * B.G);
            float b = ((1.0f - factor) * A.B) + (factor * B.B);
            float a = ((1.0f - factor) * A.A) + (factor * B.A);
            // The final Clip keeps channels inside the colour range even if float rounding drifts
            // past it.
            Value = new Color(r, g, b, a).Clip();
        }
    }

    /// <summary>
    /// Represents an edge that blends between two other edges using a mix factor.
    /// </summary>
    [IoId("00000000-0b6f-4e43-8c38-7fb6f98ed3d5")]
    internal class KelMixed : Kel
    {
        #region Fields

        /// <summary>
        /// Sub-edges are owned and updated by this edge; Value stays as the placeholder colour and
        /// is not used by Resolve.
        /// </summary>
        private readonly Kel A;
        private readonly Kel B;
        private readonly Nem F;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="KelMixed"/> with two edges and a single mix factor.
        /// </summary>
        public KelMixed(Kel colour0, Kel colour1, Nem factor) : base(Colors.DeepPink)
        {
            // DeepPink is only the base Value; the drawn colour always comes from Resolve.
            F = factor;
            A = colour0;
            B = colour1;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public KelMixed(IReader reader) : base(reader)
        {
            A = reader.Storable<Kel>("A");
            B = reader.Storable<Kel>("B");
            F = reader.Storable<Nem>("F");
        }

        #endregion
        #region Properties

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Storable("A", A);
            writer.Storable("B", B);
            writer.Storable("F", F);
        }

        #endregion
        /// <summary>
        /// Uses the latest state to update factor and sub-edges.
        /// </summary>
        public override void Update(string name, double value)
        {
            // The factor and both sub-edges get every update, since each may depend on a different
            // state.
            F.Update(name, value);
            A.Update(name, value);
            B.Update(name, value);
        }

        /// <summary>
        /// Use the mix factor to adjust colour.
        /// </summary>
        public override Color Resolve(IconContext context)
        {
            var c0 = A.Resolve(context);
            var c1 = B.Resolve(context);
            // F.Value is handed to MoveTo as is, with no clamping here.
            return c0.MoveTo(c1, F.Value, true);
        }
    }

    /// <summary>
    /// Represents an edge whose colour is a special colour resolved by the drawing context.
    /// </summary>
    [IoId("00000000-e0db-47f7-af3a-998bd0356d5b")]
    internal class KelSpecial : Kel
    {
        #region Fields

        /// <summary>
        /// Gets the special colour code used.
        /// </summary>
        public readonly SpecialColour Code;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialise a <see cref="KelSpecial"/> with a single special colour.
        /// </summary>
        public KelSpecial(SpecialColour code) : base(Colors.Gray)
        {
            // Value holds the UI colour for the code as the context-free fallback; Resolve still
            // asks the context using Code.
            Value = code.UiColour();
            Code = code;
        }

        /// <summary>
        /// Read a shape from storage.
        /// </summary>
        public KelSpecial(IReader reader) : base(reader)
        {
            // The enum is stored as its integer, so changing the numeric values of SpecialColour
            // changes how saved edges load.
            Code = (SpecialColour)reader.Integer32("Code");
        }

        #endregion
        #region Properties

        /// <summary>
        /// Write this shape to storage.
        /// </summary>
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("Code", (int)Code);
        }

        #endregion
        #region Public

        /// <summary>
        /// Changing state is ignored by this edge.
        /// </summary>
        public override void Update(string name, double value)
        {

        }

        /// <summary>
        /// Gets the appropriately styled colour by name.
        /// </summary>
        public override Color Resolve(IconContext context)
        {
            // Resolves from Code, not Value, so the colour follows the current context style.
            return context.ResolveSpecialColour(Code);
        }

        #endregion
    }
}
