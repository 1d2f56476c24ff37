using Eto.Drawing;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Drawing;
using Color = System.Drawing.Color;

namespace Grasshopper2.Display
{
    /// <summary>
    /// Mesh display primitive.
    /// </summary>
    public struct DisplayMesh
    {
        #region fields

        /// <summary>
        /// Mesh.
        /// </summary>
        public readonly Mesh Mesh;

        /// <summary>
        /// True if the mesh has vertex colors.
        /// </summary>
        public readonly bool HasVertexColours;

        /// <summary>
        /// Render kind.
        /// </summary>
        public readonly FaceKind Kind;

        /// <summary>
        /// GPU upload token of the mesh.
        /// </summary>
        public readonly ulong MeshGpuId;

        /// <summary>
        /// Glow of the mesh.
        /// </summary>
        public readonly bool HasGlow;
        /// <summary>
        /// Read only when HasGlow is true. Values are clipped to [0,100].
        /// </summary>
        public readonly float Glow;

        /// <summary>
        /// "Style" of the surface.
        /// </summary>
        public readonly bool HasStyle;
        public readonly Stripe Style;

        /// <summary>
        /// Set draw mode to show faces with or without normal edges.
        /// </summary>
        public readonly bool HasWireframe;
        public readonly bool Wireframe;

        /// <summary>
        /// Vigour of the surface.
        /// </summary>
        public readonly bool HasVigour;
        /// <summary>
        /// NaN until meta supplies a value, so check HasVigour before using it.
        /// </summary>
        public readonly float Vigour;

        /// <summary>
        /// "EmissionColour" of the mesh.
        /// </summary>
        public readonly bool HasEmissionColour;
        public readonly Color EmissionColour;

        //meta dictionary
        internal readonly MetaData Meta;

        // Shader overrides authored on the meta dictionary. Null = no overrides.
        internal readonly ShaderMetaOverrides ShaderOverrides;

        #endregion

        #region construction

        /// <summary>
        /// Create a new mesh display primitive.
        /// </summary>
        /// <param name="mesh">Mesh.</param>
        /// <param name="kind">Render kind.</param>
        /// <param name="meta">Meta.</param>
        public DisplayMesh(Mesh mesh, FaceKind kind, MetaData meta)
        {
            // Assigned first because a struct constructor must set every field, and it is
            // overwritten below.
            this.Meta = null;
            Mesh = mesh ?? throw new ArgumentNullException(nameof(mesh));
            // True only when the count of vertex colours equals the vertex count. A partial colour
            // list is treated as no colours.
            HasVertexColours = mesh.VertexColors.Count == mesh.Vertices.Count;
            // The token comes from the mesh registry, so the same mesh can share one GPU upload
            // token.
            MeshGpuId = MeshGpuRegistry.GetOrCreateToken(mesh);
            Kind = kind;
            Glow = 0;
            Meta = meta;
            Colour = System.Drawing.Color.Black;
            Style = Stripe.Flat;
            Wireframe = false;
            Vigour = float.NaN;
            EmissionColour = Color.Empty;
            DrawEdges = false;
            HasGlow = false;
            HasStyle = false;
            HasColour = false;
            HasWireframe = false;
            HasVigour = false;
            HasEmissionColour = false;
            ShaderOverrides = null;

            //parse the meta dictionary
            if (meta.IsNullOrEmpty() is false)
            {
                //get glow
                if (meta.Get(StandardNames.Display.Glow, out double g))
                {
                    // A glow outside [0,100] is clamped rather than rejected.
                    Glow = (float)g.Clip(0, 100);
                    HasGlow = true;
                }

                //get wireframe
                if (meta.Get(StandardNames.Display.Wireframe, LegacyDisplayNames.Wireframe, out bool w))
                {
                    Wireframe = w;
                    HasWireframe = true;
                }

                //get colour
                if (meta.Get(StandardNames.Display.Diffuse, out global::Eto.Drawing.Color c)) //custom diffuse colour takes precedence over base colour
                {
                    Colour = c.ToGdi();
                    HasColour = true;
                }
                else if (meta.Get(StandardNames.Display.Diffuse, out Types.Colour.Colour d))  //custom diffuse colour takes precedence over base colour
                {
                    Colour = d.ToEto().ToGdi();
                    HasColour = true;
                }
                else if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out c))
                {
                    Colour = c.Lighten(0.2f).ToGdi();
                    HasColour = true;
                }
                else if (meta.Get(StandardNames.Display.Colour, StandardNames.Display.Color, out Types.Colour.Colour e))
                {
                    Colour = e.ToEto().Lighten(0.2f).ToGdi();
                    HasColour = true;
                }

                //get style
                if (meta.Get<object>(StandardNames.Display.Style, out object o) &&
                    StandardNames.Display.ParseFaceStyle(o, out Stripe stripe))
                {
                    Style = stripe;
                    HasStyle = true;
                }

                //get vigour
                if (meta.Get(StandardNames.Display.Vigour, out double v))
                {
                    Vigour = (float)v;
                    HasVigour = true;
                }

                //get emission colour
                if (meta.Get(StandardNames.Display.Emission, out Types.Colour.Colour ec))
                {
                    EmissionColour = ec.ToEto().ToGdi();
                    HasEmissionColour = true;
                }
                else if (meta.Get(StandardNames.Display.Emission, out global::Eto.Drawing.Color eec))
                {
                    EmissionColour = eec.ToGdi();
                    HasEmissionColour = true;
                }

                // Parse shader overrides; null when no shader keys present
                ShaderOverrides = ShaderMetaOverrides.From(meta);
            }
        }

        /// <summary>
        /// True if the mesh has a diffuse colour. False if the default diffuse
        /// colour should be used.
        /// </summary>
        public bool HasColour { get; set; }

        /// <summary>
        /// Colour of the mesh face.
        /// </summary>
        public Color Colour { get; set; }

        internal bool DrawEdges { get; set; }

        internal bool HasShaderMetaData => ShaderOverrides != null;

        /// <summary>
        /// True if any meta-derived setting is present, including shader overrides.
        /// </summary>
        internal bool HasMeta => HasColour ||
                                 HasGlow ||
                                 HasStyle ||
                                 HasWireframe ||
                                 HasVigour ||
                                 HasEmissionColour ||
                                 HasShaderMetaData;

        #endregion
    }
}
