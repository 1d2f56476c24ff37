/*
 * Defines the curve parameter, which forces its data into curve types and can then flip curve
 * directions and reparameterise domains before passing the result on. ProcessResult drives this: a
 * Checker converts foreign items into curve values and reports failures and lossy conversions,
 * then a CurveModifier applies the chosen NormalisationMethod and flip to each item. The two
 * settings are edited through toggles in the input panel, shown as modifier icons, stored by Store
 * and read back by the reader constructor. Static helpers let users pick curves in Rhino and turn
 * items into Rhino curves for preview drawing.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Text;
using System.Threading;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;


namespace Grasshopper2.Parameters.Standard
{
    [IoId("00000000-46A2-4908-8575-16ECFA63D203")]
    [Author("JaneDoe")]
    public class CurveParameter : BakeAwareParameter
    {
        public CurveParameter()
            : base(new Nomen
                   (
                       "Curve",
                       "Curve. This parameter supports all curve types, including lines, arcs, polylines, rectangles and NURBS curves.",
                       "Params", "Geometric",
                       3, Rank.Normal)) { }

        public CurveParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access) { }

        public CurveParameter(string name, string userName, string info,
                              Access access = Access.Tree)
            : base(name, userName, info, access) { }

        #region I/O

        /// <summary>
        /// Both settings are reset first, so files that lack either item load as no normalisation
        /// and no flip.
        /// </summary>
        public CurveParameter(IReader reader) : base(reader)
        {
            NormaliseDomains = NormalisationMethod.None;

            var normalise = reader.FindItem("NormaliseDomains");
            if (normalise is not null)
            {
                // Accepts two stored forms: a Boolean maps true to 1 (Unit) and false to 0 (None),
                // while an Int32 is cast straight to the enum. Any other stored type leaves None
                // in place.
                if (normalise.Type == GrasshopperIO.DataBase.DataType.Boolean) NormaliseDomains = (NormalisationMethod) (normalise.GetBoolean ? 1 : 0);
                else
                if (normalise.Type == GrasshopperIO.DataBase.DataType.Integer32) NormaliseDomains = (NormalisationMethod) normalise.GetInteger32;
            }

            FlipCurves = false;
            if (reader.HasItem("FlipCurves")) FlipCurves = reader.Boolean("FlipCurves");
        }
        /// <summary>
        /// Always writes the normalisation as an Int32, so a reloaded file takes the integer branch
        /// of the reader constructor. The two own fields go in before the base data.
        /// </summary>
        public override void Store(IWriter writer)
        {
            writer.Integer32("NormaliseDomains", (int) NormaliseDomains);
            writer.Boolean("FlipCurves", FlipCurves);
            base.Store(writer);
        }

        #endregion

        #region Icons

        protected override IIcon IconInternal => StandardIcons.Parameters.Curve;

        /// <summary>
        /// Builds one bar with three normalisation toggles, a spacer and a flip toggle. The three
        /// normalisation toggles all edit the single NormaliseDomains property, so turning one on
        /// replaces whichever method was set before.
        /// </summary>
        protected override void AppendCustomModifiers(InputPanel panel)
        {
            using (panel.BeginCategory("Modifiers"))
            {
                var bar = new Bar();
                // Hides category labels on the bar.
                bar.Style = bar.Style.WithoutCategories();

                var flip   = StandardIcons.ModifierFlipCurve();
                var unit   = StandardIcons.ModifierNormalDomain();
                var length = StandardIcons.ModifierLengthDomain();
                var non    = StandardIcons.ModifierNaturalDomain();

                // Every callback follows the same pattern: return if nothing would change, add an
                // undo record, set the property, expire this parameter and restart the document
                // solution.
                var unitDomains = bar.AddRadioToggle
                (
                    unit,
                    "Reparameterise.Reparameterise.Normalise//Reparameterise all curves to have unit domains.",
                    NormaliseDomains == NormalisationMethod.Unit,
                    callback: arg =>
                    {
                        if (arg)
                        {
                            // Re-enabling the method that is already active returns at once, so no
                            // empty undo record is added and no new solution is started.
                            if (NormaliseDomains == NormalisationMethod.Unit) return;
                            // The undo record is created before the assignment, while the property
                            // still holds the value that undo must bring back.
                            AddUndoRecord(new VerbNoun("Enable", "Normalisation"),
                                          new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                            NormaliseDomains = NormalisationMethod.Unit;

                        }
                        else
                        {
                            // Switching this toggle off only clears the setting when it is the
                            // active method; if another method has since been chosen, the callback
                            // leaves it alone.
                            if (NormaliseDomains != NormalisationMethod.Unit) return;
                            AddUndoRecord(new VerbNoun("Disable", "Normalisation"),
                                          new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                            NormaliseDomains = NormalisationMethod.None;
                        }
                        // Expire marks the data stale, and Start recomputes it; when the parameter
                        // has no document, the null-conditional call skips the restart.
                        Expire();
                        Document?.Solution.Start();
                    });

                // Same pattern as the unit toggle, but for NormalisationMethod.Length, which gives
                // domains running from 0 to the curve length.
                var lengthDomains = bar.AddRadioToggle
                (
                    length,
                    "Reparameterise.Reparameterise.Length//Reparameterise all curves to have domains from [0.0 to Length].",
                    NormaliseDomains == NormalisationMethod.Length,
                      callback: arg =>
                      {
                          if (arg)
                          {
                              if (NormaliseDomains == NormalisationMethod.Length) return;
                              AddUndoRecord(new VerbNoun("Enable", "Length Parameterisation"),
                                            new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                              NormaliseDomains = NormalisationMethod.Length;

                          }
                          else
                          {
                              if (NormaliseDomains != NormalisationMethod.Length) return;
                              AddUndoRecord(new VerbNoun("Disable", "Length Parameterisation"),
                                            new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                              NormaliseDomains = NormalisationMethod.None;
                          }
                          Expire();
                          Document?.Solution.Start();
                      });

                // Same pattern again for NormalisationMethod.Natural. In CurveModifier this method
                // only affects items that are Rhino Curve objects.
                var braked = bar.AddRadioToggle
                (
                    non,
                    "Reparameterise.Reparameterise.Natural//Reparameterise all curves to have natural domains.",
                    NormaliseDomains == NormalisationMethod.Natural,
                    callback: arg =>
                    {
                        if (arg)
                        {
                            if (NormaliseDomains == NormalisationMethod.Natural) return;
                            AddUndoRecord(new VerbNoun("Enable", "Natural Domains"),
                                          new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                            NormaliseDomains = NormalisationMethod.Natural;

                        }
                        else
                        {
                            if (NormaliseDomains != NormalisationMethod.Natural) return;
                            AddUndoRecord(new VerbNoun("Disable", "Natural Domains"),
                                          new PropertyAction(this, nameof(NormaliseDomains), Effects.ExpireSolution));
                            NormaliseDomains = NormalisationMethod.None;
                        }
                        Expire();
                        Document?.Solution.Start();
                    });
                bar.AddSpacer();
                // The flip toggle is independent of the normalisation toggles; its callback
                // compares the new state directly with FlipCurves.
                var fliped = bar.AddRadioToggle
                (
                    flip,
                    "Flip.Flip.Flip//Flip the direction of all curves in this parameter.",
                    FlipCurves,
                    arg =>
                    {
                        if (FlipCurves == arg) return;
                        AddUndoRecord(new VerbNoun("Toggle", "Flip Curves"),
                                      new PropertyAction(this, nameof(FlipCurves), Effects.ExpireSolution));
                        FlipCurves = arg;
                        Expire();
                        Document?.Solution.Start();
                    }
                );

                // The toggles get different shades of blue, so each active modifier can be told
                // apart.
                fliped.OnColour = OpenColor.Blue7;

                unitDomains.OnColour = OpenColor.Blue6;
                lengthDomains.OnColour = OpenColor.Blue5;
                braked.OnColour = OpenColor.Blue4;
                // All four toggles are marked Optional.
                fliped.Optional = true;
                unitDomains.Optional = true;
                lengthDomains.Optional = true;
                braked.Optional = true;

                panel.Add(new BarControl(bar));
            }
        }

        /// <summary>
        /// Read by ProcessResult on every solution and persisted as an integer; changes made
        /// through the UI go through the undo-recording callbacks above.
        /// </summary>
        public NormalisationMethod NormaliseDomains { get; set; }
        public bool FlipCurves { get; set; }

        /// <summary>
        /// Adds at most one normalisation icon (None adds nothing) and then a flip icon if flipping
        /// is on, so the parameter shows which modifiers are active.
        /// </summary>
        protected override ModifierIcons AppendModifierIcons(ModifierIcons icons)
        {
            switch (NormaliseDomains)
            {
                case NormalisationMethod.Unit:
                    icons = icons.Append(StandardIcons.ModifierNormalDomain(), "Unit Domain", "Curve domains are normalised to have unit length.");
                    break;
                case NormalisationMethod.Length:

                    icons = icons.Append(StandardIcons.ModifierLengthDomain(), "Length Domain", "Curve domains are reparameterised to the curve length.");
                    break;
                case NormalisationMethod.Natural:

                    icons = icons.Append(StandardIcons.ModifierNaturalDomain(), "Natural Domain", "Curves are reverted to their natural parameterisation.");
                    break;
            }

            if (FlipCurves)
            {
                icons = icons.Append(StandardIcons.ModifierFlipCurve(), "Flip Curves", "Curve directions are flipped in this parameter.");
            }

            return icons;
        }

        #endregion

        #region Solution

        /// <summary>
        /// This parameter supplies no weak type assistant.
        /// </summary>
        public override ITypeAssistant TypeAssistantWeak => null;

        /// <summary>
        /// Runs only when the tree holds at least one item. Trees already typed as a known curve
        /// kind, or as any Curve subtype, skip conversion. Other trees are converted item by item,
        /// and modifiers then run on the result before the base processing.
        /// </summary>
        protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
        {
            var tree = intermediateResult.Tree();
            if (tree.ItemCount > 0)
            {
                //Make sure all the data is retained as subtypes of Curve
                if (tree is not Tree<Line>      &&
                    tree is not Tree<Polyline>  &&
                    tree is not Tree<Arc>       &&
                    tree is not Tree<Circle>    &&
                    tree is not Tree<Rectangle3d>     &&
                    tree is not Tree<Triangle>  &&
                    tree is not Tree<Curve>     &&
                    tree is not Tree<NurbsCurve> &&
                    !typeof(Curve).IsAssignableFrom(tree.Type))
                {
                    // Conversion and modification both use solution.Token, so a cancelled solution
                    // can stop them partway.
                    var checker = new Checker();
                    tree = tree.ConvertItems(checker.Convert, null, solution.Token);
                    intermediateResult.SetTree(tree);

                    // The message wording depends on the failure count: zero adds nothing, one
                    // uses a singular sentence, and for example 3 becomes a message starting with
                    // the English numeral for three.
                    switch (checker.FailedConversionCount)
                    {
                        case 0: break;
                        case 1:
                            intermediateResult.AddMessage(Message.Error("Non-curve data", "One value was not a kind of curve and has been set to null."));
                            break;
                        default:
                            intermediateResult.AddMessage(Message.Error("Non-curve data", checker.FailedConversionCount.ToEnglishNumeral() + " values were not kinds of curve and have all been set to null."));
                            break;
                    }

                    // Lossy conversions that did not fail are reported separately from the
                    // Checker's record.
                    intermediateResult.AddMessages(Messages.FromConversionRecord(checker.Record));
                }

                // Modification is skipped when neither setting is active, so unmodified trees keep
                // their item instances.
                if (NormaliseDomains != NormalisationMethod.None || FlipCurves)
                {
                    var modifier = new CurveModifier(FlipCurves, NormaliseDomains);
                    tree = tree.ConvertItems(modifier.Modify, null, solution.Token);
                    intermediateResult.SetTree(tree);
                }
            }

            return base.ProcessResult(solution, intermediateResult);
        }

        #endregion

        #region Pickers

        /// <summary>
        /// Returns null without prompting if Rhino is already running a get on the active document,
        /// or if the user cancels. The prompt is only replaced when it has visible text.
        /// </summary>
        public static Tree<object> PickCurves(bool allowMultiple, string prompt = null, CurvePickerTypes types = CurvePickerTypes.All)
        {
            if  (RhinoGet.InGet(RhinoDoc.ActiveDoc))
                return null;

            using (var picker = new CurvePicker(allowMultiple, types))
            {
                if (!string.IsNullOrWhiteSpace(prompt)) picker.Prompt = prompt;
                if (!picker.Get()) return null;
                return picker.ToTree();
            }
        }

        /// <summary>
        /// Picks a single curve; the result is used only when the picked tree has a LeafCount of
        /// one, and then its first pear is returned.
        /// </summary>
        protected override IPear PickOneItem()
        {
            // If the editor cannot begin a Rhino getter, nothing is picked.
            if  (!Editor.BeginRhinoGetter())
                return null;

            var tree = PickCurves(false);
            if (tree is not null && tree.LeafCount == 1)
                return tree.Pears[0];
            
            return null;
        }
        /// <summary>
        /// Picks any number of curves and returns the picker's tree as is, or null on cancel or
        /// when a get is already running.
        /// </summary>
        protected override ITree PickManyItems()
        {
            if (!Editor.BeginRhinoGetter())
                return null;

            return PickCurves(true);
        }
        public override bool DisplayCapable => true;

        /// <summary>
        /// Turns every non-null item into a Rhino curve for the preview bag, trying three routes in
        /// order: direct cast or conversion, drawing through a type assistant that supports
        /// drawing, and conversion through a curve assistant. Items that fit none of these routes
        /// are skipped.
        /// </summary>
        protected override void CreateDisplayFromTree(ITree tree, DisplayBag bag, CancellationToken token)
        {
            // The array is sized for the largest possible count and filled through count, so
            // skipped and self-drawn items leave no gaps.
            var pears = new Pear<Curve>[tree.ItemCount];
            var count = 0;

            foreach (var pear in tree.AllPears)
            {
                if (pear is null) continue;

                if (CastOrConvert(pear.Item, out var rhinoCurve))
                {
                    pears[count++] = Garden.Pear(rhinoCurve, pear.Meta);
                    continue;
                }

                // Items drawn by their type assistant go into the bag directly and are not added
                // to the curve array.
                var type = TypeAssistantServer.FindByType(pear.Type);
                if (type is not null && type.ZupportsDraw)
                {
                    type.Draw(pear, bag);    
                    continue;
                }

                var curve = TypeAssistantServer.FindCurveAssistantByType(pear.Type);
                if (curve is null) continue;

                rhinoCurve = curve.ConvertToRhinoCurve(pear.Item);
                if (rhinoCurve is not null) pears[count++] = Garden.Pear(rhinoCurve, pear.Meta);
            }

            // Trims the unused tail; for example, 10 items with 2 skipped leave an array of length
            // 8.
            Array.Resize(ref pears, count);
                              
            bag.AddCurves(pears);
        }

        #endregion

        /// <summary>
        /// Maps each curve kind that CurveBroker recognises to a Rhino Curve: lines to LineCurve,
        /// triangles, rectangles and polylines to PolylineCurve, and circles and arcs to ArcCurve.
        /// Rhino curves pass through as they are. Any other result returns false with curve set to
        /// null.
        /// </summary>
        internal static bool CastOrConvert(object data, out Curve curve)
        {
            curve = null;

            switch (CurveBroker.CastOrConvert(data, out Line line, out Triangle tri, out Rectangle3d rec, out Polyline poly, out Circle circ, out Arc arc, out Curve rhinoCurve))
            {
                case CurveType.Line:      curve = new LineCurve(line); return true;
                case CurveType.Triangle:  curve = tri.ToPolyline().ToPolylineCurve(); return true;
                case CurveType.Rectangle: curve = rec.ToPolyline().ToPolylineCurve(); return true;
                case CurveType.Polyline:  curve = poly.ToPolylineCurve(); return true;
                case CurveType.Circle:    curve = new ArcCurve(circ); return true;
                case CurveType.Arc:       curve = new ArcCurve(arc); return true;
                case CurveType.Curve:     curve = rhinoCurve; return true;
            }

            return false;
        }

        /// <summary>
        /// Used once per ProcessResult call. It counts failed conversions and collects non-direct
        /// conversion notes, which ProcessResult reads after ConvertItems finishes.
        /// </summary>
        private sealed class Checker
        {
            public int FailedConversionCount;

            public object Convert(object item)
            {
                var type = item.GetType();

                // Items of a type that has a curve assistant are kept as they are without
                // conversion.
                var curveAsst = TypeAssistantServer.FindCurveAssistantByType(type);
                if (curveAsst is not null) return item;

                // Otherwise CurveBroker picks a curve kind; the matching out value becomes the
                // replacement item, and an unrecognised kind counts as a failure and becomes null.
                var cc = CurveBroker.CastOrConvert(item, out Line l, out Triangle t, out Rectangle3d r, out Polyline p, out Circle c, out Arc a, out Curve crv, out var merit, out var description);

                object casted;
                switch (cc)
                {
                    case CurveType.Line: casted = l; break;
                    case CurveType.Polyline: casted = p; break;
                    case CurveType.Triangle: casted = t; break;
                    case CurveType.Rectangle: casted = r; break;
                    case CurveType.Circle: casted = c; break;
                    case CurveType.Arc: casted = a; break;
                    case CurveType.Curve: casted = crv; break;
                    default:
                        FailedConversionCount++;
                        return null;
                }
                
                // Only conversions whose merit is not Direct are recorded, with a sentence naming
                // the source and target types plus the broker's description.
                if (merit != Merit.Direct)
                {
                    Record.Add(merit, $"Conversion from {type.Format(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)} to {casted.GetType().Format(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}. {description}");
                }

                return casted;
            }
            public readonly ConversionRecord Record = new ConversionRecord();
        }

        /// <summary>
        /// Holds one flip flag and one normalisation method and applies them to each item passed
        /// through ConvertItems.
        /// </summary>
        private sealed class CurveModifier
        {
            private readonly bool               _flip;
            private          NormalisationMethod _normal;

            public CurveModifier(bool flip, NormalisationMethod normal)
            {
                _flip = flip;
                _normal = normal;
            }

            /// <summary>
            /// Handles each curve kind separately, so the result type depends on both the input and
            /// the method. Null stays null, and an input that needs no change is returned as is.
            /// </summary>
            public object Modify(object item)
            {
                if (item is null) return null;

                // Line is a value type, so Flip changes only the local copy. Only Length
                // normalisation turns the line into a LineCurve, with domain [0, length]; for the
                // other methods the Line value itself is returned.
                if (item is Line line)
                {
                    var curve = line;

                    if (_flip) curve.Flip();

                    if (_normal == NormalisationMethod.Length)
                    {
                        return new LineCurve(curve) { Domain = new Interval(0, curve.Length) };
                    }

                    return curve;
                }

                if (item is Polyline pline)
                {
                    var curve = pline;

                    if (_flip)
                    {
                        // The polyline is duplicated before Reverse, so reversing does not alter
                        // the incoming item. Unit and Length give a PolylineCurve, while Natural
                        // and None return the polyline.
                        curve = curve.Duplicate();
                        curve.Reverse();
                    }

                    switch (_normal)
                    {
                        case NormalisationMethod.Unit:
                            return new PolylineCurve(curve) { Domain = new Interval(0, 1) };
                        case NormalisationMethod.Length:
                            return new PolylineCurve(curve) { Domain = new Interval(0, curve.Length) };
                    }

                    return curve;
                }

                // Arc is a value type, so reversing the copy leaves the input unchanged. Length
                // uses the arc length, for example an arc of radius 2 spanning pi radians gets the
                // domain [0, 2pi].
                if (item is Arc arc)
                {
                    var curve = arc;
                    if (_flip) curve.Reverse();
                   
                    switch (_normal)
                    {
                        case NormalisationMethod.Unit:
                            return new ArcCurve(curve){Domain = new Interval(0, 1)};
                        case NormalisationMethod.Length:
                            return new ArcCurve(curve){Domain = new Interval(0, curve.Length)};
                    }

                    return curve;
                }

                // Circles are handled like arcs, but the Length domain comes from the
                // circumference, so a radius-1 circle gets [0, 2pi].
                if (item is Circle circ)
                {
                    var curve = circ;
                    if (_flip) curve.Reverse();
                   
                    switch (_normal)
                    {
                        case NormalisationMethod.Unit:
                            return new ArcCurve(curve){Domain = new Interval(0, 1)};
                        case NormalisationMethod.Length:
                            return new ArcCurve(curve){Domain = new Interval(0, curve.Circumference)};
                    }

                    return curve;
                }

                if (item is Rectangle3d rec)
                {
                    var curve = rec;
                    if (_flip)
                    {
                        // Swapping the plane axes together with the X and Y sizes gives the same
                        // corners in reverse order. With origin O, width w along X and height h
                        // along Y, the corners run O, O+hY, O+hY+wX, O+wX instead of O, O+wX,
                        // O+wX+hY, O+hY.
                        var pl = curve.Plane;
                        pl = new Plane(pl.Origin, pl.YAxis, pl.XAxis);
                        curve = new Rectangle3d(pl, curve.Y, curve.X);
                    }

                    switch (_normal)
                    {
                        case NormalisationMethod.Unit:
                            return new PolylineCurve(curve.ToPolyline()) { Domain = new Interval(0, 1) };
                        case NormalisationMethod.Length:
                            // The Length domain for a rectangle uses its circumference, so a 2 by
                            // 3 rectangle gets [0, 10].
                            return new PolylineCurve(curve.ToPolyline()) { Domain = new Interval(0, curve.Circumference) };
                    }

                    return curve;
                }

                if (item is Triangle tri)
                {
                    var curve = tri;
                    if (_flip)
                    {
                        // Keeping A first and swapping B and C reverses the direction of travel
                        // while starting at the same corner.
                        curve = new Triangle(curve.A, curve.C, curve.B);
                    }

                    switch (_normal)
                    {
                        case NormalisationMethod.Unit:
                            return new PolylineCurve(curve.ToPolyline()) { Domain = new Interval(0, 1) };
                        case NormalisationMethod.Length:
                            return new PolylineCurve(curve.ToPolyline()) { Domain = new Interval(0, curve.Perimeter) };
                    }

                    return curve;
                }

                if (item is Curve rcrv)
                {
                    var duplicated = false;
                    var curve = rcrv;
                    // The curve is duplicated before Reverse, so the incoming curve instance is
                    // not reversed in place.
                    if (_flip)
                    {
                        curve = curve.DuplicateCurve();
                        curve.Reverse();
                        duplicated = true;
                    }

                    var domain = curve.Domain;

                    switch (_normal)
                    {
                        case NormalisationMethod.Unit:   domain = new Interval(0, 1);   break;
                        case NormalisationMethod.Length: domain = new Interval(0, curve.GetLength()); break;
                        // Natural gives one parameter unit per span, so a curve with 4 spans gets
                        // the domain [0, 4].
                        case NormalisationMethod.Natural: domain = new Interval(0, curve.SpanCount); break;
                    }

                    // The domain is only replaced if its ends move by more than 1e-8 in total. For
                    // example, [2, 5] normalised to [0, 1] differs by 2 + 4 = 6, so it is
                    // replaced; an unflipped curve is then duplicated first so the input stays
                    // unchanged.
                    if (Math.Abs(domain.T0 - curve.Domain.T0) + Math.Abs(domain.T1 - curve.Domain.T1) > 1e-8)
                    {
                        if (!duplicated) curve = curve.DuplicateCurve();
                        curve.Domain = domain;
                    }

                    return curve;
                }

                // Any other item is converted to a Rhino curve and modified by recursion. If
                // conversion returns null, Modify returns null, and the original item is passed
                // through unchanged.
                var converted = CurveBroker.ToRhinoCurve(item);
                return Modify(converted) ?? item;
            }
        }


        /// <summary>
        /// The numeric values are persisted by Store, and the Boolean read path relies on None
        /// being 0 and Unit being 1, so reordering these members would change how stored files
        /// load.
        /// </summary>
        public enum NormalisationMethod
        {
            None,
            Unit,
            Length,
            Natural
        }
    }

    /// <summary>
    /// Maps the object whose Grasshopper1Id matches this GUID to a new CurveParameter with default
    /// settings; nothing is read from the wrapper.
    /// </summary>
    public sealed class CurveParameterMigrator : IMigrateParameter
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
        IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper) => new CurveParameter();
    }
}
