using Eto.Drawing;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Contains the appearance parameters for an item in a preview.
    /// </summary>
    [IoId("00000000-E1FD-4687-94D6-7CA12787698B")]
    public sealed class Semblance : IStorable
    {
        /// <summary>Creates a new, custom semblance from several other semblances.</summary>
        /// <param name="points">The point semblance.</param>
        /// <param name="planes">The plane semblance.</param>
        /// <param name="curves">The curve semblance.</param>
        /// <param name="isocurves">The isocurve semblance.</param>
        /// <param name="nakedEdges">The naked edge semblance.</param>
        /// <param name="innerEdges">The inner edge semblance.</param>
        /// <param name="nakedTrims">The naked trim semblance.</param>
        /// <param name="innerTrims">The inner trim semblance.</param>
        /// <param name="nonManifold">The non-manifold semblance.</param>
        /// <param name="planarNatural">The natural, planar face semblance.</param>
        /// <param name="curvedNatural">The natural, curved face semblance.</param>
        /// <param name="planarTrimmed">The trimmed, planar face semblance.</param>
        /// <param name="curvedTrimmed">The trimmed, curved face semblance.</param>
        public Semblance(PointSemblance points, PlaneSemblance planes, CurveSemblance curves, CurveSemblance isocurves, CurveSemblance nakedEdges, CurveSemblance innerEdges, CurveSemblance nakedTrims, CurveSemblance innerTrims, CurveSemblance nonManifold, FaceSemblance planarNatural, FaceSemblance curvedNatural, FaceSemblance planarTrimmed, FaceSemblance curvedTrimmed)
        {
            // The constructor accepts null for any part; WithColour and the With... methods pass
            // nulls through unchanged.
            Points = points;
            Planes = planes;
            Curves = curves;
            Isocurves = isocurves;
            InnerEdges = innerEdges;
            NakedEdges = nakedEdges;
            InnerTrims = innerTrims;
            NakedTrims = nakedTrims;
            NonManifold = nonManifold;
            PlanarNatural = planarNatural;
            CurvedNatural = curvedNatural;
            PlanarTrimmed = planarTrimmed;
            CurvedTrimmed = curvedTrimmed;
        }

        /// <summary>
        /// Duplicates the semblance.
        /// </summary>
        internal Semblance Duplicate()
        {
            // A shallow copy that shares the part instances and leaves the Resolved... properties
            // unset on the new instance.
            return new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        }

        /// <summary>Recall a semblance from storage.</summary>
        /// <param name="reader">The reader.</param>
        public Semblance(IReader reader)
        {
            // Reading by name rather than position makes field order irrelevant, but each name
            // must match the key written in Store.
            this.Points = reader.Storable<PointSemblance>(nameof(this.Points));
            this.Planes = reader.Storable<PlaneSemblance>(nameof(this.Planes));
            this.Curves = reader.Storable<CurveSemblance>(nameof(this.Curves));
            this.Isocurves = reader.Storable<CurveSemblance>(nameof(this.Isocurves));
            this.NakedEdges = reader.Storable<CurveSemblance>(nameof(this.NakedEdges));
            this.InnerEdges = reader.Storable<CurveSemblance>(nameof(this.InnerEdges));
            this.NakedTrims = reader.Storable<CurveSemblance>(nameof(this.NakedTrims));
            this.InnerTrims = reader.Storable<CurveSemblance>(nameof(this.InnerTrims));
            this.NonManifold = reader.Storable<CurveSemblance>(nameof(this.NonManifold));
            this.PlanarNatural = reader.Storable<FaceSemblance>(nameof(this.PlanarNatural));
            this.CurvedNatural = reader.Storable<FaceSemblance>(nameof(this.CurvedNatural));
            this.PlanarTrimmed = reader.Storable<FaceSemblance>(nameof(this.PlanarTrimmed));
            this.CurvedTrimmed = reader.Storable<FaceSemblance>(nameof(this.CurvedTrimmed));
        }
        /// <summary>Store this semblance.</summary>
        /// <param name="writer">The writer.</param>
        public void Store(IWriter writer)
        {
            // Keys come from nameof, so renaming one of these properties changes the storage key
            // and breaks reading of older files.
            writer.Storable(nameof(this.Points), this.Points);
            writer.Storable(nameof(this.Planes), this.Planes);
            writer.Storable(nameof(this.Curves), this.Curves);
            writer.Storable(nameof(this.Isocurves), this.Isocurves);
            writer.Storable(nameof(this.NakedEdges), this.NakedEdges);
            writer.Storable(nameof(this.InnerEdges), this.InnerEdges);
            writer.Storable(nameof(this.NakedTrims), this.NakedTrims);
            writer.Storable(nameof(this.InnerTrims), this.InnerTrims);
            writer.Storable(nameof(this.NonManifold), this.NonManifold);
            writer.Storable(nameof(this.PlanarNatural), this.PlanarNatural);
            writer.Storable(nameof(this.CurvedNatural), this.CurvedNatural);
            writer.Storable(nameof(this.PlanarTrimmed), this.PlanarTrimmed);
            writer.Storable(nameof(this.CurvedTrimmed), this.CurvedTrimmed);
        }

        /// <summary>The semblance to display points with.</summary>
        public PointSemblance Points { get; }
        /// <summary>The semblance to display planes with.</summary>
        public PlaneSemblance Planes { get; }
        /// <summary>The semblance to display curves with.</summary>
        public CurveSemblance Curves { get; }
        /// <summary>The semblance to display isocurves with.</summary>
        public CurveSemblance Isocurves { get; }
        /// <summary>The semblance to display naked edges with.</summary>
        public CurveSemblance NakedEdges { get; }
        /// <summary>The semblance to display naked trims with.</summary>
        public CurveSemblance NakedTrims { get; }
        /// <summary>The semblance to display inner edges with.</summary>
        public CurveSemblance InnerEdges { get; }
        /// <summary>The semblance to display inner trims with.</summary>
        public CurveSemblance InnerTrims { get; }
        /// <summary>The semblance to display non-manifold edges with.</summary>
        public CurveSemblance NonManifold { get; }
        /// <summary>The semblance to display natural, planar faces with.</summary>
        public FaceSemblance PlanarNatural { get; }
        /// <summary>The semblance to display natural, curved faces with.</summary>
        public FaceSemblance CurvedNatural { get; }
        /// <summary>The semblance to display trimmed, planar trimmed faces with.</summary>
        public FaceSemblance PlanarTrimmed { get; }
        /// <summary>The semblance to display trimmed, curved faces with.</summary>
        public FaceSemblance CurvedTrimmed { get; }

        /// <summary>Receives the semblance for points pre-rule evaluation.</summary>
        internal PointSemblance ResolvedPoints { get; set; }
        /// <summary>Receives the semblance for planes pre-rule evaluation.</summary>
        internal PlaneSemblance ResolvedPlanes { get; set; }
        /// <summary>Receives the semblance for curves pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedCurves { get; set; }
        /// <summary>Receives the semblance for isocurves pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedIsocurves { get; set; }
        /// <summary>Receives the semblance for naked edges pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedNakedEdges { get; set; }
        /// <summary>Receives the semblance for inner edges pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedInnerEdges { get; set; }
        /// <summary>Receives the semblance for naked trims pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedNakedTrims { get; set; }
        /// <summary>Receives the semblance for inner trims pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedInnerTrims { get; set; }
        /// <summary>Receives the semblance for non-manifold edges pre-rule evaluation.</summary>
        internal CurveSemblance ResolvedNonManifold { get; set; }
        /// <summary>Receives the semblance for natural, planar faces pre-rule evaluation.</summary>
        internal FaceSemblance ResolvedPlanarNatural { get; set; }
        /// <summary>Receives the semblance for natural, curved faces pre-rule evaluation.</summary>
        internal FaceSemblance ResolvedCurvedNatural { get; set; }
        /// <summary>Receives the semblance for planar, trimmed faces pre-rule evaluation.</summary>
        internal FaceSemblance ResolvedPlanarTrimmed { get; set; }
        /// <summary>Receives the semblance for curved, trimmed faces pre-rule evaluation.</summary>
        internal FaceSemblance ResolvedCurvedTrimmed { get; set; }

        /// <summary>Resolves the curve semblance for a given kind.</summary>
        /// <param name="kind">The result of which to grab the semblance.</param>
        /// <returns>The semblance for the kind.</returns>
        internal CurveSemblance Resolve(CurveKind kind)
        {
            // Every case returns a Resolved... value that stays null until it is assigned, which
            // never happens in this class.
            switch (kind)
            {
                case CurveKind.Curve: return this.ResolvedCurves;
                case CurveKind.InnerEdge: return this.ResolvedInnerEdges;
                case CurveKind.NakedEdge: return this.ResolvedNakedEdges;
                case CurveKind.InnerTrim: return this.ResolvedInnerTrims;
                case CurveKind.NakedTrim: return this.ResolvedNakedTrims;
                case CurveKind.NonManifold: return this.ResolvedNonManifold;
                case CurveKind.Isocurve: return this.ResolvedIsocurves;
            }
            // Unlisted curve kinds use the plain curve semblance.
            return this.ResolvedCurves;
        }
        /// <summary>Resolves the face semblance for a given kind.</summary>
        /// <param name="kind">The result of which to grab the semblance.</param>
        /// <returns>The semblance for the kind.</returns>
        internal FaceSemblance Resolve(FaceKind kind)
        {
            // As with curves, an unassigned Resolved... value returns null.
            switch (kind)
            {
                case FaceKind.PlanarNatural: return this.ResolvedPlanarNatural;
                case FaceKind.CurvedNatural: return this.ResolvedCurvedNatural;
                case FaceKind.PlanarTrimmed: return this.ResolvedPlanarTrimmed;
                case FaceKind.CurvedTrimmed: return this.ResolvedCurvedTrimmed;
            }
            // Unlisted face kinds use the natural, planar face semblance.
            return this.ResolvedPlanarNatural;
        }

        /// <summary>Creates a copy of this semblance with a given baseline colour.</summary>
        public Semblance WithColour(Eto.Drawing.Color colour)
        {
            // Null parts stay null in the copy because of the null-conditional calls.
            PointSemblance p = this.Points?.WithColour(colour);
            PlaneSemblance pl = this.Planes?.WithColour(colour);
            CurveSemblance c = this.Curves?.WithColour(colour);
            CurveSemblance ic = this.Isocurves?.WithColour(colour);
            CurveSemblance e = this.InnerEdges?.WithColour(colour);
            CurveSemblance ne = this.NakedEdges?.WithColour(colour);
            CurveSemblance t = this.InnerTrims?.WithColour(colour);
            CurveSemblance nt = this.NakedTrims?.WithColour(colour);
            CurveSemblance nm = this.NonManifold?.WithColour(colour);
            // Faces take a colour lightened by 0.1 compared with points, planes and curves, so
            // they stand apart from the edges drawn on them.
            Color faceColour = colour.Lighten(0.1f);
            FaceSemblance pn = this.PlanarNatural?.WithColour(faceColour);
            FaceSemblance cn = this.CurvedNatural?.WithColour(faceColour);
            FaceSemblance pt = this.PlanarTrimmed?.WithColour(faceColour);
            FaceSemblance ct = this.CurvedTrimmed?.WithColour(faceColour);
            // Arguments follow the constructor order, naked before inner, which is the reverse of
            // the local variable order above.
            return new Semblance(p, pl, c, ic, ne, e, nt, t, nm, pn, cn, pt, ct);
        }
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="points">The base semblance for points.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithPoints(PointSemblance points) => new Semblance(points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="planes">The base semblance for planes.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithPlanes(PlaneSemblance planes) => new Semblance(this.Points, planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="curves">The base semblance for curves.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithCurves(CurveSemblance curves) => new Semblance(this.Points, this.Planes, curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="isocurves">The base semblance for isocurves.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithIsocurves(CurveSemblance isocurves) => new Semblance(this.Points, this.Planes, this.Curves, isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="innerEdges">The base semblance for inner edges.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithInnerEdges(CurveSemblance innerEdges) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, innerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="nakedEdges">The base semblance for naked edges.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithNakedEdges(CurveSemblance nakedEdges) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, nakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="innerTrims">The base semblance for innerTrims.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithInnerTrims(CurveSemblance innerTrims) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, innerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="nakedTrims">The base semblance for naked trims.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithNakedTrims(CurveSemblance nakedTrims) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, nakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="nonManifold">The base semblance for non-manifold curves.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithNonManifold(CurveSemblance nonManifold) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, nonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="planarNatural">The base semblance for natural, planar faces.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithPlanarNatural(FaceSemblance planarNatural) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, planarNatural, this.CurvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="curvedNatural">The base semblance for natural, curved faces.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithCurvedNatural(FaceSemblance curvedNatural) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, curvedNatural, this.PlanarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="planarTrimmed">The base semblance for trimmed, planar faces.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithPlanarTrimmed(FaceSemblance planarTrimmed) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, planarTrimmed, this.CurvedTrimmed);
        /// <summary>Copies this semblance, replacing a single part.</summary>
        /// <param name="curvedTrimmed">The base semblance for trimmed, curved faces.</param>
        /// <returns>The new semblance.</returns>
        public Semblance WithCurvedTrimmed(FaceSemblance curvedTrimmed) => new Semblance(this.Points, this.Planes, this.Curves, this.Isocurves, this.NakedEdges, this.InnerEdges, this.NakedTrims, this.InnerTrims, this.NonManifold, this.PlanarNatural, this.CurvedNatural, this.PlanarTrimmed, curvedTrimmed);
    }
}
