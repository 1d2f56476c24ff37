/*
 * Draws a preview mesh in the viewports, either before or after document objects depending on how
 * its bounding box compares with the input's. Assigning DisplayMesh updates BoundingBox, and
 * CalculateBoundingBox reports that box to the view. If the input box is larger, the mesh is drawn
 * in the pre-draw pass with an emissive two-sided material so the inputs render over it. Otherwise
 * it is drawn after the objects, opaque or half transparent depending on HideInputObjects.
 */
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;

namespace ShrinkWrap.UI
{
    class PreviewConduit : DisplayConduit
    {
        /// <summary>
        /// Set by callers to the inputs' extent and compared with BoundingBox to choose the drawing
        /// pass.
        /// </summary>
        public BoundingBox InputBoundingBox { get; set; } = BoundingBox.Unset;

        private Mesh m_display_mesh;
        public bool DrawVertexColors { get; set; }
        public bool HideInputObjects { get; set; }
        public VolumeSettings VolumeSettings { get; set; } = new VolumeSettings();

        private DisplayMaterial Material { get; set; } = new DisplayMaterial()
        {
            Diffuse = Color.White,
            Specular = Color.White,
            Transparency = 0.0,
            Shine = 0.5
        };

        private DisplayMaterial MaterialTransparent { get; set; } = new DisplayMaterial()
        {
            Diffuse = Color.White,
            Specular = Color.White,
            Transparency = 0.5,
            Shine = 0.5
        };

        /// <summary>
        /// Emissive and two-sided, so the preview is evenly lit from both sides when drawn behind
        /// the input objects.
        /// </summary>
        private DisplayMaterial MaterialPreDraw { get; set; } = new DisplayMaterial()
        {
            Emission = Color.White,
            Diffuse = Color.White,
            Specular = Color.White,
            Transparency = 0.0,
            IsTwoSided = true,
            Shine = 0.0
        };

        public bool DrawMeshWires { get; set; } = true;

        public Mesh DisplayMesh
        {
            get { return m_display_mesh; }
            // A null or invalid mesh is still stored, but BoundingBox then keeps its previous
            // value.
            set
            {
                m_display_mesh = value;
                if (m_display_mesh == null || !m_display_mesh.IsValid)
                {
                    return;
                }
                BoundingBox = m_display_mesh.GetBoundingBox(true);
                BoundingBox.MakeValid();
            }
        }

        public BoundingBox BoundingBox { get; set; }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            // Adding the preview's box lets the view extend its clipping range so the whole
            // preview stays visible.
            e.IncludeBoundingBox(BoundingBox);
            base.CalculateBoundingBox(e);
        }


        private bool UsePreDrawObjects()
        {
            // Compares box surface areas. For example, a 10×10×10 input box (area 600) against a
            // 2×2×2 preview (area 24) returns true and selects the pre-draw path.
            return InputBoundingBox.Area > BoundingBox.Area;
        }

        protected override void PreDrawObjects(DrawEventArgs e)
        {

            if (DisplayMesh is null)
            {
                base.PreDrawObjects(e);
                return;
            }

            // IF wrap mesh is bigger than input
            if (!UsePreDrawObjects())
            {
                base.PreDrawObjects(e);
                return;
            }

            // Shaded drawing happens only in display modes that need the shaded pipeline, while
            // wires are drawn in any mode when enabled.
            if (e.Viewport.DisplayMode.ShadedPipelineRequired)
            {
                if (DrawVertexColors)
                {
                    e.Display.DrawMeshFalseColors(DisplayMesh);
                }
                else
                {
                    e.Display.DrawMeshShaded(DisplayMesh, MaterialPreDraw);
                }
            }
            if (DrawMeshWires)
            {
                // Wires take the current layer's color, read at each redraw.
                e.Display.DrawMeshWires(DisplayMesh, e.RhinoDoc.Layers.CurrentLayer.Color);
            }
            base.PreDrawObjects(e);
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {

            // When the pre-draw pass has already drawn the preview and the inputs are visible,
            // this pass draws nothing extra.
            if (UsePreDrawObjects() && !HideInputObjects)
            {
                base.PostDrawObjects(e);
                return;
            }

            if (DisplayMesh is null)
            {
                base.PostDrawObjects(e);
                return;
            }

            if (e.Viewport.DisplayMode.ShadedPipelineRequired)
            {
                if (DrawVertexColors)
                {
                    e.Display.DrawMeshFalseColors(DisplayMesh);
                }
                else
                {
                    // Opaque when the inputs are hidden. Otherwise it is half transparent so the
                    // inputs show through.
                    e.Display.DrawMeshShaded(DisplayMesh, HideInputObjects ? Material : MaterialTransparent);
                }
            }
            if (DrawMeshWires)
            {
                e.Display.DrawMeshWires(DisplayMesh, e.RhinoDoc.Layers.CurrentLayer.Color);
            }
            base.PostDrawObjects(e);
        }
    }
}
