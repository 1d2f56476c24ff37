/*
 * Builds vehicle assets for a fixed set of makes and caches one finished asset per make. Create
 * first checks the asset cache and otherwise dispatches to one builder per make. Each builder
 * loads named meshes from a mesh cache tied to this assembly and pairs each mesh with a label, the
 * all-season mask and a colour. Each builder also prepends the rim and tyre parts from LoadWheels,
 * which places one wheel at each vertex of a marker mesh. A newly built asset is stored back, so
 * later calls for the same make return that same object.
 */
using System.Linq;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace DisplayComponents.Scene
{
    public static class VehicleAsset
    {
        /// <summary>
        /// Flag union of all four seasons. Every part built in this class is tagged with this mask
        /// rather than with a subset of seasons.
        /// </summary>
        const Grasshopper2.Types.Shapes.AssetSeason AllYear = AssetSeason.Spring | AssetSeason.Summer | AssetSeason.Autumn | AssetSeason.Winter;

        /// <summary>
        /// Mesh loader bound to this class's assembly, so the resource names passed to Load are
        /// resolved against that assembly. It is shared by LoadWheels and every builder.
        /// </summary>
        static readonly AssetMeshCache _meshCache = new AssetMeshCache(typeof(VehicleAsset).Assembly);
        /// <summary>
        /// Finished assets keyed by make. Being static, it is shared by every call to Create, so
        /// each make is normally built once and the same Asset instance is then handed out again.
        /// </summary>
        static readonly AssetCache<VehicleMake> _assetCache = new AssetCache<VehicleMake>();

        public static Asset Create(VehicleMake make)
        {
            // The bool result of TryGet is ignored; the null check below alone decides whether
            // this is a hit.
            _assetCache.TryGet(make, out Asset item);
            if (!(item is null))
                return item;

            // Each listed make maps to exactly one builder. Any other value returns null straight
            // away and puts nothing in the cache.
            switch (make)
            {
                case VehicleMake.Hatchback1:
                    item = CreateHatchback1();
                    break;
                case VehicleMake.Hatchback2:
                    item = CreateHatchback2();
                    break;
                case VehicleMake.Sedan1:
                    item = CreateSedan1();
                    break;
                case VehicleMake.Sedan2:
                    item = CreateSedan2();
                    break;
                case VehicleMake.Coupe:
                    item = CreateCoupe();
                    break;
                case VehicleMake.SUV:
                    item = CreateSUV();
                    break;
                case VehicleMake.CityCar:
                    item = CreateCityCar();
                    break;
                case VehicleMake.Minivan:
                    item = CreateMiniVan();
                    break;
                case VehicleMake.CamperVan:
                    item = CreateCamperVan();
                    break;
                case VehicleMake.PoliceCar:
                    item = CreatePoliceCar();
                    break;
                case VehicleMake.CityBus:
                    item = CreateCityBus();
                    break;
                default:
                    return null;
            }

            // Only a non-null asset is stored, so a make that produced nothing is not remembered
            // and would be attempted again on the next call.
            if (!(item is null))
                _assetCache.TrySet(make, item);

            return item;
        }

        /// <summary>
        /// Turns a marker mesh into wheels. Each vertex of the named mesh is one wheel centre, and
        /// its Z is the wheel radius, so the scaled tyre reaches down to Z = 0. The shared rim and
        /// tyre templates are reused for every vehicle.
        /// </summary>
        static AssetPart[] LoadWheels(string resource)
        {
            var points = _meshCache.Load(resource).Vertices.ToArray();
            // Two parts per wheel centre: the rim goes at the even index 2i and the tyre at the
            // odd index 2i+1. For example, four vertices give eight parts.
            var wheelList = new AssetPart[2 * points.Length];
            var rims = _meshCache.Load("wheel rims");
            var tyres = _meshCache.Load("wheel tyre");
            // Half the template tyre's bounding-box height, taken as the template tyre's radius.
            // All wheels are scaled relative to this value.
            double ref_size = 0.5 * tyres.BoundingBox.Diagonal.Z;
            for (int i = 0; i < points.Length; ++i)
            {
                // Upsize wheels if required
                var xform = Transform.Scale(Point3d.Origin, points[i].Z / ref_size);
                // Moves the scaled wheel from the origin onto the vertex. In trans * xform the
                // scale is applied first and then the move, so the scaling does not shift the
                // wheel away from its vertex.
                var trans = Transform.Translation((Point3d)points[i] - Point3d.Origin);
                // Rim and tyre receive the same combined transform, so they stay concentric at
                // every wheel position.
                var rim = rims.Transform(trans * xform);
                var tyre = tyres.Transform(trans * xform);
                wheelList[i * 2] = new AssetPart(rim, "wheels rim", AllYear, AssetColour.Rims);
                wheelList[i * 2 + 1] = new AssetPart(tyre, "wheels tyre", AllYear, AssetColour.Tyre);
            }

            return wheelList;
        }

        /// <summary>
        /// Wheels come first in the asset, followed by the body parts. All mesh names share the
        /// "hatchback" prefix, and this variant includes a chrome part. Plastic trim reuses the
        /// tyre colour, and the underside is fixed black instead of coming from AssetColour.
        /// </summary>
        static Asset CreateHatchback1()
        {
            var wheels = LoadWheels("hatchback wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("hatchback body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("hatchback front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("hatchback rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("hatchback chrome"), "chrome", AllYear, AssetColour.Trim),
                new AssetPart(_meshCache.Load("hatchback plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("hatchback bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("hatchback windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Same layout as the first hatchback but reads the "hatchback2" meshes and has no chrome
        /// part.
        /// </summary>
        static Asset CreateHatchback2()
        {
            var wheels = LoadWheels("hatchback2 wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("hatchback2 body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("hatchback2 front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("hatchback2 rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("hatchback2 plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("hatchback2 bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("hatchback2 windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Sedan variant with the same seven body parts as the first hatchback, chrome included,
        /// read from the "sedan" meshes.
        /// </summary>
        static Asset CreateSedan1()
        {
            var wheels = LoadWheels("sedan wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("sedan body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("sedan front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("sedan rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("sedan chrome"), "chrome", AllYear, AssetColour.Trim),
                new AssetPart(_meshCache.Load("sedan plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("sedan bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("sedan windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Sedan variant without a chrome part, read from the "sedan2" meshes.
        /// </summary>
        static Asset CreateSedan2()
        {
            var wheels = LoadWheels("sedan2 wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("sedan2 body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("sedan2 front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("sedan2 rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("sedan2 plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("sedan2 bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("sedan2 windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Coupe built from the "coupe" meshes with six body parts and no chrome.
        /// </summary>
        static Asset CreateCoupe()
        {
            var wheels = LoadWheels("coupe wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("coupe body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("coupe front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("coupe rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("coupe plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("coupe bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("coupe windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// SUV built from the "suv" meshes with the same six-part layout as the coupe.
        /// </summary>
        static Asset CreateSUV()
        {
            var wheels = LoadWheels("suv wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("suv body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("suv front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("suv rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("suv plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("suv bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("suv windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// City car whose body uses BodyLoud instead of Body. It adds a chrome mesh coloured with
        /// Trim, which is labelled "plastic" like the plastic part.
        /// </summary>
        static Asset CreateCityCar()
        {
            var wheels = LoadWheels("city wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("city body"), "body", AllYear, AssetColour.BodyLoud),
                new AssetPart(_meshCache.Load("city front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("city rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("city plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("city chrome"), "plastic", AllYear, AssetColour.Trim),
                new AssetPart(_meshCache.Load("city bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("city windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Minivan built from the "minivan" meshes with the standard six body parts.
        /// </summary>
        static Asset CreateMiniVan()
        {
            var wheels = LoadWheels("minivan wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("minivan body"), "body", AllYear, AssetColour.Body),
                new AssetPart(_meshCache.Load("minivan front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("minivan rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("minivan plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("minivan bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("minivan windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Camper van using BodyLoud for the body. Besides the chrome mesh, it adds a roof part in
        /// a fixed light grey.
        /// </summary>
        static Asset CreateCamperVan()
        {
            var wheels = LoadWheels("van wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("van body"),"body", AllYear, AssetColour.BodyLoud),
                new AssetPart(_meshCache.Load("van front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("van rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("van plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("van chrome"), "plastic", AllYear, AssetColour.Trim),
                new AssetPart(_meshCache.Load("van bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("van roof"), "roof", AllYear, Eto.Drawing.Colors.LightGrey),
                new AssetPart(_meshCache.Load("van windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// Police car whose body, edge, stripe and two roof lights use fixed OpenColor values
        /// instead of the AssetColour palette. Light A is blue and light B is red. The "policecar
        /// top" mesh appears twice in the list.
        /// </summary>
        static Asset CreatePoliceCar()
        {
            var wheels = LoadWheels("policecar wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("policecar body"), "body", AllYear, OpenColor.Gray8),
                new AssetPart(_meshCache.Load("policecar body edge"),"body edge", AllYear, OpenColor.Yellow3),
                new AssetPart(_meshCache.Load("policecar body stripe"),"body stripe", AllYear, OpenColor.Cyan6),
                new AssetPart(_meshCache.Load("policecar front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("policecar rear lights"), "rear light", AllYear, AssetColour.LampRear),
                new AssetPart(_meshCache.Load("policecar plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("policecar top"), "top", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("policecar top light A"),"light a", AllYear, OpenColor.Blue6),
                new AssetPart(_meshCache.Load("policecar top light B"),"light b", AllYear, OpenColor.Red6),
                new AssetPart(_meshCache.Load("policecar top"), "top", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("policecar bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("policecar windows"), "window", AllYear, AssetColour.Pane)
            });
        }

        /// <summary>
        /// City bus using BodyLoud for the body, with a top part in a fixed light OpenColor grey.
        /// Unlike the other builders, it has no rear-light part.
        /// </summary>
        static Asset CreateCityBus()
        {
            var wheels = LoadWheels("citybus wheels");
            return new Asset(wheels, new[]
            {
                new AssetPart(_meshCache.Load("citybus body"), "body", AllYear, AssetColour.BodyLoud),
                new AssetPart(_meshCache.Load("citybus front lights"), "front light", AllYear, AssetColour.LampFore),
                new AssetPart(_meshCache.Load("citybus plastic"), "plastic", AllYear, AssetColour.Tyre),
                new AssetPart(_meshCache.Load("citybus bottom"), "bottom", AllYear, Eto.Drawing.Colors.Black),
                new AssetPart(_meshCache.Load("citybus top"), "top", AllYear, OpenColor.Gray1),
                new AssetPart(_meshCache.Load("citybus windows"), "window", AllYear, AssetColour.Pane)
            });
        }
    }
}
