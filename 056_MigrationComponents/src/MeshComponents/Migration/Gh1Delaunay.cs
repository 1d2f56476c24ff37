/*
 * Rebuilds the two Grasshopper 1 Delaunay components as a MultiObjectWrapper around a
 * MeshFromPoints added under the name "mesh". When the plane input is wired or not reported empty,
 * the shared Build step also inserts a Point3Parameter relay and a TesselationPlaneMigration, so
 * that one points source feeds both the plane stage and the mesh. Each migrator checks parameter
 * counts, calls Build, and then attaches outputs. Build must run first because the output steps
 * rely on the "mesh" entry it adds to the wrapper.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;

using MeshComponents.Analysis;
using MeshComponents.Freeform;

using MigrationComponents.Core;

namespace MeshComponents.Migration;

/// <summary>Mesh from Points plus a Tesselation Plane, shared by the two Delaunay migrators.</summary>
internal static class Gh1Delaunay {

  internal static void Build(IGH_Component component, Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper) {
    MeshFromPoints mesh = new();
    wrapper.Add("mesh", mesh);
    IGH_Param plane = component.Input(1);
    // With no wires and a plane reported empty, only points input 0 moves straight to mesh input
    // 0, and the wrapper keeps the mesh alone.
    if (plane.SourceCount == 0 && Gh1Persistent.IsEmpty(plane)) {
      component.TransferInputs(mesh, (0, 0));
      return;
    }
    Point3Parameter converted = new();
    converted.CustomValues.Set("MigrationRelay", true);
    TesselationPlaneMigration space = new();
    component.TransferInputs(space, (1, 1));
    IGH_Param points = component.Input(0);
    // The relay takes over the points' wiring and expression, while the modifiers go onto input 0
    // of each consumer, so both consumers see identically modified points.
    points.TransferWiring(converted);
    points.TransferExpression(converted);
    points.TransferModifiers(space.Parameters.Input(0));
    points.TransferModifiers(mesh.Parameters.Input(0));
    wrapper.Add("points", converted);
    wrapper.Add("space", space);
    wrapper.Connect("points", "space[0]", 0, true);
    wrapper.Connect("points", "mesh[0]", 0, false);
    // Space output 0 takes the place of the plane, which was moved into space input 1 above.
    wrapper.Connect("space[0]", "mesh[1]");
  }
}

/// <summary>
/// Migrates Grasshopper 1 instances of the "Delaunay Mesh" component, id
/// <c>1eb4f6ff-3547-4184-bead-1b01e7cfd668</c>, to a <see cref="MeshFromPoints"/> fed
/// by a <see cref="TesselationPlaneMigration"/>.
/// </summary>
public sealed class Gh1DelaunayMeshMigrator : IMigrateComponent {
  Guid IMigrateBase.Grasshopper1Id => new("1eb4f6ff-3547-4184-bead-1b01e7cfd668");

  IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
    if (component.InputCount < 2 || component.OutputCount < 1) {
      throw new MigrationException("Grasshopper 1 Delaunay Mesh does not have points, a plane and a mesh.");
    }
    Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new(component.Name);
    Gh1Delaunay.Build(component, wrapper);
    component.TransferOutputs((Component)wrapper.Find("mesh"), (0, 0));
    return wrapper;
  }
}

/// <summary>
/// Migrates Grasshopper 1 instances of the "Delaunay Edges" component, id
/// <c>db2a4d25-23fa-4887-8983-ee5293cc82c0</c>, to a <see cref="MeshFromPoints"/> fed by
/// a <see cref="TesselationPlaneMigration"/>, followed by a <see cref="MeshEdges"/>.
/// </summary>
public sealed class Gh1DelaunayEdgesMigrator : IMigrateComponent {
  Guid IMigrateBase.Grasshopper1Id => new("db2a4d25-23fa-4887-8983-ee5293cc82c0");

  IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
    if (component.InputCount < 2 || component.OutputCount < 2) {
      throw new MigrationException("Grasshopper 1 Delaunay Edges does not have points, a plane, a connectivity tree and edges.");
    }
    // Only Grasshopper 1 output 1 has a counterpart here, so a wired output 0 would lose its
    // links; throwing stops the migration before that happens.
    if (component.Output(0).TargetCount > 0) {
      throw new MigrationException("The Connectivity output of Grasshopper 1 Delaunay Edges is wired, which this migration does not reproduce.");
    }
    Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new(component.Name);
    Gh1Delaunay.Build(component, wrapper);
    MeshEdges edges = new();
    // Grasshopper 1 output 1 becomes MeshEdges output 0, which is fed from mesh output 0 below.
    component.TransferOutputs(edges, (1, 0));
    wrapper.Add("edges", edges);
    wrapper.Connect("mesh[0]", "edges[0]");
    return wrapper;
  }
}
