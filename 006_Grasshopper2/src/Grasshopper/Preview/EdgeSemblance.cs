/*
 * Describes how each category of edge is drawn, as a set of curve appearances with fallbacks. Only
 * the inner edge appearance is required. Inner trims, naked edges and non-manifold edges fall back
 * to it, and naked trims fall back to naked edges, so one setting can style everything. Instances
 * are immutable: the With methods build new instances from the raw override fields rather than
 * resolved values, so fallbacks stay live. Store writes only the explicit overrides.
 */
using System;

using System.Drawing;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;
using Grasshopper.Data.Meta;
using System.Collections.Immutable;
using Rhino.Display;

namespace Grasshopper.Preview
{
    [IoId("00000000-E9C1-444E-AF31-A3F484096447")]
    public sealed class EdgeSemblance : IStorable
    {
        public EdgeSemblance(CurveSemblance innerEdges, CurveSemblance innerTrims = null,
            CurveSemblance nakedEdges = null, CurveSemblance nakedTrims = null,
            CurveSemblance nonManifold = null, CurveSemblance isoCurves = null)
        {
            // Inner edges are required because every fallback chain ends at them.
            InnerEdges = innerEdges ?? throw new ArgumentNullException("innerEdges");
            _innerTrims = innerTrims;
            _nakedEdges = nakedEdges;
            _nakedTrims = nakedTrims;
            _nonManifold = nonManifold;

            Isocurves = isoCurves;
        }

        public EdgeSemblance(IReader reader)
        {
            // Entries are looked up by the same names Store writes.
            InnerEdges = reader.Storable<CurveSemblance>("InnerEdges");
            _nonManifold = reader.Storable<CurveSemblance>("NonManifold");
            _innerTrims = reader.Storable<CurveSemblance>("InnerTrims");
            _nakedTrims = reader.Storable<CurveSemblance>("NakedTrims");
            _nakedEdges = reader.Storable<CurveSemblance>("NakedEdges");

            Isocurves = reader.Storable<CurveSemblance>("Isocurves");
        }

        public void Store(IWriter writer)
        {
            writer.Storable("InnerEdges", InnerEdges);

            // Save overrides if necessary, otherwise rely on fallbacks.
            if (_nonManifold is object)
              writer.Storable("NonManifold", NonManifold);

            // If we do not have overrides, save space.
            if (_innerTrims is object)
              writer.Storable("InnerTrims", InnerTrims);

            // Each guarded write passes the resolved property. Because the field was just checked
            // as non-null, that property equals the raw override.
            if (_nakedTrims is object)
              writer.Storable("NakedTrims", NakedTrims);

            if (_nakedEdges is object)
              writer.Storable("NakedEdges", NakedEdges);

            // Isocurves have no fallback, so when absent they are simply not written.
            if (Isocurves is object)
              writer.Storable("Isocurves", Isocurves);
        }

      /// <summary>
      /// These are the raw overrides, null when not set, and the public properties below resolve
      /// the fallbacks. Being internal, they let other code in the assembly tell a real override
      /// from an inherited value.
      /// </summary>
      internal readonly CurveSemblance _nakedEdges;
      internal readonly CurveSemblance _nakedTrims;

      internal readonly CurveSemblance _innerTrims;
      internal readonly CurveSemblance _nonManifold;

      public CurveSemblance InnerEdges { get; }
      public CurveSemblance Isocurves { get; }

      public CurveSemblance InnerTrims => _innerTrims ?? InnerEdges;
      public CurveSemblance NakedEdges => _nakedEdges ?? InnerEdges;

      /// <summary>
      /// This is a two-step chain. With only naked edges overridden, NakedTrims returns that
      /// override through NakedEdges, while InnerTrims and NonManifold return InnerEdges.
      /// </summary>
      public CurveSemblance NakedTrims => _nakedTrims ?? NakedEdges;
      public CurveSemblance NonManifold => _nonManifold ?? InnerEdges;

      /// <summary>
      /// Create a copy with different inner edge rendering.
      /// </summary>
      public EdgeSemblance WithInnerEdges(CurveSemblance semblance)
        => new EdgeSemblance(semblance, _innerTrims, _nakedEdges, _nakedTrims, _nonManifold, Isocurves);

      /// <summary>
      /// Create a copy with different inner trim rendering.
      /// </summary>
      public EdgeSemblance WithInnerTrims(CurveSemblance semblance)
        => new EdgeSemblance(InnerEdges, semblance, _nakedEdges, _nakedTrims, _nonManifold, Isocurves);

      /// <summary>
      /// Create a copy with different naked edge rendering.
      /// </summary>
      public EdgeSemblance WithNakedEdges(CurveSemblance semblance)
        => new EdgeSemblance(InnerEdges, _innerTrims, semblance, _nakedTrims, _nonManifold, Isocurves);

      /// <summary>
      /// Create a copy with different naked trim rendering.
      /// </summary>
      public EdgeSemblance WithNakedTrims(CurveSemblance semblance)
        => new EdgeSemblance(InnerEdges, _innerTrims, _nakedEdges, semblance, _nonManifold, Isocurves);

      /// <summary>
      /// Create a copy with different non manifold edge rendering.
      /// </summary>
      public EdgeSemblance WithNonManifold(CurveSemblance semblance)
        => new EdgeSemblance(InnerEdges, _innerTrims, _nakedEdges, _nakedTrims, semblance, Isocurves);

      /// <summary>
      /// Create a copy with different iso curve rendering.
      /// </summary>
      public EdgeSemblance WithIsoCurves(CurveSemblance semblance)
        => new EdgeSemblance(InnerEdges, _innerTrims, _nakedEdges, _nakedTrims, _nonManifold, semblance);

        /// <summary>
        /// Apply a new colour to all semblances.
        /// </summary>
        public EdgeSemblance WithColour(Eto.Drawing.Color colour)
          => new EdgeSemblance(
              InnerEdges.WithColour(colour),
              _innerTrims?.WithColour(colour),
              _nakedEdges?.WithColour(colour),
              _nakedTrims?.WithColour(colour),
              _nonManifold?.WithColour(colour),
              Isocurves?.WithColour(colour));
    }
}
