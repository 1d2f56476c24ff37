using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Display;
using GH = Grasshopper;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Specifies the appearance of a point.
    /// </summary>
    [IoId("00000000-1A12-4741-AEDF-14433B596F8A")]
    public sealed class PointSemblance : IStorable
    {
        #region IO
        /// <summary>
        /// Initialises a point semblance.
        /// </summary>
        public PointSemblance(Color? colour, float? radius, Symbol? symbol)
            : this(colour ?? Defaults.UnsetColour, colour.HasValue,
                  radius ?? Defaults.UnsetNumber, radius.HasValue,
                  symbol ?? 0, symbol.HasValue)
        {
        }

        /// <summary>
        /// Initialises a point semblance.
        /// </summary>
        public PointSemblance(Color colour, bool useColour, float radius, bool useRadius,
            Symbol symbol, bool useSymbol)
        {
            Colour = colour;
            Radius = radius;
            Symbol = symbol;
            UseColour = useColour && Defaults.IsSet(colour);
            UseRadius = useRadius && Defaults.IsSet(radius);
            UseSymbol = useSymbol && Defaults.IsSet(symbol);
        }

        /// <summary>
        /// Reads a point semblance from an archive.
        /// </summary>
        public PointSemblance(IReader reader)
        {
            Colour = reader.EtoColor("Colour");
            Radius = reader.Number32("Radius");
            Symbol = (Symbol)reader.Integer32("Symbol");
            UseColour = reader.Boolean("UseColour");
            UseRadius = reader.Boolean("UseRadius");
            UseSymbol = reader.Boolean("UseSymbol");
        }

        /// <summary>
        /// Writes a point semblance to an archive.
        /// </summary>
        public void Store(IWriter writer)
        {
            writer.EtoColor("Colour", Colour);
            writer.Number32("Radius", Radius);
            writer.Integer32("Symbol", (int)Symbol);
            writer.Boolean("UseColour", UseColour);
            writer.Boolean("UseRadius", UseRadius);
            writer.Boolean("UseSymbol", UseSymbol);
        }

        #endregion

        #region properties

        /// <summary>
        /// The attributes are built once on first access and cached; the instance is immutable, so
        /// the cached attributes stay valid.
        /// </summary>
        DisplayPointAttributes _atts;

        /// <summary>
        /// Gets the radius of the points.
        /// </summary>
        public float Radius { get; }

        /// <summary>
        /// Gets whether or not a radius is specified.
        /// </summary>
        public bool UseRadius { get; }

        /// <summary>
        /// Gets the colour of the points.
        /// </summary>
        public Color Colour { get; }

        /// <summary>
        /// Gets whether or not a colour is specified.
        /// </summary>
        public bool UseColour { get; }

        /// <summary>
        /// Gets the symbol of the points.
        /// </summary>
        public Symbol Symbol { get; }

        /// <summary>
        /// Gets whether or not a symbol is specified.
        /// </summary>
        public bool UseSymbol { get; }

        /// <summary>
        /// Gets a <see cref="DisplayPointAttributes"/> with data from this semblance.
        /// </summary>
        public DisplayPointAttributes Attributes
        {
            get
            {
                if (_atts == null)
                {
                    var atts = new DisplayPointAttributes();

                    #region style

                    if (UseSymbol)
                    {
                        // Square and diamond share one shape, as do plus and cross; they differ
                        // only by a quarter-turn rotation of π/4.
                        switch (Symbol)
                        {
                            case Symbol.None:
                                atts.PointStyle = PointStyle.Hidden;
                                break;


                            case Symbol.Circle:
                                atts.PointStyle = PointStyle.RoundSimple;
                                break;


                            case Symbol.Square:
                                atts.PointStyle = PointStyle.Simple;
                                atts.RotationRadians = 0;
                                break;


                            case Symbol.Diamond:
                                atts.PointStyle = PointStyle.Simple;
                                atts.RotationRadians = (float)(0.25 * Math.PI);
                                break;


                            case Symbol.Plus:
                                atts.PointStyle = PointStyle.X;
                                atts.RotationRadians = (float)(0.25 * Math.PI);
                                break;


                            case Symbol.Cross:
                                atts.PointStyle = PointStyle.X;
                                atts.RotationRadians = 0;
                                break;


                            // Any symbol without its own case is drawn as an arrow tip.
                            default:
                                atts.PointStyle = PointStyle.ArrowTip;
                                atts.RotationRadians = 0;
                                break;
                        }
                    }

                    #endregion

                    // The radius value is assigned to the diameter as it stands, without any
                    // scaling.
                    if (UseRadius)
                        atts.Diameter = Radius;
                    // Settings that are unspecified leave the attribute defaults unchanged.
                    if (UseColour)
                        atts.FillColor = Colour.ToGdi();

                    _atts = atts;
                }

                return _atts;
            }
        }

        #endregion

        /// <summary>
        /// Gets a new copy of this semblance with a specified colour.
        /// </summary>
        public PointSemblance WithColour(Color colour)
        {
            return new PointSemblance(colour, true, Radius, UseRadius, Symbol, UseSymbol);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified radius.
        /// </summary>
        public PointSemblance WithRadius(float radius)
        {
            return new PointSemblance(Colour, UseColour, radius, true, Symbol, UseSymbol);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified symbol.
        /// </summary>
        public PointSemblance WithSymbol(Symbol symbol)
        {
            return new PointSemblance(Colour, UseColour, Radius, UseRadius, symbol, true);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a colour.
        /// </summary>
        public PointSemblance WithoutColour()
        {
            return new PointSemblance(Colour, false, Radius, UseRadius, Symbol, UseSymbol);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a radius.
        /// </summary>
        public PointSemblance WithoutRadius()
        {
            return new PointSemblance(Colour, UseColour, Radius, false, Symbol, UseSymbol);
        }

        /// <summary>
        /// Gets a new copy of this semblance without a symbol.
        /// </summary>
        public PointSemblance WithoutSymbol()
        {
            return new PointSemblance(Colour, UseColour, Radius, UseRadius, Symbol, false);
        }

        internal static PointSemblance ResolveSoft(PointSemblance basis, PointSemblance fallback)
        {
            return Resolve(basis, fallback, true);
        }
        internal static PointSemblance ResolveHard(PointSemblance basis, PointSemblance fallback)
        {
            return Resolve(basis, fallback, false);
        }
        static PointSemblance Resolve(PointSemblance basis,
            PointSemblance fallback, bool soft)
        {
            if (fallback == null)
                throw new ArgumentNullException(nameof(fallback));
            // A missing basis returns the fallback object itself.
            if (basis == null)
                return fallback;

            var colour = basis.Colour;
            var radius = basis.Radius;
            var symbol = basis.Symbol;
            var useColour = basis.UseColour;
            var useRadius = basis.UseRadius;
            var useSymbol = basis.UseSymbol;

            Defaults.Resolve(ref colour, ref useColour, fallback.Colour, fallback.UseColour, soft);
            Defaults.Resolve(ref radius, ref useRadius, fallback.Radius, fallback.UseRadius, soft);
            Defaults.Resolve(ref symbol, ref useSymbol, fallback.Symbol, fallback.UseSymbol, soft);

            return new PointSemblance(colour, useColour, radius, useRadius, symbol, useSymbol);
        }
    }
}
