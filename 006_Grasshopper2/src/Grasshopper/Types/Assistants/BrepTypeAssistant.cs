/*
 * Supplies the Brep-specific behaviour of a generic type assistant: ordering, equality, display
 * text, copying, relinking to Rhino document objects, reading and writing, validity checks,
 * descriptions, preview and geometric queries. Sort ranks shapes by calling the Area method, and
 * Text measures area the same way. Transform and Deform work on a duplicate, so the caller's Brep
 * stays unchanged. DescribePrimary hands shapes made of one plain surface face to the registered
 * Surface assistant.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper.Types.Assistants
{
  public sealed class BrepTypeAssistant : TypeAssistant< Brep >
  {
    public BrepTypeAssistant() : base ( "Brep" )
    {
    }

    /// <summary>
    /// Nulls sort first. A shape whose area can be measured sorts after one whose area cannot,
    /// because false.CompareTo(true) is -1. Two measurable shapes are ordered by area, so an area
    /// of 2.0 comes before 5.5.
    /// </summary>
    public override int Sort ( Brep a, Brep b )
    {
      if ( ReferenceEquals ( a, b ) ) return  0;
      if ( a is null )                return -1;
      if ( b is null )                return 1;
      // When neither area can be computed, the two shapes compare as equal, so Sort(a, b) and
      // Sort(b, a) agree.
      var hasA = Area ( a, out var areaA );
      var hasB = Area ( b, out var areaB );
      if ( !hasA || !hasB ) return hasA.CompareTo ( hasB );
      return areaA.CompareTo ( areaB );
    }

    /// <summary>
    /// Two shapes are equal only when their JSON, written with default options, matches exactly
    /// under an ordinal comparison. No geometric tolerance is applied.
    /// </summary>
    public override bool Same ( Brep a, Brep b )
    {
      if ( ReferenceEquals ( a, b ) ) return true;
      if ( a is null || b is null )   return false;

      var options = new Rhino.FileIO.SerializationOptions ();
      var jsonA = a.ToJSON ( options );
      var jsonB = b.ToJSON ( options );

      return string.Equals ( jsonA, jsonB, StringComparison.Ordinal );
    }

    public override Text Text( Brep instance )
    {
      // AreaMassProperties.Compute returns null for shapes it cannot measure, which the Area
      // method below checks for. This line falls back to zero in that case.
      var mpa = AreaMassProperties.Compute( instance );
      var area = mpa?.Area ?? 0.0;

      var mbb = instance.GetBoundingBox( accurate: true );
      var min = mbb.Min;
      var max = mbb.Max;

      return Prose.Text.Create ( "brep area:", area, " min:", min, " max:", max, " n: ", instance.Faces.Count );
    }

    public override Brep Copy ( Brep instance )
    {
      return instance.DuplicateBrep ();
    }
    
    /// <summary>
    /// Relinks by the reference id in the metadata. A Brep found in the document is duplicated, so
    /// the pear does not share the document's geometry. Surfaces and SubDs are converted to a Brep.
    /// The metadata is kept in every case. A missing id, a missing object or any other geometry
    /// type returns the existing pear and false.
    /// </summary>
    public override bool Link ( Pear< Brep > existing, out IPear relinked, RhinoDoc document )
    {
      if ( existing.Meta.HasReferenceId ( out var referenceId ) )
      {
        var rhinoObject = document.Objects.FindId ( referenceId );

        if ( rhinoObject?.Geometry is Brep rhinoBrep )
        {
          relinked = Garden.Pear ( rhinoBrep.DuplicateBrep (), existing.Meta );
          return true;
        }

        if ( rhinoObject?.Geometry is Surface rhinoSurface)
        {
          relinked = Garden.Pear ( rhinoSurface.ToBrep(), existing.Meta );
          return true;
        }

        if ( rhinoObject?.Geometry is SubD rhinoSubD)
        {
          relinked = Garden.Pear ( rhinoSubD.ToBrep(), existing.Meta );
          return true;
        }
      }

      relinked = existing;
      return false;
    }

    public override bool Write ( IWriter writer, Name location, Brep instance )
    {
      writer.CommonObject ( location, instance );
      return true;
    }

    /// <summary>
    /// Returns false with a null instance both when nothing is stored at location and when the
    /// stored object is not a Brep.
    /// </summary>
    public override bool Read ( IReader reader, Name location, out Brep instance )
    {
      if ( reader.HasItem ( location ) )
      {
        instance = reader.CommonObject ( location ) as Brep;
        return instance != null;
      }

      instance = null;
      return false;
    }

    public override bool Test ( Brep instance, out string invalidReason)
    {
      // IsValidWithLog fills invalidReason on failure, and the reason is reset to null on success.
      if ( !instance.IsValidWithLog ( out invalidReason ) )
      {
        return false;
      }

      invalidReason = null;
      return true;
    }

    public override string DescribePrimary ( Pear< Brep > pear )
    {
      // A single face that IsSurface is described as a plain surface, by wrapping that face with
      // the same metadata. If no Surface assistant is registered, the generic brep wording is used
      // instead.
      if ( pear.Item.Faces.Count == 1 && pear.Item.Faces [0].IsSurface )
      {
        var surfaceAssistant = TypeAssistantServer.FindByType ( typeof ( Surface ) );
        if ( surfaceAssistant != null )
          return surfaceAssistant.DescribePrimary ( Garden.Pear< Surface > ( pear.Item.Faces [0], pear.Meta ) );
      }

      return SurfaceTypeAssistant.FormatSurfaceDescription ( "brep", pear.Item.IsSolid, pear.Item.Faces.Count, pear.Item.Edges.Count );
    }

    public override string DescribeSecondary ( Pear< Brep > pear )
    {
      // A referenced pear reports "referenced" even when its geometry is also invalid.
      if ( pear.Meta.HasReferenceId () )
        return "referenced";

      if ( !pear.Item.IsValid )
        return "invalid";

      return null;
    }

    public override IEnumerable< GeometryBase > ToGeometry ( Pear< Brep > pear )
    {
      // Invalid Breps yield no geometry at all.
      if ( pear.Item.IsValid)
        yield return pear.Item;
    }

    public override void Draw ( Pear< Brep > pear, PreviewBag bag )
    {
      bag.AddBrep ( pear );
    }

    public override bool Area ( Brep instance, out double area )
    {
      // A null result means the area cannot be measured. The area is then 0 and the method returns
      // false, which Sort relies on.
      var amassProperties = AreaMassProperties.Compute( instance);
      if ( amassProperties is null )
      {
        area = 0.0;
        return false;
      }

      area = amassProperties.Area;

      return true;
    }

    public override bool Volume ( Brep instance, out double volume )
    {
      var vmassProperties = VolumeMassProperties.Compute( instance );
      if ( vmassProperties is null )
      {
        volume = 0.0;
        return false;
      }

      volume = vmassProperties.Volume;

      return true;
    }

    public override BoundingBox BoundingBox ( Brep instance )
    {
      return instance.GetBoundingBox ( accurate: true );
    }

    public override BoundingBox TransformBox (Brep instance, Transform transformation)
    {
      // Gives the bounds of the transformed shape without altering the instance.
      return instance.GetBoundingBox ( transformation );
    }

    public override object Transform ( Brep instance, Transform matrix )
    {
      instance = instance.DuplicateBrep ();
      instance.Transform ( matrix );
      return instance;
    }

    public override object Deform ( Brep instance, SpaceMorph morph )
    {
      instance = instance.DuplicateBrep ();
      morph.Morph ( instance );
      return instance;
    }
  }
}
