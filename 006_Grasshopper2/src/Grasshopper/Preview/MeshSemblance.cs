using System;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Display;
using GH = Grasshopper;

namespace Grasshopper.Preview
{
    /// <summary>
    /// Specifies the appearance of a mesh.
    /// </summary>
    [IoId("00000000-D065-476C-8CB9-799E0EA58232")]
    public sealed class MeshSemblance : IStorable
    {
        #region IO

        /// <summary>
        /// Initialises a mesh semblance.
        /// </summary>
        public MeshSemblance(CurveSemblance nakedEdge, CurveSemblance creasedEdge,
            CurveSemblance weldedEdge, DisplayMaterial material)
        {
            // The edge semblances may be null; only the material is required.
            NakedEdge = nakedEdge;
            WeldedEdge = weldedEdge;
            CreasedEdge = creasedEdge;
            // The parameter order is naked, creased, welded, which differs from the property
            // order.
            Material = material ?? throw new ArgumentNullException(nameof(material));
        }

        /// <summary>
        /// Reads a mesh semblance from an archive.
        /// </summary>
        public MeshSemblance(IReader reader)
        {
            // Each edge semblance is optional in the archive, matching Store, which writes an edge
            // semblance only when it is non-null.
            NakedEdge = reader.Storable<CurveSemblance>("NakedEdge");
            WeldedEdge = reader.Storable<CurveSemblance>("WeldedEdge");
            CreasedEdge = reader.Storable<CurveSemblance>("CreasedEdge");
            Material = reader.Material("Material");
        }

        /// <summary>
        /// Writes a mesh semblance to an archive.
        /// </summary>
        public void Store(IWriter writer)
        {
            // Null edges are left out of the archive rather than being written as empty entries.
            if (NakedEdge != null)
                writer.Storable("NakedEdge", NakedEdge);
            if (WeldedEdge != null)
                writer.Storable("WeldedEdge", WeldedEdge);
            if (CreasedEdge != null)
                writer.Storable("CreasedEdge", CreasedEdge);

            writer.Material("Material", Material);
        }

        #endregion

        /// <summary>
        /// Gets the apparent of naked edges to a mesh.
        /// </summary>
        public CurveSemblance NakedEdge { get; }

        /// <summary>
        /// Gets the apparent of welded edges to a mesh.
        /// </summary>
        public CurveSemblance WeldedEdge { get; }

        /// <summary>
        /// Gets the apparent of the creased edges to a mesh.
        /// </summary>
        public CurveSemblance CreasedEdge { get; }

        /// <summary>
        /// Gets the display material of a mesh.
        /// </summary>
        public DisplayMaterial Material { get; }

        /// <summary>
        /// Gets a new copy of this semblance with a specified naked edge semblance.
        /// </summary>
        public MeshSemblance WithNakedEdge(CurveSemblance nakedEdge)
        {
            return new MeshSemblance(nakedEdge, CreasedEdge, WeldedEdge, Material);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified creased edge appearance.
        /// </summary>
        public MeshSemblance WithCreasedEdge(CurveSemblance creasedEdge)
        {
            return new MeshSemblance(NakedEdge, creasedEdge, WeldedEdge, Material);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified welded edge appearance.
        /// </summary>
        public MeshSemblance WithWeldedEdge(CurveSemblance weldedEdge)
        {
            return new MeshSemblance(NakedEdge, CreasedEdge, weldedEdge, Material);
        }

        /// <summary>
        /// Gets a new copy of this semblance with a specified display material.
        /// </summary>
        public MeshSemblance WithMaterial(DisplayMaterial material)
        {
            return new MeshSemblance(NakedEdge, CreasedEdge, WeldedEdge, material);
        }
    }
}
