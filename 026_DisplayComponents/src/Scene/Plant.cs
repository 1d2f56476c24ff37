/*
 * Defines a Grasshopper component that places a model tree on a plane and outputs its mesh plus
 * circles around the trunk base and canopy. Incoming points are turned into XY planes with a
 * rotation derived from noise of their coordinates before Process runs. Process clips the age to
 * 1..200 years, asks PlantAsset for the resource of the nearest stored age, then rescales the mesh
 * so its height follows the species growth curve and maps it onto the plane. PlantAsset finds
 * embedded resources by species, filter word and a numeric age token, loads meshes through a
 * shared cache, and builds and caches one cubic growth curve per species under a lock. Only oak
 * can be created.
 */
namespace DisplayComponents.Scene
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reflection;

   using Eto.Drawing;

   using GrasshopperIO;

   using Grasshopper2.Components;
   using Grasshopper2.Data;
   using Grasshopper2.Extensions;
   using static Grasshopper2.Maths;
   using Grasshopper2.Parameters;
   using Grasshopper2.Parameters.Standard;
   using Grasshopper2.Types;
   using Grasshopper2.Types.Fields;
   using Grasshopper2.Types.Functions;
   using Grasshopper2.Types.Functions.Standard;
   using Grasshopper2.Types.Shapes;
   using Grasshopper2.UI;
   using Grasshopper2.UI.Icon;

   using Rhino.Geometry;

   [IoId("00000000-08be-4c0c-8296-7955711235e8")]
   [Author("MorganT")]
   public sealed class Plant : Component, IPinCushion
   {   
      /// <summary>
      /// Hooks input 0 so raw points become rotated planes before Process reads them.
      /// </summary>
      public Plant() : base(new Nomen("Plant", "Draw a tree in the viewport.", "Display", "Scene", 3))
      {
         if (Parameters is not null)
            Parameters.Input(0).PostProcessInputTrees = ConvertPointsToXYPlanesWithRandomRotation;
         
      }
      public Plant(IReader reader) : base(reader)
      {
         Parameters.Input(0).PostProcessInputTrees = ConvertPointsToXYPlanesWithRandomRotation;
      }
      protected override void AddInputs(InputAdder inputs)
      {
         // Missing planes fall back to WorldXY; the age field is sampled at the plane origin in
         // Process.
         inputs.AddPlane(
            "Plane", "Pl", "Tree base plane.",
            Access.Item, Requirement.MayBeMissing)
            .Set(Plane.WorldXY);
         inputs.AddEnum(
           "Species", "Sp", "Tree species.",
           PlantSpecies.Oak, Access.Item, Requirement.MayBeMissing);
         inputs.AddField(
            "Age", "Yr", "Age of tree (in years).",
            new UiNumber(0, 10, 1, 100),
            Access.Item, Requirement.MayBeMissing);
      }
      protected override void AddOutputs(OutputAdder outputs)
      {
         outputs.AddMesh("Tree", "Tr", "Model tree.", Access.Item);
         outputs.AddCircle("Base", "Bs", "Circle around the base of the trunk.", Access.Item);
         outputs.AddCircle("Boundary", "Bn", "Circle around canopy boundary.", Access.Item);

      }

      /// <summary>
      /// Replaces each input tree in place in the given array.
      /// </summary>
      internal static void ConvertPointsToXYPlanesWithRandomRotation(ITree[] trees)
      {
         for (int i = 0; i < trees.Length; i++)
         {
            trees[i] = ConvertPointsToXYPlanesWithRandomRotation(trees[i]);
         }
      }
      /// <summary>
      /// Point trees and object trees are converted item by item; trees of any other type,
      /// including planes, pass through unchanged.
      /// </summary>
      private static ITree ConvertPointsToXYPlanesWithRandomRotation(ITree tree)
      {
         if (tree.Type == typeof(Point3d))
         {
            return tree.ConvertItems<object>(PointToPlane, null, default);
         }
         else if (tree.Type == typeof(object))
         {
            return tree.ConvertItems<object>(PointToPlane, null, default);
         }

         return tree;
      }
      /// <summary>
      /// The rotation is a function of the coordinates alone, so the same point always yields the
      /// same plane. Each coordinate is scaled by 0.02 before sampling; the three samples are
      /// summed and multiplied by a full turn, e.g. a sum of 0.25 gives a quarter turn about Z.
      /// Non-point items are returned unchanged.
      /// </summary>
      private static object PointToPlane(object item)
      {
         if (item is Point3d point)
         {
            Plane p = new Plane(point, Vector3d.XAxis, Vector3d.YAxis);
            double rot1 = SimplexNoise.Generate(0.02 * point.X);
            double rot2 = SimplexNoise.Generate(0.02 * point.Y);
            double rot3 = SimplexNoise.Generate(0.02 * point.Z);
            p.Rotate(2.0 * Math.PI * (rot1 + rot2 + rot3), Vector3d.ZAxis);

            return p;
         }
         return item;
      }

      /// <summary>
      /// Declares the pins this component reads: style and season through access.GetItem, the unit
      /// system through GetUnitScaling.
      /// </summary>
      IEnumerable<Guid> IPinCushion.SupportedPins
      {
         get
         {
            yield return StylePin.Id;
            yield return SeasonPin.Id;
            yield return UnitSystemPin.Id;
         }
      }

      protected override void Process(IDataAccess access)
      {
         access.GetItem(0, out Plane plane);
         access.GetItem(1, out PlantSpecies species);
         access.GetItem(2, out Field field);

         
         // Without a connected pin, style falls back to AssetStyling.Default and season to Spring.
         if (!access.GetItem(StylePin.Id, out AssetStyling style))
            style = AssetStyling.Default;

         if (!access.GetItem(SeasonPin.Id, out AssetSeason season))
            season = AssetSeason.Spring;
         

         access.GetUnitScaling(out double ius);

         // Example: a field value of 0.4 is clipped to 1, giving 365.24 days; the asset then uses
         // the stored age nearest to that.
         double age = field.ScalarAt(plane.Origin).Clip(1, 200);
         Asset tree = PlantAsset.Create(species, TimeSpan.FromDays(age * 365.24), out _);

         Mesh opaque = tree.ToMesh(season, new AssetPalette(access.Index,style.Gradient), style.Colour);

         // Circles are computed in asset space, before the transforms below, so the same transform
         // is applied to them afterwards.
         PlantAsset.SpanningCircles(tree, out var trunkSC, out var canopySC);

         Transform sc = Transform.PlaneToPlane(Plane.WorldXY, plane);
         Function? fn = PlantAsset.GrowthCurve(species);
         // Rescales so the mesh top reaches the curve height: a curve value of 10 with a mesh top
         // at 12.5 multiplies the unit scale by 0.8.
         if (fn is not null)
         {
            double w = fn.Y(age);
             ius *= w / opaque.GetBoundingBox(true).Max.Z;
         }
         Transform sz = Transform.Scale(Point3d.Origin, ius);
         // sc * sz applies the scale first, about the world origin where the asset is modelled,
         // then maps WorldXY onto the input plane.
         opaque.Transform(sc * sz);
          trunkSC.Transform(sc * sz);
          canopySC.Transform(sc * sz);

         style.Shade(opaque, new Vector3f(-1, 1, 1));
         access.SetItem(0, opaque);
         access.SetItem(1, trunkSC);
         access.SetItem(2, canopySC);
      }
   }

   public static class PlantAsset
   {
      /// <summary>
      /// Combined season flags so the wood part is included whatever the season.
      /// </summary>
      const AssetSeason AllYear = AssetSeason.Spring | AssetSeason.Summer | AssetSeason.Autumn | AssetSeason.Winter;

      /// <summary>
      /// Matches resource names like "*.Oak * leaf*". Each name is split on spaces and the first
      /// token that parses as a positive integer is taken as its age in years; names without one
      /// are dropped. The result is sorted by ascending age.
      /// </summary>
      static (string, int)[] TreeResources(PlantSpecies species, string filter)
      {
         string[] resources = Folders.TryFindResourceUris(Assembly.GetAssembly(typeof(PlantAsset)),  $"*.{species} * {filter}*").ToArray();
         var gs = new List<(string, int)>();
         foreach (string rs in resources)
         {
            var tks = rs.Split(' ');
            int alp = int.MinValue;
            foreach (var tk in tks)
            {
               if (int.TryParse(tk, out alp) && alp > 0)
                  break;
            }
            if (alp > 0)
            {
               gs.Add((rs, alp));
            }
         }
         gs.Sort((x, y) => x.Item2.CompareTo(y.Item2));

         return gs.ToArray();
      }
      /// <summary>
      /// Picks the stored age whose length in days is closest to the target, e.g. stored 5 and 20
      /// with target 12 years gives 5 (7 years off versus 8). Returns -1 when there are no
      /// resources.
      /// </summary>
      static int BestAge(TimeSpan targetAge, params (string, int)[] resources)
      {
         MinimumSearch<int> search = new MinimumSearch<int>();
         foreach (var pair in resources)
         {
            var age = TimeSpan.FromDays(pair.Item2 * 365.24);
            search.Consider(Math.Abs((age.TotalDays - targetAge.TotalDays)), pair.Item2);
         }

         if (search.HasInstance)
            return search.Instance;

         return -1;
      }
      /// <summary>
      /// Both circles stay Circle.Unset unless the matching part yields at least two points. The
      /// trunk uses only wood vertices below Z 0.5, projected to XY; the canopy uses every vertex
      /// of the first leaf part. The flags stop later parts with the same name from replacing a
      /// found circle.
      /// </summary>
      public static void SpanningCircles(Asset tree, out Circle trunkSpanningCircle, out Circle canopySpanningCircle)
      {
         trunkSpanningCircle = Circle.Unset;
         canopySpanningCircle = Circle.Unset;
         bool trunk = false;
         bool canopy = false;
         foreach (var part in tree.Partials)
         {
            if (!trunk && part.Name.Equals("wood", StringComparison.OrdinalIgnoreCase))
            {
               List<Point2d> easy = new List<Point2d>();
               foreach (var point in part.Mesh.Vertices)
               {
                  if (point.Z >= 0.5f)
                     continue;

                  easy.Add(new Point2d(point.X, point.Y));
               }
               if (easy.Count >= 2)
               {
                  Circle.TrySmallestEnclosingCircle(easy, 0.000001, out Circle sc, out _);
                  trunkSpanningCircle = sc;
                  trunk = true;
               }
            }
            else if (!canopy && part.Name.Equals("leaf", StringComparison.OrdinalIgnoreCase))
            {
               List<Point2d> easy = new List<Point2d>();
               foreach (var point in part.Mesh.Vertices)
               {
                  easy.Add(new Point2d(point.X, point.Y));
               }
               if (easy.Count >= 2)
               {
                  Circle.TrySmallestEnclosingCircle(easy, 0.000001, out Circle sc, out _);
                  canopySpanningCircle = sc;
                  canopy = true;
               }
            }
         }
      }

      static readonly AssetMeshCache _cache = new AssetMeshCache(typeof(PlantAsset).Assembly);
      static readonly Dictionary<PlantSpecies,Function> _curves = new Dictionary<PlantSpecies, Function>();
      /// <summary>
      /// Thread-safe per-species cache: each leaf resource contributes a point (age, top Z of its
      /// mesh), blended into a cubic curve. With no leaf resources a constant 4.0 is returned and
      /// not cached, so the lookup runs again on the next call.
      /// </summary>
      public static Function? GrowthCurve(PlantSpecies species)
      {
         lock (_curves)
         {
            if(_curves.TryGetValue(species, out Function fn))
            {
               return fn;
            }
            var files = TreeResources(species, "leaf");
            if (files.IsNullOrEmpty())
               return new ConstantFunction(4.0);

            Point2d[] data = new Point2d[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
               AssetMesh am = _cache.Load(files[i].Item1);
               data[i] = new Point2d(files[i].Item2, am.BoundingBox.Max.Z);
            }
            fn = new BlendFunction(BlendFunction.Kind.Cubic, data.ToArray());
            _curves.Add(species, fn);
            return fn;
         }
      }

      /// <summary>
      /// The random generator is seeded with the first colour's ARGB value, so the same colour pair
      /// always yields the same 16 colours. Each channel is drawn between the two inputs' values,
      /// sorted so either argument order works.
      /// </summary>
      static Color[] RandomColours(Color one, Color two)
      {
         Random rnd = new Random(one.ToArgb());
         Color[] r = new Color[16];


         float rMin = one.R; float rMax = two.R; Maths.Sort(ref rMin, ref rMax);
         float gMin = one.G; float gMax = two.G; Maths.Sort(ref gMin, ref gMax);
         float bMin = one.B; float bMax = two.B; Maths.Sort(ref bMin, ref bMax);

         for (int i = 0; i < r.Length; i++)
            r[i] = new Color(
                        (float)rnd.NextDouble(rMin, rMax),
                        (float)rnd.NextDouble(gMin, gMax),
                        (float)rnd.NextDouble(bMin, bMax));
         return r;
      }


      /// <summary>
      /// Every species other than Oak returns null with actualAge -1.
      /// </summary>
      public static Asset? Create(PlantSpecies species, TimeSpan targetAge, out int actualAge)
      {
         if (species == PlantSpecies.Oak)
            return CreateOak(targetAge, out actualAge);

         actualAge = -1;
         return null;
      }

      /// <summary>
      /// The age is chosen from wood resources, then wood and leaf meshes of that age are loaded by
      /// name. The leaf mesh is shared by three parts, one each for spring, summer and autumn, each
      /// with its own palette; no leaf part is tagged for winter.
      /// </summary>
      static Asset? CreateOak(TimeSpan targetAge, out int actualAge)
      {
         var files = TreeResources(PlantSpecies.Oak, "wood");

         actualAge = BestAge(targetAge, files);
         if (actualAge <= 0)
            return null;

         AssetMesh wood = _cache.Load($"Oak {actualAge} wood");
         AssetMesh leaf = _cache.Load($"Oak {actualAge} leaf");
         return new Asset(
                  new AssetPart(wood, "wood", AllYear, RandomColours(Color.FromArgb(103, 97, 95), Color.FromArgb(119, 115, 104))),
                  new AssetPart(leaf, "leaf", AssetSeason.Spring, RandomColours(Color.FromArgb(125, 225, 70), Color.FromArgb(50, 200, 50))),
                  new AssetPart(leaf, "leaf", AssetSeason.Summer, RandomColours(Color.FromArgb(67, 130, 69), Color.FromArgb(112, 177, 86))),
                  new AssetPart(leaf, "leaf", AssetSeason.Autumn, RandomColours(Color.FromArgb(219, 131, 1), Color.FromArgb(250, 186, 27)))
                  );
      }

   }
}
