/*
 * Defines a parameter that holds surface-like geometry: Rhino surfaces, breps, SubDs, spheres,
 * boxes, tubes and, optionally, meshes. Users can also pick these from the Rhino document. During
 * a solution, ProcessResult first sends any tree whose item type is not already a known surface
 * type through the nested Checker, which turns the failures and conversion notes it collects into
 * messages. It then applies the flip and domain settings through SurfaceModifier. The three
 * settings AcceptMeshes, NormaliseDomains and FlipSurfaces are shared by serialization, the
 * modifier bar, the modifier icons and the solution code. Display code draws each item by its
 * runtime type, and the migrator classes at the end map legacy parameter ids onto this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Display;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Brep = Rhino.Geometry.Brep;
using Surface = Rhino.Geometry.Surface;

namespace Grasshopper2.Parameters.Standard
{
    [IoId("00000000-AD92-46BF-8510-91989CF074B3")]
    [Author("DevAuthor")]
    public class SurfaceParameter : BakeAwareParameter
    {
        #region Serialization

        /// <summary>
        /// Initializes a new default instance of the SurfaceParameter class.
        /// </summary>
        public SurfaceParameter()
          : base(new Nomen("Surface",
              "Surface. This parameter supports all surface types, including trimmed surfaces, polysurfaces, extrusions and subdivision surfaces.",
              "Params",
              "Geometric"), Access.Tree)
          => AcceptMeshes = false;

        /// <summary>
        /// Initializes a new instance of the SurfaceParameter class.
        /// </summary>
        /// <param name="nomen">A collection of human-readable strings that label and describe this object.</param>
        /// <param name="access">Access mode for this parameter.</param>
        public SurfaceParameter(Nomen nomen, Access access = Access.Tree)
          : base(nomen, access) => AcceptMeshes = false;

        /// <summary>
        /// Initializes a new instance of the SurfaceParameter class.
        /// </summary>
        /// <param name="name">Name of this parameter.</param>
        /// <param name="userName">User name of this parameter.</param>
        /// <param name="info">Information about this parameter.</param>
        /// <param name="access">Access mode for this parameter.</param>
        public SurfaceParameter(string name, string userName, string info, Access access = Access.Tree)
          : base(name, userName, info, access) => AcceptMeshes = false;

        /// <summary>
        /// Reads back the settings written by Store. Each key is optional: when it is missing, the
        /// default is kept (no normalisation, no flipping, no meshes), so stored data without these
        /// keys still loads.
        /// </summary>
        public SurfaceParameter(IReader reader)
          : base(reader)
        {
            NormaliseDomains = CurveParameter.NormalisationMethod.None;
            if (reader.HasItem("NormaliseDomains")) NormaliseDomains = (CurveParameter.NormalisationMethod)reader.Integer32("NormaliseDomains");

            FlipSurfaces = false;
            if (reader.HasItem("FlipSurfaces")) FlipSurfaces = reader.Boolean("FlipSurfaces");

            AcceptMeshes = false;
            if (reader.HasItem("AcceptMeshes")) AcceptMeshes = reader.Boolean("AcceptMeshes");
        }

        /// <summary>
        /// The key names here must match those read by the IReader constructor. NormaliseDomains is
        /// stored as its integer value, so renumbering the enum would change how existing files are
        /// read.
        /// </summary>
        public override void Store(IWriter writer)
        {
            writer.Integer32("NormaliseDomains", (int)NormaliseDomains);
            writer.Boolean("FlipSurfaces", FlipSurfaces);
            writer.Boolean("AcceptMeshes", AcceptMeshes);
            base.Store(writer);
        }

        protected override IIcon IconInternal => StandardIcons.Parameters.Surface;

        #endregion

        /// <summary>
        /// Builds a bumpy torus as a NURBS surface. It starts from a torus whose minor radius is a
        /// quarter of the major radius, rebuilt at degree 3 in both directions with 24 by 12
        /// control points. It then pushes each control point along its offset from the core circle
        /// by a noise-driven factor. Example: with radius 10, the tube radius is 2.5 and the noise
        /// is sampled at 2.5 times each coordinate plus offsets in [-100, 100]. If the noise
        /// returned 0.5, sn would be 10 × 0.2 × 0.5 = 1, moving the point by its full 2.5 offset
        /// and doubling its distance from the core.
        /// </summary>
        public static NurbsSurface CreateStandardSurface(double radius, int blobs,
          int seed = 2)
        {
            Circle core = new Circle(Plane.WorldXY, radius);
            Torus trus = new Torus(Plane.WorldXY, radius, 0.25 * radius);

            NurbsSurface surf = trus.ToNurbsSurface().Rebuild(3, 3, 24, 12);

            // No seed argument is given to Random here, so the noise offsets, and therefore the
            // resulting shape, differ from call to call.
            Random rng = new Random();
            // The random offsets shift where the noise field is sampled, so each call samples a
            // different region of the pattern.
            double ox = rng.NextDouble(-10.0 * radius, +10.0 * radius);
            double oy = rng.NextDouble(-10.0 * radius, +10.0 * radius);
            double oz = rng.NextDouble(-10.0 * radius, +10.0 * radius);
            double sc = 0.25 * radius;

            for (int u = 0; u < surf.Points.CountU; u++)
            for (int v = 0; v < surf.Points.CountV; v++)
            {
                ControlPoint cp = surf.Points.GetControlPoint(u, v)!;
                Point3d pt = cp.Location;
                // vec runs from the nearest point on the core circle out to the control point, so
                // the displacement stays radial to the tube cross-section.
                Vector3d vec = pt - core.ClosestPoint(pt);

                double sn = radius * 0.2 * SimplexNoise.Generate(sc * pt.X + ox, sc * pt.Y + oy, sc * pt.Z + oz);
                cp.Location = pt + sn * vec;
                surf.Points.SetControlPoint(u, v, cp);
            }

            return surf;
        }

        #region Public Properties

        /// <summary>
        /// When true, meshes pass through the Checker unconverted, and the pick methods allow
        /// meshes to be selected.
        /// </summary>
        public bool AcceptMeshes { get; set; }
        /// <summary>
        /// Reuses the curve parameter's normalisation enum. None leaves surface domains as they
        /// are; the other values are turned into target domains by SurfaceModifier.ComputeDomains.
        /// </summary>
        public CurveParameter.NormalisationMethod NormaliseDomains { get; set; }
        /// <summary>
        /// Only items that are not solid or closed are flipped; see SurfaceModifier.Modify.
        /// </summary>
        public bool FlipSurfaces { get; set; }

        #endregion

        #region Custom UI

        /// <summary>
        /// Adds a bar with three domain toggles and one flip toggle. All three domain toggles write
        /// the single NormaliseDomains value. Each handler returns early when the requested state
        /// already holds. Otherwise it adds an undo record, changes the property, expires this
        /// parameter and starts a regular solution. If a handler is called with false after
        /// NormaliseDomains has already moved to another method, its guard returns without
        /// resetting it to None.
        /// </summary>
        protected override void AppendCustomModifiers(InputPanel panel)
        {
            using (panel.BeginCategory("Modifiers"))
            {
                Bar bar = new Bar();
                bar.Style = bar.Style.WithoutCategories();

                IIcon flipSrf = StandardIcons.ModifierFlipCurve();
                IIcon normal = StandardIcons.ModifierNormalDomain();
                IIcon length = StandardIcons.ModifierLengthDomain();
                IIcon natura = StandardIcons.ModifierNaturalDomain();

                RadioToggle oneOnOne = bar.AddRadioToggle(normal, "Reparameterise.Reparameterise.Normalise//Reparameterise all surfaces to have unit domains.",
                  NormaliseDomains == CurveParameter.NormalisationMethod.Unit, arg =>
                  {
                      if (arg == true)
                      {
                          // User enabled unitisation
                          if (NormaliseDomains == CurveParameter.NormalisationMethod.Unit) return;
                          // The undo record is added before the assignment, while the property
                          // still holds its previous value, and carries Effects.ExpireSolution.
                          AddUndoRecord(new VerbNoun("Enable", "Normalisation"), new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                          NormaliseDomains = CurveParameter.NormalisationMethod.Unit;
                      }
                      else
                      {
                          // User disabled unitisation
                          if (NormaliseDomains != CurveParameter.NormalisationMethod.Unit) return;
                          AddUndoRecord(new VerbNoun("Disable", "Normalisation"), new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                          NormaliseDomains = CurveParameter.NormalisationMethod.None;
                      }

                      // Expiring alone does not recompute anything, so a solution is started
                      // explicitly. The null-conditional lets the toggle work when the parameter
                      // is not in a document.
                      Expire();
                      Document?.Solution.Start(SolutionMode.Regular);
                  });

                RadioToggle bySize = bar.AddRadioToggle(length, "Reparameterise.Reparameterise.Length//Reparameterise all surfaces to have size-based domains.",
                  NormaliseDomains == CurveParameter.NormalisationMethod.Length, arg =>
                  {
                      if (arg == true)
                      {
                          // User enabled unitisation
                          if (NormaliseDomains == CurveParameter.NormalisationMethod.Length) return;
                          AddUndoRecord(new VerbNoun("Enable", "Size Parameterisation"), new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                          NormaliseDomains = CurveParameter.NormalisationMethod.Length;
                      }
                      else
                      {
                          // User disabled unitisation
                          if (NormaliseDomains != CurveParameter.NormalisationMethod.Length) return;
                          AddUndoRecord(new VerbNoun("Disable", "Size Parameterisation"), new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                          NormaliseDomains = CurveParameter.NormalisationMethod.None;
                      }

                      Expire();
                      Document?.Solution.Start(SolutionMode.Regular);
                  });

                RadioToggle natural = bar.AddRadioToggle(natura, "Reparameterise.Reparameterise.Natural//Reparameterise all surfaces to have span-based domains.",
                  NormaliseDomains == CurveParameter.NormalisationMethod.Natural, arg =>
                  {
                      if (arg == true)
                      {
                          // User enabled unitisation
                          if (NormaliseDomains == CurveParameter.NormalisationMethod.Natural) return;
                          AddUndoRecord(new VerbNoun("Enable", "Natural Domains"), new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                          NormaliseDomains = CurveParameter.NormalisationMethod.Natural;
                      }
                      else
                      {
                          // User disabled unitisation
                          if (NormaliseDomains != CurveParameter.NormalisationMethod.Natural) return;
                          AddUndoRecord(new VerbNoun("Disable", "Natural Domains"), new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                          NormaliseDomains = CurveParameter.NormalisationMethod.None;
                      }

                      Expire();
                      Document?.Solution.Start(SolutionMode.Regular);
                  });

                bar.AddSpacer();
                RadioToggle reverse = bar.AddRadioToggle(flipSrf, "Flip.Flip.Flip//Flip the direction of all curves in this parameter.",
                  FlipSurfaces, arg =>
                  {
                      if (FlipSurfaces == arg) return;
                      AddUndoRecord(new VerbNoun("Toggle", "Flip Surfaces"), new PropertyAction(this, nameof(FlipSurfaces), Effects.ExpireSolution));
                      FlipSurfaces = arg;

                      Expire();
                      Document?.Solution.Start(SolutionMode.Regular);
                  });

                // The four toggles get distinct shades so the active modifier is visible on the
                // bar.
                reverse.OnColour = OpenColor.Blue7;
                oneOnOne.OnColour = OpenColor.Blue6;
                bySize.OnColour = OpenColor.Blue5;
                natural.OnColour = OpenColor.Blue4;

                reverse.Optional = oneOnOne.Optional = bySize.Optional = natural.Optional = true;

                panel.Add(new BarControl(bar));
            }
        }

        /// <summary>
        /// Adds at most one domain icon (None adds nothing), then a flip icon when flipping is on.
        /// This mirrors the toggles built in AppendCustomModifiers.
        /// </summary>
        protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
        {
            switch (NormaliseDomains)
            {
                case CurveParameter.NormalisationMethod.Unit:
                    icons = icons.Append(StandardIcons.ModifierNormalDomain(), "Unit Domain", "Surface domains are normalised to have unit length.");
                    break;
                case CurveParameter.NormalisationMethod.Length:
                    icons = icons.Append(StandardIcons.ModifierLengthDomain(), "Length Domain", "Surface domains are reparameterised to the surface physical dimensions.");
                    break;
                case CurveParameter.NormalisationMethod.Natural:
                    icons = icons.Append(StandardIcons.ModifierNaturalDomain(), "Natural Domain", "Surface domains are reparameterised to the U and V span counts.");
                    break;
            }

            if (FlipSurfaces) icons = icons.Append(StandardIcons.ModifierFlipCurve(), "Flip Surfaces", "Surface directions are flipped in this parameter.");
            return icons;
        }

        #endregion

        #region Engine

        /// <summary>
        /// No type assistant is exposed for this parameter.
        /// </summary>
        public override ITypeAssistant? TypeAssistantWeak => null;

        // ReSharper disable once MemberCanBePrivate.Local
        private sealed class Checker
        {
            /// <summary>
            /// A copy of the parameter's setting, taken when the Checker is constructed for one
            /// ProcessResult call.
            /// </summary>
            private readonly bool AcceptMeshes;

            /// <summary>
            /// Records all implicitly converted objects and why/how they were converted.
            /// </summary>
            public readonly ConversionRecord Record = new ConversionRecord();

            /// <summary>
            /// A set, so many items of the same unsupported type produce a single error. For
            /// example, a hundred points give one "Points are not a type of surface data." message.
            /// </summary>
            private readonly HashSet<string> _errors = new HashSet<string>();

            /// <summary>
            /// Gets all errors that were noticed.
            /// </summary>
            public IEnumerable<string> Errors => _errors;

            public Checker(bool acceptMeshes)
              => AcceptMeshes = acceptMeshes;

            /// <summary>
            /// Classifies one item in a fixed order. An accepted mesh is returned as is. An item
            /// whose type has a surface assistant is also returned as is. Anything else goes to
            /// SurfaceBroker, which yields a surface, brep or SubD. When the broker reports None,
            /// the item becomes null and an error is noted. An unexpected broker result throws.
            /// </summary>
            public object? Convert(object item)
            {
                Type type = item.GetType();
                if (AcceptMeshes && type == typeof(Mesh)) return item;

                ISurfaceAssistant? asst = TypeAssistantServer.FindSurfaceAssistantByType(type);
                if (asst != null) return item;

                object converted;
                SurfaceLikeType kind = SurfaceBroker.CastOrConvert(item, out Surface surface, out Brep brep, out SubD subd, out Merit merit, out var why);
                switch (kind)
                {
                    case SurfaceLikeType.None:
                        _errors.Add(Naming.Format(type, Prose.GrammarNumber.Plural, Prose.GrammarArticle.None, Prose.GrammarCasing.Upper) + " are not a type of surface data.");
                        return null;
                    case SurfaceLikeType.Surf:
                        converted = surface;
                        break;
                    case SurfaceLikeType.Brep:
                        converted = brep;
                        break;
                    case SurfaceLikeType.SubD:
                        converted = subd;
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }

                // Only conversions whose merit is not Direct are recorded, with a message naming
                // the source and target types followed by the broker's reason.
                if (merit != Merit.Direct) Record.Add(merit, $"Conversion from {Naming.Format(type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)} to {Naming.Format(converted.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}. " + why);
                return converted;
            }
        }

        /// <summary>
        /// Runs in two stages on non-empty trees. Conversion happens only when the tree's item type
        /// is not one of the listed surface types. This test is on the tree's generic type, so a
        /// Tree&lt;object&gt; holding breps still goes through the Checker. Modification is skipped
        /// entirely when no flip or normalisation is set. An empty tree goes straight to the base
        /// class.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            ITree tree = intermediateResult.Tree();
            if (tree.ItemCount > 0)
            {
                // First, we check to see if the values are surfaces at all.
                if (!(tree is Tree<Sphere>) &&
                    !(tree is Tree<Tube>) &&
                    !(tree is Tree<Box>) &&
                    !(tree is Tree<PlaneSurface>) &&
                    !(tree is Tree<RevSurface>) &&
                    !(tree is Tree<NurbsSurface>) &&
                    !(tree is Tree<Surface>) &&
                    !(tree is Tree<Brep>) &&
                    !(tree is Tree<SubD>))
                {
                    // A Tree<Mesh> skips conversion only when meshes are accepted. Otherwise it is
                    // checked like any other non-surface tree.
                    if (!AcceptMeshes ||
                        tree is not Tree<Mesh>)
                    {
                        Checker checker = new Checker(AcceptMeshes);
                        // The solution's cancellation token is passed so long conversions can stop
                        // with the solution. The converted tree replaces the intermediate one
                        // before the messages are attached.
                        tree = tree.ConvertItems(checker.Convert, null, solution.Token);
                        intermediateResult.SetTree(tree);

                        foreach (string err in checker.Errors)
                            intermediateResult.AddMessage(Message.Error("Non-surface data", err));

                        intermediateResult.AddMessages(Messages.FromConversionRecord(checker.Record));
                    }
                }

                // Implement surface modifiers.
                if (!FlipSurfaces && NormaliseDomains == CurveParameter.NormalisationMethod.None) return base.ProcessResult(solution, intermediateResult);

                // Rebuilds the tree with flipped or reparameterised items. This runs after
                // conversion, so it also sees the converted surfaces, breps and SubDs.
                SurfaceModifier modifier = new SurfaceModifier(FlipSurfaces, NormaliseDomains);
                tree = tree.ConvertItems(modifier.Modify, null, solution.Token);
                intermediateResult.SetTree(tree);
            }

            return base.ProcessResult(solution, intermediateResult);
        }

        /// <summary>
        /// Returns null when Rhino is already inside a get operation or when the user cancels. The
        /// custom prompt is applied only when it is not blank. Sub-objects are allowed, so
        /// individual faces can be picked. The picker is disposed when the method returns.
        /// </summary>
        public static Tree<object>? PickSurfaces(bool allowMultiple, bool allowMeshes, string? prompt = null)
        {
            if (RhinoGet.InGet(RhinoDoc.ActiveDoc)) return null;
            using (SurfacePicker picker = new SurfacePicker(allowMultiple, allowMeshes))
            {
                picker.AllowSubObjects = true;
                if (!string.IsNullOrWhiteSpace(prompt)) picker.Prompt = prompt!;
                if (!picker.Get())
                    return null;
                return picker.ToTree();
            }
        }

        /// <summary>
        /// Returns an item only when the picked tree has exactly one leaf; any other result counts
        /// as no pick.
        /// </summary>
        protected override IPear? PickOneItem()
        {
            if (!Editor.BeginRhinoGetter(null)) return null;

            Tree<object>? tree = PickSurfaces(false, AcceptMeshes);
            if (tree != null && tree.LeafCount == 1) return tree.Pears[0];
            return null;
        }

        /// <summary>
        /// Returns null when the editor cannot begin a Rhino getter; otherwise multiple selection
        /// is allowed.
        /// </summary>
        protected override ITree? PickManyItems()
        {
            if (!Editor.BeginRhinoGetter(null)) return null;
            return PickSurfaces(true, AcceptMeshes);
        }

        #endregion

        #region Display

        /// <summary>
        /// The target U and V domains for one surface, computed before any copy is made so the
        /// original can be compared with them.
        /// </summary>
        private readonly struct SurfaceDomains
        {
            public readonly Interval UDomain;
            public readonly Interval VDomain;

            public SurfaceDomains(Interval u, Interval v)
            {
                UDomain = u;
                VDomain = v;
            }

            /// <summary>
            /// Both directions are compared with a tolerance of 1e-12. Any larger difference in
            /// either one makes the surface count as changed.
            /// </summary>
            public bool Differs(Surface surface)
            {
                if (surface.Domain(0).EpsilonEquals(UDomain, 1e-12)
                    && surface.Domain(1).EpsilonEquals(VDomain, 1e-12))
                    return false;

                return true;
            }

            /// <summary>
            /// Sets only the directions that differ, so a direction already matching the target is
            /// left untouched.
            /// </summary>
            public void Assign(Surface surface)
            {
                if (!surface.Domain(0).EpsilonEquals(UDomain, 1e-12))
                    surface.SetDomain(0, UDomain);

                if (!surface.Domain(1).EpsilonEquals(VDomain, 1e-12))
                    surface.SetDomain(1, VDomain);
            }
        }

        /// <summary>
        /// Applies the flip flag and domain method to single items. It is built once per
        /// ProcessResult call from the parameter's current settings.
        /// </summary>
        private sealed class SurfaceModifier
        {
            private readonly bool _flip;
            private readonly CurveParameter.NormalisationMethod _normal;

            public SurfaceModifier(bool flip, CurveParameter.NormalisationMethod normal)
            {
                _flip = flip;
                _normal = normal;
            }

            /// <summary>
            /// Edits are made on duplicates, so the incoming objects are left unchanged. Items that
            /// need no change are returned as they are. Solid or closed items are never flipped.
            /// Surfaces and breps get both flipping and domains. SubDs and meshes are only flipped.
            /// Spheres and boxes change only for the Unit and Length methods, when they become a
            /// revolution surface or a brep.
            /// </summary>
            public object? Modify(object? item)
            {
                if (item == null) return null;

                switch (item)
                {
                    // Existing geometry types with editing functionality.
                    case Surface srf:
                    {
                        bool flip = _flip && !srf.IsSolid;
                        var dom = ComputeDomains(srf);

                        if (flip || dom.Differs(srf))
                        {
                            srf = (Surface)srf.Duplicate();
                            // Reversing the U direction in place reverses the surface normal.
                            if (flip) srf.Reverse(0, true);
                            dom.Assign(srf);
                        }

                        return srf;
                    }

                    case Brep brp:
                        {
                            bool flip = _flip && !brp.IsSolid;
                            // Set when any face's domains differ, so one changed face is enough to
                            // duplicate the brep. The domains are computed on the original faces
                            // and applied by index to the duplicate's faces.
                            bool derp = false;
                            var doms = new SurfaceDomains[brp.Faces.Count];

                            for (int i = 0; i < brp.Faces.Count; i++)
                            {
                                doms[i] = ComputeDomains(brp.Faces[i]);
                                derp |= doms[i].Differs(brp.Faces[i]);
                            }

                            if (flip || derp)
                            {
                                brp = brp.DuplicateBrep();
                                if (flip) brp.Flip();

                                for (int i = 0; i < brp.Faces.Count; i++)
                                    doms[i].Assign(brp.Faces[i]);
                            }

                            return brp;
                        }

                    case SubD sub:
                        {
                            // SubDs ignore the domain setting; only the flip is applied.
                            if (_flip && !sub.IsSolid)
                            {
                                sub = (SubD)sub.Duplicate();
                                sub.Flip();
                            }

                            return sub;
                        }

                    // Types implicity converted to surfaces. These need to be handled with care.
                    case Sphere sph:
                    {
                        // Natural and None leave the sphere as a sphere, and flipping is never
                        // applied to it, so the break returns the original item.
                        if (_normal == CurveParameter.NormalisationMethod.Unit || _normal == CurveParameter.NormalisationMethod.Length)
                        {
                            var srf = sph.ToRevSurface();
                            var dom = ComputeDomains(srf);
                            dom.Assign(srf);

                            return srf;
                        }

                        break;
                    }

                    case Box box:
                    {
                        // Only unit or length domains turn a box into a brep. A box is solid, so
                        // flipping never applies, and the other domain modes leave it as a box.
                        if (_normal == CurveParameter.NormalisationMethod.Unit || _normal == CurveParameter.NormalisationMethod.Length)
                        {
                            var brp = box.ToBrep();

                            for (int i = 0; i < brp.Faces.Count; i++)
                            {
                                var dom = ComputeDomains(brp.Faces[i]);
                                dom.Assign(brp.Faces[i]);
                            }

                            return brp;
                        }

                        break;
                    }

                    case Tube tube:
                    {
                        // The brep conversion is shared between the flip and domain steps: ??=
                        // reuses the flipped brep instead of converting again. When neither step
                        // applies, the tube is returned unchanged.
                        bool flip = _flip && !tube.IsSolid;
                        Brep? brp = null;
                        if (flip)
                        {
                            brp = tube.ToBrep();
                            brp.Flip();
                        }

                        if (_normal == CurveParameter.NormalisationMethod.Unit || _normal == CurveParameter.NormalisationMethod.Length)
                        {
                            brp ??= tube.ToBrep();
                            for (int i = 0; i < brp.Faces.Count; i++)
                            {
                                var dom = ComputeDomains(brp.Faces[i]);
                                dom.Assign(brp.Faces[i]);
                            }
                        }

                        return brp ?? item;
                    }

                    case Mesh mesh:
                    {
                        if (_flip && !mesh.IsSolid)
                        {
                            mesh = mesh.DuplicateMesh();
                            // The three true arguments flip vertex normals, face normals and face
                            // orientation together.
                            mesh.Flip(true, true, true);
                        }

                        return mesh;
                    }

                    default:
                    {
                        // Types known only to a surface assistant support flipping only. Closed
                        // items and items without an assistant fall through unchanged, and a null
                        // result from FlipDirection also keeps the original.
                        var asst = TypeAssistantServer.FindSurfaceAssistantByType(item.GetType());
                        if (asst == null) break;
                        if (!_flip || asst.IsClosed(item)) break;
                        return asst.FlipDirection(item) ?? item;
                    }
                }

                return item;
            }

            /// <summary>
            /// Turns the method into target domains. Example: Length on a 20 by 5 surface gives
            /// [0,20] × [0,5]. Natural with 4 U spans and 2 V spans gives [0,4] × [0,2]. None, or a
            /// Length whose size query fails, returns the current domains, so Differs is false and
            /// nothing is copied unless a flip is needed.
            /// </summary>
            private SurfaceDomains ComputeDomains(Surface surface)
            {
                switch (_normal)
                {
                    case CurveParameter.NormalisationMethod.None:
                        return new SurfaceDomains(surface.Domain(0), surface.Domain(1));
                    case CurveParameter.NormalisationMethod.Unit:
                        return new SurfaceDomains(new Interval(0.0, 1.0), new Interval(0.0, 1.0));
                    case CurveParameter.NormalisationMethod.Length:
                        if (surface.GetSurfaceSize(out double width, out double height))
                            return new SurfaceDomains(new Interval(0.0, width), new Interval(0, height));
                        break;

                    case CurveParameter.NormalisationMethod.Natural:
                        return new SurfaceDomains(new Interval(0.0, surface.SpanCount(0)), new Interval(0, surface.SpanCount(1)));
                }

                return new SurfaceDomains(surface.Domain(0), surface.Domain(1));
            }
        }

        /// <summary>
        /// Determines whether this parameter can have its own display styles, or if it has to use those of other
        /// display-capable parameters.
        /// </summary>
        public override bool DisplayCapable => true;

        /// <summary>
        /// Draws each item by runtime type and skips null pears. Surface subtypes such as plane and
        /// NURBS surfaces fall under the Surface case. Bounding boxes are drawn as boxes. Other
        /// types are drawn through their type assistant when it supports drawing; otherwise an
        /// error is logged and the item is skipped.
        /// </summary>
        protected override void CreateDisplayFromTree(ITree tree, DisplayBag bag, CancellationToken token)
        {
            foreach (var pear in tree.AllPears)
            {
                if (pear == null) continue;
                switch (pear.Item)
                {
                    case Brep brep:
                        bag.AddBrep(Garden.Pear(brep, pear.Meta));
                        break;

                    case Box box:
                        bag.AddBox(Garden.Pear(box, pear.Meta));
                        break;

                    case Sphere sphere:
                        bag.AddSphere(Garden.Pear(sphere, pear.Meta));
                        break;

                    case Tube tube:
                        bag.AddTube(Garden.Pear(tube, pear.Meta));
                        break;

                    case Surface surface:
                        bag.AddSurface(Garden.Pear(surface, pear.Meta));
                        break;

                    case SubD subd:
                        bag.AddSubD(Garden.Pear(subd, pear.Meta));
                        break;

                    // "Outline" types
                    case BoundingBox bounds:
                        bag.AddBox(Garden.Pear(new Box(bounds), pear.Meta));
                        break;

                    case Mesh mesh:
                        bag.AddMesh(Garden.Pear(mesh, pear.Meta), true);
                        break;

                    default:
                        ITypeAssistant? asst = TypeAssistantServer.FindByType(pear.Type);
                        if (asst != null && asst.ZupportsDraw)
                            asst.Draw(pear, bag);
                        else
                            Logger.Add(Diagnostics.Level.Error, $"Unrecognised type in Surface parameter: {pear.Type}");
                        break;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Maps the legacy surface parameter onto a default SurfaceParameter.
    /// </summary>
    public sealed class SurfaceParameterMigrator : IMigrateParameter
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("deaf8653-5528-4286-807c-3de8b8dad781"); // GH1 ID for "Surface"

        /// <summary>
        /// Returns a fresh default instance; nothing is read from the wrapper.
        /// </summary>
        IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new SurfaceParameter();
    }

    /// <summary>
    /// Legacy brep parameters also become SurfaceParameter, since this parameter holds breps as
    /// well.
    /// </summary>
    public sealed class BrepParameterMigrator : IMigrateParameter
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da"); // GH1 ID for "Brep"
        IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new SurfaceParameter();
    }

    /// <summary>
    /// Legacy SubD parameters map the same way, since SubDs are among the types this parameter
    /// keeps without conversion.
    /// </summary>
    public sealed class SubDParameterMigrator : IMigrateParameter
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("89cd1a12-0007-4581-99ba-66578665e610"); // GH1 ID for "SubD"
        IDocumentObject IMigrateParameter.Migrate(Interop.IGH_Param wrapper) => new SurfaceParameter();
    }
}
