/*
 * Turns a Grasshopper 1 Contour component into a SurfaceContours object, with its four inputs
 * moved across by index. If the old first output fed anything, it returns a MultiObjectWrapper
 * instead. The wrapper pairs SurfaceContours with a ContourSectionsMigration, which takes over
 * those downstream wires. Two internal links feed it the contours' first two outputs.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using IntersectComponents.Physical;

namespace IntersectComponents.Migration
{
  public sealed class Gh1ContourMigrator : IMigrateComponent
  {
    public Guid Grasshopper1Id => new Guid("3b112fb6-3eba-42d2-ba75-0f903c18faab");   // Contour

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 4 || component.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Contour does not have a shape, point, direction, distance and contours.");

      // output 1 - contours
      var contours = new SurfaceContours();
      component.TransferInputs(contours, (0, 0), (1, 1), (2, 2), (3, 3)); // shape, point, direction, distance

      // simple case
      if (0 == component.Output(0).TargetCount)
        return contours;

      // harder. connect component to wrapper and set up to return wrapper
      var sections = new ContourSectionsMigration();
      component.TransferOutputs(sections, (0, 0)); // brep sections

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add(nameof(contours), contours);
      wrapper.Add(nameof(sections), sections);

      // The keys built with nameof must match the names given to Add above, so renaming a local
      // keeps both in step; each link joins the same index on both sides.
      wrapper.Connect($"{nameof(contours)}[0]", $"{nameof(sections)}[0]", 0, true);
      wrapper.Connect($"{nameof(contours)}[1]", $"{nameof(sections)}[1]", 0, false);
      return wrapper;
    }
  }
}
