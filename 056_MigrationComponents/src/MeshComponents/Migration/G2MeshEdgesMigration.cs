using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

using MeshComponents.Analysis;
using MeshComponents.Polytopes;
using SurfaceComponents.Spheres;

namespace MeshComponents.Migration
{
    /// <summary>
    /// Maps Grasshopper 1's Mesh Edges onto Grasshopper 2's Mesh Edges, whose
    /// first and third outputs feed an edge valence relay which gives the
    /// three Grasshopper 1 edge lists.
    /// </summary>
    public sealed class Gh1MeshEdgesMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("2b9bf01d-5fe5-464c-b0b3-b469eb5f2efb");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            // Outputs 0 to 2 are all moved onto the relay, so fewer than three cannot be mapped.
            if (component.InputCount < 1
                || component.OutputCount < 3)
                throw new MigrationException("Grasshopper 1 Mesh Edges does not have a mesh and three edge lists.");

            var edges = new MeshEdges();
            component.TransferInputs(edges, (0, 0));

            var split = new EdgeValenceMigration();
            // The three Grasshopper 1 edge lists leave from the relay, not from the new Mesh
            // Edges.
            component.TransferOutputs(split, (0, 0), (1, 1), (2, 2));

            var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
            wrapper.Add("edges", edges);
            wrapper.Add("split", split);
            // Mesh Edges output 1 is left unconnected; only outputs 0 and 2 feed the relay.
            wrapper.Connect("edges[0]", "split[0]", 0, true);
            wrapper.Connect("edges[2]", "split[1]", 0, false);
            return wrapper;
        }
    }

    /// <summary>
    /// Maps Grasshopper 1's Mesh Sphere onto a sphere made from its plane and
    /// radius, which feeds Grasshopper 2's Mesh Sphere together with the two
    /// counts.
    /// </summary>
    public sealed class Gh1MeshSphereMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("0a391eac-5048-443c-9c1b-f592299b6dd6");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 4 || component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Mesh Sphere does not have a plane, a radius, two counts and a mesh.");

            var base_ = new SphereRadius();
            // Plane and radius build the sphere; the two counts go straight onto the mesh
            // component.
            component.TransferInputs(base_, (0, 0), (1, 1));

            var sphere = new MeshSphere();
            // Grasshopper 1 counts 2 and 3 land on inputs 2 and 1, in swapped order, and input 0
            // takes the sphere through the wire below.
            component.TransferInputs(sphere, (3, 1), (2, 2));
            component.TransferOutputs(sphere, (0, 0));

            var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
            wrapper.Add("sphere", base_);
            wrapper.Add("mesh", sphere);
            wrapper.Connect("sphere[0]", "mesh[0]", 0, true);
            return wrapper;
        }
    }
}
