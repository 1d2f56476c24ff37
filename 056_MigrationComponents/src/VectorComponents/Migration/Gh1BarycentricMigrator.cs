/*
 * Migrates a Grasshopper 1 Barycentric component into two Grasshopper 2 objects. Its first three
 * inputs feed a triangle built from three points, and its last three feed a barycentric point
 * evaluator, which takes over the old point output. A multi-object wrapper groups both objects and
 * wires the triangle into the evaluator's fourth input.
 */
using System;
using Rhino.Geometry;
using CurveComponents.Polygons;
using VectorComponents.Points;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

namespace VectorComponents.Migration
{
  /// <summary>
  /// Barycentric combines a dedicated Triangle3Points and PointBarycentric, connecting
  /// Triangle3Points[0] to PointBarycentric[3].
  /// </summary>
  public sealed class Gh1BarycentricMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("9adffd61-f5d1-4e9e-9572-e8d9145730dc");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      // Six inputs are needed because inputs 0 to 2 are the triangle corners and 3 to 5 are the
      // coordinates; with fewer, migration stops with an exception.
      if (component.InputCount < 6)
        throw new MigrationException("Grasshopper 1 Barycentric does not have three points and three coordinates.");
      if (component.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Barycentric does not have a point output.");

      var triangle = new Triangle3Points();
      var barycentric = new PointBarycentric();

      component.TransferInputs(triangle, (0, 0), (1, 1), (2, 2));
      // Grasshopper 1 inputs 3, 4 and 5 land on evaluator inputs 0, 1 and 2, leaving evaluator
      // input 3 free for the triangle.
      component.TransferInputs(barycentric, (3, 0), (4, 1), (5, 2));
      component.TransferOutputs(barycentric, (0, 0));

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("triangle", triangle);
      wrapper.Add("barycentric", barycentric);
      wrapper.Connect("triangle[0]", "barycentric[3]");
      return wrapper;
    }
  }
}
