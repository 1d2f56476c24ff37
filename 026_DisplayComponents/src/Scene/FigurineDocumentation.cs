/*
 * Renders documentation images of the walking figurine by ray-casting its mesh onto a 400 by 800
 * pixel grid. FigurineRequestHandler answers two named image requests by calling Walker three
 * times with different colouring or shading and stacking the three bitmaps side by side. On its
 * first run Walker maps each pixel to one vertex of the mesh face its ray hits and keeps that map
 * in the static _cache. Every call then shades a freshly built mesh and copies vertex colours to
 * pixels through the map, leaving pixels without a hit transparent.
 */
using Grasshopper2.Documentation;

using System;

using Eto.Drawing;
using Rhino.Geometry;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Extensions;
using static Rhino.Geometry.MeshingParameters;

namespace DisplayComponents.Scene
{
   internal static class FigurineDocumentation
   {
      /// <summary>
      /// Request names are matched case-insensitively; any other name leaves the request
      /// unfulfilled. Both images stack three 400-pixel-wide walkers, giving 1200 by 800 pixels.
      /// </summary>
      internal static void FigurineRequestHandler(object sender, ImageRequestEventArgs e)
      {
         if (e.Name.Equals("WalkerColourStyling", StringComparison.OrdinalIgnoreCase))
         {
            // Same shading mode 1 for all three, so only the colouring differs across the strip.
            Bitmap w1 = Walker(AssetColouring.Colour, 1);
            Bitmap w2 = Walker(AssetColouring.Grey, 1);
            Bitmap w3 = Walker(AssetColouring.Light, 1);

            Bitmap rs = w1.StackHorizontal(w2).StackHorizontal(w3);
            e.Fulfill(rs);
         }

         if (e.Name.Equals("WalkerShadeStyling", StringComparison.OrdinalIgnoreCase))
         {
            // Same colouring for all three, so only the shading mode (0, 1, 2) differs.
            Bitmap w1 = Walker(AssetColouring.Colour, 0);
            Bitmap w2 = Walker(AssetColouring.Colour, 1);
            Bitmap w3 = Walker(AssetColouring.Colour, 2);


            Bitmap rs = w1.StackHorizontal(w2).StackHorizontal(w3);
            e.Fulfill(rs);
         }
      }
      /// <summary>
      /// Pixel-to-vertex map indexed [u, v], built once by the first Walker call; -1 marks a pixel
      /// whose ray missed the mesh.
      /// </summary>
      private static int[,] _cache;

      /// <summary>
      /// Returns a blank transparent bitmap of the same size if the figurine asset yields no mesh.
      /// The shading argument picks a case in the switch below; values other than 1, 2 or 3
      /// (including 0) leave the colours from ToMesh as they are.
      /// </summary>
      internal static Bitmap Walker(AssetColouring colouring, int shading)
      {
         Bitmap bitmap = new Bitmap(400, 800, PixelFormat.Format32bppRgba); // New bitmap with device independent dimensions

         // Step sizes that turn pixel indices into the 0 to just-under-1 fractions passed to
         // PointAt.
         double du = 1.0 / bitmap.Width;
         double dv = 1.0 / bitmap.Height;



         Mesh original = FigurineAsset.Create(FigurinePerson.Walker)?
            .ToMesh(AssetSeason.Autumn, new AssetPalette(0), colouring);

         if (original is Mesh mesh)
         {

            if(_cache is null)
            { // Total of 320000 operations if 400 x 800 
                              
               // The 0..1 by 0..2 rectangle has the same 1:2 aspect ratio as the 400 by 800
               // bitmap.
               Interval iu = new Interval(0, 1);
               Interval iv = new Interval(0, 2);
               Rectangle3d bounds = new Rectangle3d(new Plane(
                  new Point3d( 2.057, -2.098,  0.401),
                  new Point3d( 2.623, -1.274, 0.401),
                  new Point3d( 1.765, -1.897,  2.370)), iu, iv);
               int[,] cache = new int[bitmap.Width, bitmap.Height];
               for (int u = 0; u < bitmap.Width; u++)
               {
                  for (int v = 0; v < bitmap.Height; v++)
                  {
                     // downward pointing view (negative plane dot product)
                     Point3d hit = bounds.PointAt(u * du, 1.0 -  v * dv);
                     int[] facesHit;
                     // Rays run along the negative plane normal; a positive result is treated as a
                     // hit, and the first listed face supplies its A vertex as the colour source
                     // for this pixel.
                     if (Rhino.Geometry.Intersect.Intersection.MeshRay(
                        mesh, new Ray3d(hit, -bounds.Plane.Normal), out facesHit) > 0)
                     {
                        cache[u,v] = mesh.Faces[facesHit[0]].A;
                     }
                     else
                     {
                        cache[u, v] = -1;
                     }

                  }
               }
               // Later calls reuse this map with a newly built mesh, so vertex indices must line
               // up with those of the first mesh.
               _cache = cache;
            }


            // One fixed light direction is used for every shading mode so images differ only by
            // the chosen mode.
            Vector3f light = new Vector3f(-1, -0.5f, 1);

            switch (shading)
            {
               case 1:
                  mesh.Shade360(light, 0.3f, 0.3f);
                  break;
               case 2:
                  mesh.ShadeLambertian(light, 0.3f, -0.3f);
                  break;
               case 3:
                  mesh.ShadeGooch(light);
                  break;
            }
            using (BitmapData data = bitmap.Lock())
            {
               for (int u = 0; u < bitmap.Width; u++)
               {
                  for (int v = 0; v < bitmap.Height; v++)
                  {
                     Color sample = Eto.Drawing.Colors.Transparent;

                     // Hit the cache
                     if(_cache[u,v] >= 0)
                     {
                        // Colour is read per vertex after shading, so the shading switch above
                        // must run before this loop.
                        sample = mesh.VertexColors[_cache[u,v]].ToEto();
                     }
           
                     data.SetPixel(u, v, sample);

                  }
               }
            }
         }
         return bitmap;
      }
   }
}
