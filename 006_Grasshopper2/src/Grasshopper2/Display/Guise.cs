using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display;

/// <summary>
/// Represents a set of graphical settings, which is used to draw data on the canvas and elsewhere.
/// </summary>
/// <remarks>
/// Each property is a Guise for a particular type of data.
/// </remarks>
[IoId("00000000-E1FD-4687-94D6-7CA12787698B")]
public sealed class Guise : IStorable
  {
  /// <summary>
  /// Constructs a new Guise with the specified properties.
  /// </summary>
  /// <remarks>
  /// Any null arguments will be replaced with an empty Guise.
  /// </remarks>
  public Guise
    (
    GuisePoint points = null,
    GuisePlane planes = null,
    GuiseCurve curves = null,
    GuiseCurve isocurves = null,
    GuiseCurve nakedEdges = null,
    GuiseCurve innerEdges = null,
    GuiseCurve nakedTrims = null,
    GuiseCurve innerTrims = null,
    GuiseCurve nonManifold = null,
    GuiseFacet planarNatural = null,
    GuiseFacet curvedNatural = null,
    GuiseFacet planarTrimmed = null,
    GuiseFacet curvedTrimmed = null
    )
    {
    // Every instance gets a fresh Id, so copies made by the With methods never share an Id with
    // their source.
    Id = Guid.NewGuid();

    // Null arguments fall back to the shared empty Guises, so the properties are never null after
    // this constructor.
    Points = points ?? Defaults.EmptyPoints;
    Planes = planes ?? Defaults.EmptyPlanes;
    Curves = curves ?? Defaults.EmptyCurves;
    Isocurves = isocurves ?? Defaults.EmptyCurves;
    NakedEdges = nakedEdges ?? Defaults.EmptyCurves;
    InnerEdges = innerEdges ?? Defaults.EmptyCurves;
    NakedTrims = nakedTrims ?? Defaults.EmptyCurves;
    InnerTrims = innerTrims ?? Defaults.EmptyCurves;
    NonManifold = nonManifold ?? Defaults.EmptyCurves;
    PlanarNatural = planarNatural ?? Defaults.EmptyFacets;
    CurvedNatural = curvedNatural ?? Defaults.EmptyFacets;
    PlanarTrimmed = planarTrimmed ?? Defaults.EmptyFacets;
    CurvedTrimmed = curvedTrimmed ?? Defaults.EmptyFacets;

    // MeshEdges is not a constructor argument; the copy methods set it afterwards in an object
    // initializer, and any new copy method must do the same or the mesh edges are reset to empty.
    MeshEdges = Defaults.EmptyMeshEdges;
    }

  /// <summary>
  /// Deserializes a Guise from an IO reader.
  /// </summary>
  /// <param name="reader"></param>
  public Guise(IReader reader)
    {
    // Id is not stored, so every deserialized instance gets a fresh Id.
    Id = Guid.NewGuid();
    Points = reader.Storable<GuisePoint>("Points");
    Planes = reader.Storable<GuisePlane>("Planes");
    Curves = reader.Storable<GuiseCurve>("Curves");
    Isocurves = reader.Storable<GuiseCurve>("Isocurves");
    NakedEdges = reader.Storable<GuiseCurve>("NakedEdges");
    InnerEdges = reader.Storable<GuiseCurve>("InnerEdges");
    NakedTrims = reader.Storable<GuiseCurve>("NakedTrims");
    InnerTrims = reader.Storable<GuiseCurve>("InnerTrims");
    NonManifold = reader.Storable<GuiseCurve>("NonManifold");
    PlanarNatural = reader.Storable<GuiseFacet>("PlanarNatural");
    CurvedNatural = reader.Storable<GuiseFacet>("CurvedNatural");
    PlanarTrimmed = reader.Storable<GuiseFacet>("PlanarTrimmed");
    CurvedTrimmed = reader.Storable<GuiseFacet>("CurvedTrimmed");

    // MeshEdges is optional in stored data, because Store skips it when it is empty, so a missing
    // node is read back as the empty default.
    MeshEdges = reader.HasNode("MeshEdges") ? reader.Storable<GuiseMeshEdges>("MeshEdges") : Defaults.EmptyMeshEdges;
    }

  /// <summary>
  /// Serializes the Guise to an IO writer.
  /// </summary>
  /// <param name="writer"></param>
  public void Store(IWriter writer)
    {
    writer.Storable("Points", Points);
    writer.Storable("Planes", Planes);
    writer.Storable("Curves", Curves);
    writer.Storable("Isocurves", Isocurves);
    writer.Storable("NakedEdges", NakedEdges);
    writer.Storable("InnerEdges", InnerEdges);
    writer.Storable("NakedTrims", NakedTrims);
    writer.Storable("InnerTrims", InnerTrims);
    writer.Storable("NonManifold", NonManifold);
    writer.Storable("PlanarNatural", PlanarNatural);
    writer.Storable("CurvedNatural", CurvedNatural);
    writer.Storable("PlanarTrimmed", PlanarTrimmed);
    writer.Storable("CurvedTrimmed", CurvedTrimmed);

    // Empty mesh edges are never written; the reader constructor puts the empty default back when
    // the node is missing.
    if (!MeshEdges.IsEmpty)
      writer.Storable("MeshEdges",MeshEdges);
    }

  /// <summary>
  /// Gets the unique identifier of the Guise.
  /// </summary>
  public Guid Id { get; }

  /// <summary>
  /// Gets the points Guise.
  /// </summary>
  public GuisePoint Points { get; }

  /// <summary>
  /// Gets the planes Guise.
  /// </summary>
  public GuisePlane Planes { get; }

  /// <summary>
  /// Gets the curves Guise.
  /// </summary>
  public GuiseCurve Curves { get; }

  /// <summary>
  /// Gets the isocurves Guise.
  /// </summary>
  public GuiseCurve Isocurves { get; }

  /// <summary>
  /// Gets the naked edges Guise.
  /// </summary>
  public GuiseCurve NakedEdges { get; }

  /// <summary>
  /// Gets the naked trims Guise.
  /// </summary>
  public GuiseCurve NakedTrims { get; }

  /// <summary>
  /// Gets the inner edges Guise.
  /// </summary>
  public GuiseCurve InnerEdges { get; }

  /// <summary>
  /// Gets the inner trims Guise.
  /// </summary>
  public GuiseCurve InnerTrims { get; }

  /// <summary>
  /// Gets the non-manifold edges Guise.
  /// </summary>
  public GuiseCurve NonManifold { get; }

  /// <summary>
  /// Gets the planar natural faces Guise.
  /// </summary>
  public GuiseFacet PlanarNatural { get; }

  /// <summary>
  /// Gets the curved natural faces Guise.
  /// </summary>
  public GuiseFacet CurvedNatural { get; }

  /// <summary>
  /// Gets the planar trimmed faces Guise.
  /// </summary>
  public GuiseFacet PlanarTrimmed { get; }

  /// <summary>
  /// Gets the curved trimmed faces Guise.
  /// </summary>
  public GuiseFacet CurvedTrimmed { get; }
  /// <summary>
  /// MeshEdges is internal and has a private setter so that object initializers inside this class
  /// can carry it across copies.
  /// </summary>
  internal GuiseMeshEdges MeshEdges { get; private set; }
  
  /// <summary>
  /// Finds the appropriate Guise for a given curve kind
  /// </summary>
  public GuiseCurve FindAppropriateGuise(CurveKind kind)
    {
    // Kinds without a case of their own fall back to the general curve Guise.
    switch (kind)
      {
      case CurveKind.Curve: return Curves;
      case CurveKind.InnerEdge: return InnerEdges;
      case CurveKind.NakedEdge: return NakedEdges;
      case CurveKind.InnerTrim: return InnerTrims;
      case CurveKind.NakedTrim: return NakedTrims;
      case CurveKind.NonManifold: return NonManifold;
      case CurveKind.Isocurve: return Isocurves;

      default: return Curves;
      }
    }

  /// <summary>
  /// Finds the appropriate Guise for a given face kind
  /// </summary>
  public GuiseFacet FindAppropriateGuise(FaceKind kind)
    {
    // Kinds without a case of their own fall back to the planar natural Guise.
    switch (kind)
      {
      case FaceKind.PlanarNatural: return PlanarNatural;
      case FaceKind.CurvedNatural: return CurvedNatural;
      case FaceKind.PlanarTrimmed: return PlanarTrimmed;
      case FaceKind.CurvedTrimmed: return CurvedTrimmed;

      default: return PlanarNatural;
      }
    }

  /// <summary>
  /// Changes the Colour of relevant Guises.
  /// </summary>
  /// <remarks>
  /// Facet Guises are tinted with a lightened and desaturated version of the colour.
  /// </remarks>
  public Guise WithColour(Color colour)
    {
    // The null-conditional calls pass null on to the constructor, which then puts the empty Guise
    // in its place, so a missing member is left uncoloured.
    var points = Points?.WithColour(colour);

    var planes = Planes?.WithColour(colour);

    var curves = Curves?.WithColour(colour);
    var isocurves = Isocurves?.WithColour(colour);
    var innerEdges = InnerEdges?.WithColour(colour);
    var nakedEdges = NakedEdges?.WithColour(colour);
    var innerTrims = InnerTrims?.WithColour(colour);
    var nakedTrims = NakedTrims?.WithColour(colour);
    var nonManifold = NonManifold?.WithColour(colour);

    // Facets get a lighter, less saturated tint of the colour, so faces stay visually behind the
    // curves drawn on top of them.
    var facetColour = colour.Lighten(0.4f).Desaturate(0.2f);
    var planarNatural = PlanarNatural?.WithTint(facetColour);
    var curvedNatural = CurvedNatural?.WithTint(facetColour);
    var planarTrimmed = PlanarTrimmed?.WithTint(facetColour);
    var curvedTrimmed = CurvedTrimmed?.WithTint(facetColour);

    // MeshEdges keeps its current value and is not recoloured.
    return new Guise(points, planes,
      curves, isocurves, nakedEdges, innerEdges, nakedTrims, innerTrims, nonManifold,
      planarNatural, curvedNatural, planarTrimmed, curvedTrimmed)
      {
      MeshEdges = MeshEdges
      };
    }

  /// <summary>
  /// Replaces the <see cref="Points"/> Guise of this one.
  /// </summary>
  public Guise WithPoints(GuisePoint points) =>
    new Guise(points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="Planes"/> Guise of this one.
  /// </summary>
  public Guise WithPlanes(GuisePlane planes) =>
    new Guise(Points, planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="Curves"/> Guise of this one.
  /// </summary>
  public Guise WithCurves(GuiseCurve curves)
    => new Guise(Points, Planes, curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="Isocurves"/> Guise of this one.
  /// </summary>
  public Guise WithIsocurves(GuiseCurve isocurves) =>
    new Guise(Points, Planes, Curves, isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="InnerEdges"/> Guise of this one.
  /// </summary>
  public Guise WithInnerEdges(GuiseCurve innerEdges) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, innerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="NakedEdges"/> Guise of this one.
  /// </summary>
  public Guise WithNakedEdges(GuiseCurve nakedEdges) =>
    new Guise(Points, Planes, Curves, Isocurves, nakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="InnerTrims"/> Guise of this one.
  /// </summary>
  public Guise WithInnerTrims(GuiseCurve innerTrims) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, innerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="NakedTrims"/> Guise of this one.
  /// </summary>
  public Guise WithNakedTrims(GuiseCurve nakedTrims) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, nakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="NonManifold"/> Guise of this one.
  /// </summary>
  public Guise WithNonManifold(GuiseCurve nonManifold) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, nonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="PlanarNatural"/> Guise of this one.
  /// </summary>
  public Guise WithPlanarNatural(GuiseFacet planarNatural) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, planarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="CurvedNatural"/> Guise of this one.
  /// </summary>
  public Guise WithCurvedNatural(GuiseFacet curvedNatural) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, curvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="PlanarTrimmed"/> Guise of this one.
  /// </summary>
  public Guise WithPlanarTrimmed(GuiseFacet planarTrimmed) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, planarTrimmed, CurvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// Replaces the <see cref="CurvedTrimmed"/> Guise of this one.
  /// </summary>
  public Guise WithCurvedTrimmed(GuiseFacet curvedTrimmed) =>
    new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, curvedTrimmed)
    {
    MeshEdges = MeshEdges
    };

  /// <summary>
  /// A null argument resets the mesh edges to the empty default, so MeshEdges is never null.
  /// </summary>
  internal Guise WithMeshEdges(GuiseMeshEdges meshEdges) =>
  new Guise(Points, Planes, Curves, Isocurves, NakedEdges, InnerEdges, NakedTrims, InnerTrims, NonManifold, PlanarNatural, CurvedNatural, PlanarTrimmed, CurvedTrimmed)
    {
    MeshEdges = meshEdges ?? Defaults.EmptyMeshEdges
    };

  /// <summary>
  /// Handles unset values in the provided standard, taking the hardcoded application defaults.
  /// </summary>
  public static Guise ResolveStandardUnsetValues(Guise standard)
    {
    // Resolution order matters, because each member falls back on a member resolved before it.
    // Points fall back on the application defaults. Curves fall back on points, isocurves on
    // curves, and planes on curves. Naked edges fall back on curves, and the other edge and trim
    // members follow naked edges. Facets follow points.
    var points = GuisePoint.Resolve(standard.Points, Defaults.Standard.Points);

    var curves = GuiseCurve.Resolve(standard.Curves, points);
    var isocurves = GuiseCurve.Resolve(standard.Isocurves, curves);

    var planes = GuisePlane.Resolve(standard.Planes, curves);

    var nakedEdges = GuiseCurve.Resolve(standard.NakedEdges, curves);
    // Inner edges fall back on naked edges and not on curves, so the naked edge settings act as
    // the base for all edge and trim members.
    var innerEdges = GuiseCurve.Resolve(standard.InnerEdges, nakedEdges);
    var nakedTrims = GuiseCurve.Resolve(standard.NakedTrims, nakedEdges);
    // Inner trims fall back on naked trims, which may themselves have come from naked edges, so a
    // value can pass down through two steps.
    var innerTrims = GuiseCurve.Resolve(standard.InnerTrims, nakedTrims);
    var nonManifold = GuiseCurve.Resolve(standard.NonManifold, nakedEdges);

    // Planar natural faces draw on points, and the other face kinds follow planar natural either
    // directly or through planar trimmed.
    var planarNatural = GuiseFacet.Resolve(standard.PlanarNatural, points);
    var curvedNatural = GuiseFacet.Resolve(standard.CurvedNatural, planarNatural);
    var planarTrimmed = GuiseFacet.Resolve(standard.PlanarTrimmed, planarNatural);
    var curvedTrimmed = GuiseFacet.Resolve(standard.CurvedTrimmed, planarTrimmed);

    // Members are already resolved here, so none of them is null when it reaches the constructor.
    return new Guise
      (
      points: points,
      planes: planes,
      curves: curves,
      isocurves: isocurves,
      nakedEdges: nakedEdges,
      innerEdges: innerEdges,
      nakedTrims: nakedTrims,
      innerTrims: innerTrims,
      nonManifold: nonManifold,
      planarNatural: planarNatural,
      curvedNatural: curvedNatural,
      planarTrimmed: planarTrimmed,
      curvedTrimmed: curvedTrimmed
      )
      {
      MeshEdges = GuiseMeshEdges.ResolveStandard(standard.MeshEdges, innerEdges, nakedEdges, nonManifold)
      };
    }

  /// <summary>
  /// Handles unset colours and lusters in the provided selected guise by inheriting them from its related members.
  /// </summary>
  public static Guise ResolveSelectedUnsetValues(Guise selected, Guise standard)
    {
    // The selected Guise only inherits colours and lusters from its related members; strokes and
    // dashes are left unset. The standard argument is not read here.
    var points = selected.Points;

    var curves = selected.Curves;
    var isocurves = selected.Isocurves;

    var planes = selected.Planes;

    var nakedEdges = selected.NakedEdges;
    var innerEdges = selected.InnerEdges;
    var nakedTrims = selected.NakedTrims;
    var innerTrims = selected.InnerTrims;
    var nonManifold = selected.NonManifold;

    var planarNatural = selected.PlanarNatural;
    var curvedNatural = selected.CurvedNatural;
    var planarTrimmed = selected.PlanarTrimmed;
    var curvedTrimmed = selected.CurvedTrimmed;

    // Points are never filled in, so an unset points colour passes on to every member that draws
    // on it.
    if (!curves.HasColour)
      curves = curves.WithColour(points.Colour);

    if (!isocurves.HasColour)
      isocurves = isocurves.WithColour(curves.Colour);
    
    if (!planes.HasXAxisColour)
      planes = planes.WithXAxisColour(points.Colour);

    // The Y axis follows the X axis after the X axis has been resolved, so an unset Y axis ends up
    // with the points colour.
    if (!planes.HasYAxisColour)
      planes = planes.WithYAxisColour(planes.ColourXAxis);

    if (!planes.HasLinesColour)
      planes = planes.WithLinesColour(curves.Colour);

    // Curves are resolved before naked edges, so naked edges get the curve colour even when that
    // colour itself came from points.
    if (!nakedEdges.HasColour)
      nakedEdges = nakedEdges.WithColour(curves.Colour);

    if (!innerEdges.HasColour)
      innerEdges = innerEdges.WithColour(nakedEdges.Colour);

    if (!nakedTrims.HasColour)
      nakedTrims = nakedTrims.WithColour(nakedEdges.Colour);

    if (!innerTrims.HasColour)
      innerTrims = innerTrims.WithColour(nakedTrims.Colour);

    if (!nonManifold.HasColour)
      nonManifold = nonManifold.WithColour(nakedEdges.Colour);

    if (!planarNatural.HasColour)
      planarNatural = planarNatural.WithColour(points.Colour);

    if (!curvedNatural.HasColour)
      curvedNatural = curvedNatural.WithColour(planarNatural.Colour);

    if (!planarTrimmed.HasColour)
      planarTrimmed = planarTrimmed.WithColour(planarNatural.Colour);

    if (!curvedTrimmed.HasColour)
      curvedTrimmed = curvedTrimmed.WithColour(planarTrimmed.Colour);

    // Planar natural luster has no fallback, and any unset value stays unset all along this chain.
    if (!curvedNatural.HasLuster)
      curvedNatural = curvedNatural.WithLuster(planarNatural.Luster);

    if (!planarTrimmed.HasLuster)
      planarTrimmed = planarTrimmed.WithLuster(planarNatural.Luster);

    if (!curvedTrimmed.HasLuster)
      curvedTrimmed = curvedTrimmed.WithLuster(planarTrimmed.Luster);

    // MeshEdges is passed through unchanged, with no inheritance.
    return new Guise
      (
      points: points,
      planes: planes,
      curves: curves,
      isocurves: isocurves,
      nakedEdges: nakedEdges,
      innerEdges: innerEdges,
      nakedTrims: nakedTrims,
      innerTrims: innerTrims,
      nonManifold: nonManifold,
      planarNatural: planarNatural,
      curvedNatural: curvedNatural,
      planarTrimmed: planarTrimmed,
      curvedTrimmed: curvedTrimmed
      )
      {
      MeshEdges = selected.MeshEdges
      };
    }
  }
