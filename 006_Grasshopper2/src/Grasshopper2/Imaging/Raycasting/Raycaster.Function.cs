using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting
{
  partial class Raycaster
  {
    #region function

    public Color ContinueAndSample(Ray ray)
    {
      // This is the core raycasting function. It determines the colour as seen from the ray,
      // but excludes all objects at or above the ray index.
      return Sample(ray.Continue());
    }

    public Color Sample(Ray ray)
    {
      // This is the core raycasting function. It determines the colour as seen from the ray.
      int pre = FirstObjectBelow(ray.X, ray.Y, ray.Index);
      // A negative result means no shape covers this point at or below the ray index.
      if (pre < 0)
      {
        // The ray wasn't hitting anything at all. Return the background colour, if it is available.
        // Otherwise just return a transparent colour.
        if (Background != null)
          return Background.ColourAt(ray, _blank);
        return Colors.Transparent;
      }

      // Return the colour of the shader attached to the shape.
      return _objects[pre].Shader.ColourAt(ray.Transport(pre), this);
    }

    public int FirstObjectBelow(double x, double y, int startAt)
    {
      // Find the first object strictly below the specified ray,
      // starting the check AT a specific index.
      // Returns -1 if no objects are strictly below the specified ray.
      // Use FirstObjectAbove() if you want to consider the ray itself as well as everything above.

      // Clip start index to valid range.
      int index = Math.Min(_objects.Length - 1, startAt);

      // Tested after the clip, so a negative start always yields -1 even if the object list is
      // empty.
      if (startAt < 0)
        return -1;

      // Get relevant bucket.
      var bucket = _buckets.BucketAt(x, y);
      if (bucket == null)
      {
        // We're outside the bucket grid area. Downgrade to an expensive bruteforce method.
        for (int i = index; i >= 0; i--)
        {
          if (_objects[i].Shape.IsCoincident(x, y))
            return i;
        }
      }
      else
      {
        // Iterate over bucket members, searching first object that may be hit.
        while (bucket.NextIndex(x, y, startAt, out int i, out bool partial))
        {
          // Full overlaps cover the whole bucket, so no per-point test is needed.
          if (!partial)
            return i; // All precomputed bucket members are guaranteed to hit.

          if (_objects[i].Shape.IsCoincident(x, y))
            return i;

          // prepare next iteration.
          startAt = i - 1;
        }
      }

      // Unable to find any.
      return -1;
    }

    public int FirstObjectAbove(double x, double y, int startAt)
    {
      // Find the first object at or above the specified ray,
      // starting the check AT a specific index.
      // Returns -1 if no objects are at, or strictly above the specified ray.

      // Early quit if we're already beyond the index list.
      if (startAt >= _objects.Length)
        return -1;

      for (int i = Math.Max(0, startAt); i < _objects.Length; i++)
      {
        if (_objects[i].Shape.IsCoincident(x, y))
          return i;
      }

      // Unable to find any.
      return -1;
    }
    #endregion function
  }
}
