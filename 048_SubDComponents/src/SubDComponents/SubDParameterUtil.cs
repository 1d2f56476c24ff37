using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace SubDComponents
{
  /// <summary>
  /// Helpers for SubD face corner parameters: a {uv} coordinate, a face identifier and a face
  /// corner index.
  /// </summary>
  internal static class SubDParameterUtil
  {
    /// <summary>
    /// Largest {uv} value inside a face corner.
    /// </summary>
    public const double CornerParameterMaximum = 0.5;

    /// <summary>
    /// Descriptions of the {uv}, face and corner values.
    /// </summary>
    public const string ParameterDescription =
      "{uv} coordinate inside the face corner, each running from 0 to 1/2. (0,0) is the corner vertex, (1/2,1/2) is the centre of the face.";
    public const string FaceDescription = "Identifier of the SubD face the point lies on";
    public const string CornerDescription = "Index of the face corner the {uv} coordinate is measured in";

    /// <summary>
    /// Reads a parameter into its {uv}, face identifier and corner index. Returns false when the
    /// parameter is not a face parameter or its face identifier does not fit in an int.
    /// </summary>
    public static bool TryGetOutputs(SubDComponentParameter parameter, out int face, out int corner, out Point3d uv)
    {
      face = -1;
      corner = -1;
      uv = Point3d.Unset;

      if (!parameter.IsFaceParameter)
        return false;

      var id = parameter.ComponentId;
      // ComponentId can exceed int.MaxValue. Such ids are refused rather than allowed to wrap to a
      // negative face index on the cast.
      if (id > int.MaxValue)
        return false;

      var faceCorner = parameter.FaceCornerParameters;
      face = (int)id;
      corner = parameter.FaceCornerIndex;
      // The corner coordinates are placed in X and Y with Z set to 0, so the {uv} can travel as a
      // point. Each coordinate runs from 0 to 1/2.
      uv = new Point3d(faceCorner.X, faceCorner.Y, 0);
      return true;
    }
  }
}
