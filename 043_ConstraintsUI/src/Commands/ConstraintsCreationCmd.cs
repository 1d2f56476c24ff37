/*
 * Base class for Rhino commands that add constraints to sketches. RunCommand sets up per-run
 * state, which is a GetCurveSegment picker and the document, then calls the subclass's Run.
 * Afterwards it clears that state and the feedback geometry. The picking helpers first try the
 * current preselection through ProcessPreselect and otherwise prompt interactively, pushing picked
 * geometry into feedback lists that DrawFeedback renders. AddConstraint finds or creates the
 * target sketch, test-solves dimension constraints at values 10% above and below the requested
 * one, then solves the real set and commits only on success. The instance helpers depend on gcs
 * and docContext, which are set only while Run executes.
 */
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.ConstraintsSDK.Solver;
using KangarooSolver;
using KangarooSolver.Goals;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConstraintsUI.Commands
{
	public abstract class ConstraintsCreationCmd : Command
	{
		/// <summary>
		/// Picker created fresh for each run from the run's document and reset to null afterwards;
		/// several helpers return false when it is null.
		/// </summary>
		GetCurveSegment gcs = null;
		internal GetCurveSegment GetCurveSegment => gcs;
		/// <summary>
		/// Document of the current run, null outside RunCommand; helpers that check it return false
		/// or Failure when it is missing.
		/// </summary>
		RhinoDoc docContext = null;

		/// <summary>
		/// Feedback geometry accumulated by the AddFeedbackDraw overloads, rendered by DrawFeedback
		/// and emptied by ClearDraw.
		/// </summary>
		List<Curve> feedbackCurves = new List<Curve>();
		List<Point3d> feedbackPoints = new List<Point3d>();
		/// <summary>
		/// When non-null, DrawFeedback draws its three axes; ClearDraw resets it to null.
		/// </summary>
		ConstructionPlane cplane = null;


		/// <summary>
		/// Sets gcs and docContext before Run so the helpers can work, then clears them, the
		/// feedback lists and the views whatever Run returned or threw.
		/// </summary>
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			gcs = new GetCurveSegment(doc);
			docContext = doc;

			// Starts as Failure so an exception thrown from Run, which the empty catch swallows,
			// still reports Failure.
			var rc = Result.Failure;
			try
			{
				rc = Run(doc, mode);
			}
			catch (Exception)
			{ }


			// Clearing here means a later run never sees this run's picker, document or leftover
			// feedback geometry.
			gcs = null;
			docContext = null;
			ClearDraw();

			doc.Views.Redraw();

			return rc;
		}
		protected abstract Result Run(RhinoDoc doc, RunMode mode);

		/// <summary>
		/// Prompts for an object accepted by SketchPlaneGeometryFilter and wraps it in a
		/// SketchPlaneObject built from the document and object runtime serial numbers; setId is
		/// that sketch's constraints Id. Choosing the NewSketch option or cancelling does not yield
		/// GetResult.Object, so the method returns false with Guid.Empty.
		/// </summary>
		public static bool GetConstraintsSet(RhinoDoc doc, out System.Guid setId, bool showNewSketchOption = true)
		{
			var go = new GetObject();
			go.SetCommandPrompt("Select sketch to add constraint to");
			// AnyObject lets every type through the type filter, so the custom filter alone
			// decides which objects are pickable.
			go.GeometryFilter = ObjectType.AnyObject;
			go.SetCustomGeometryFilter(SketchPlaneGeometryFilter);
			if (showNewSketchOption)
			{
				go.AddOption(Rhino.UI.LOC.CON("NewSketch"));
			}
			if (go.Get() == GetResult.Object)
			{
				var c = new SketchPlaneObject(doc.RuntimeSerialNumber, go.Object(0).RuntimeSerialNumber);
				setId = c.SketchConstraints.Id;
				return true;
			}
			else
			{
				setId = System.Guid.Empty;
				return false;
			}
		}

		/// <summary>
		/// Arcs and lines are wrapped in curves so DrawFeedback can draw every kind from the single
		/// curve list.
		/// </summary>
		public void AddFeedbackDraw(Arc arc)
		{
			feedbackCurves.Add(new ArcCurve(arc));
		}
		public void AddFeedbackDraw(Line line)
		{
			feedbackCurves.Add(new LineCurve(line));
		}
		public void AddFeedbackDraw(Curve curve)
		{
			feedbackCurves.Add(curve);
		}
		public void AddFeedbackDraw(Point3d point)
		{
			feedbackPoints.Add(point);
		}
		public void ClearDraw()
		{
			feedbackCurves.Clear();
			feedbackPoints.Clear();
			cplane = null;
		}
		/// <summary>
		/// Curves are drawn in the selected-object colour at thickness 4 and points at size 6; the
		/// cplane axes use the grid axis colours.
		/// </summary>
		public void DrawFeedback(DisplayPipeline pipe)
		{
			var selectedColor = Rhino.ApplicationSettings.AppearanceSettings.SelectedObjectColor;
			foreach (var curve in feedbackCurves)
			{
				pipe.DrawCurve(curve, selectedColor, 4);
			}

			foreach (var point in feedbackPoints)
			{
				pipe.DrawPoint(point, PointStyle.Simple, 6, selectedColor);
			}

			if (cplane != null)
			{
				var xAxisColor = Rhino.ApplicationSettings.AppearanceSettings.GridXAxisLineColor;
				var yAxisColor = Rhino.ApplicationSettings.AppearanceSettings.GridYAxisLineColor;
				var zAxisColor = Rhino.ApplicationSettings.AppearanceSettings.GridZAxisLineColor;
				pipe.DrawDirectionArrow(cplane.Plane.Origin, cplane.Plane.XAxis, xAxisColor);
				pipe.DrawDirectionArrow(cplane.Plane.Origin, cplane.Plane.YAxis, yAxisColor);
				pipe.DrawDirectionArrow(cplane.Plane.Origin, cplane.Plane.ZAxis, zAxisColor);
			}
		}

		/// <summary>
		/// Ignores the geometry and component index and accepts an object only when
		/// IsSketchPlaneObject says it is a sketch plane.
		/// </summary>
		private static bool SketchPlaneGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex)
		{
			return SketchPlaneObject.IsSketchPlaneObject(rhObject);
		}

		/// <summary>
		/// First tries to fit a plane around the given curves; when they are not all planar and
		/// coplanar, or none resolve to curves, it asks the user for a rectangle instead. The
		/// returned SketchPlaneObject is new and not committed here; AddConstraint commits it after
		/// a successful solve. A cancelled rectangle prompt returns that result with obj still
		/// null.
		/// </summary>
		internal Result CreateNewSketch(System.Guid[] objectIds, out SketchPlaneObject obj)
		{
			obj = null;
			if(docContext == null)
			{
				return Result.Failure;
			}

			if (TryGetPlaneForObjects(docContext, objectIds, out var surface))
			{
				obj = new SketchPlaneObject();
				obj.SetSketchPlane(surface);
				return Result.Success;
			}

			var rc = RhinoGet.GetRectangle(out Point3d[] pts);
			if (rc != Result.Success)
			{
				return rc;
			}

			// Returns null when the rectangle prompt gave anything other than four corners; the
			// plane output is not used.
			var planeSurface = CreateSketchPlane(pts, out var plane);

			obj = new SketchPlaneObject();
			obj.SetSketchPlane(planeSurface);
			return Result.Success;
		}

		/// <summary>
		/// Builds the surface from the first corner, with width |p0p1|, height |p0p3| and normal
		/// p0p1 × p0p3. Example: corners (0,0,0), (4,0,0), (4,2,0), (0,2,0) give xsize 4, ysize 2,
		/// normal (0,0,8), and intervals [0,4] and [0,2].
		/// </summary>
		private PlaneSurface CreateSketchPlane(Point3d[] pts, out Plane plane)
		{
			if (pts.Length == 4)
			{
				var xsize = pts[0].DistanceTo(pts[1]);
				var ysize = pts[0].DistanceTo(pts[3]);
				plane = new Plane(pts[0], Vector3d.CrossProduct(pts[1] - pts[0], pts[3] - pts[0]));
				var xInterval = new Interval(0, xsize);
				var yInterval = new Interval(0, ysize);
				return new PlaneSurface(plane, xInterval, yInterval);
			}
			else
			{
				plane = Plane.Unset;
				return null;
			}
		}

		/// <summary>
		/// Collects the distinct constraint-set Ids of sketches owning any object the constraint
		/// refers to. Exactly one Id selects that sketch. With none, it creates a new sketch when
		/// the document has no sketches, and otherwise asks the user to pick a sketch or choose
		/// NewSketch. With two or more it reports the split and fails. Example: two lines in sketch
		/// A give {A}; a line in A and one in B give two Ids and false.
		/// </summary>
		internal bool TryGetSetForNewConstraint(Constraint constraint, out SketchPlaneObject obj)
		{
			obj = null;
			if (docContext == null)
			{
				return false;
			}

			var sketchGuids = new HashSet<System.Guid>();
			var ids = constraint.AssociatedIdentifiers;
			foreach (var id in ids)
			{
				var sk = SketchPlaneObject.FindSketchPlaneObjectForConstrainedObject(docContext, id.ObjectId);
				if (sk != null)
				{
					sketchGuids.Add(sk.SketchConstraints.Id);
				}
			}

			if (sketchGuids.Count == 1)
			{
				// The HashSet holds exactly one Id here, so Single cannot throw.
				obj = SketchPlaneObject.FindSketchPlaneObjectForConstraints(docContext, sketchGuids.Single());
				return true;
			}

			if (sketchGuids.Count == 0)
			{
				if (SketchPlaneObject.FindAllSketchPlaneObjects(docContext).Length == 0)
				{
					var objs = ids.Select(x => x.ObjectId).ToArray();
					return CreateNewSketch(objs, out obj) == Result.Success;
				}

				docContext.Objects.UnselectAll();
				var go = new GetObject();
				go.SetCommandPrompt("Select sketch to add constraint to");
				go.GeometryFilter = ObjectType.AnyObject;
				go.SetCustomGeometryFilter(SketchPlaneGeometryFilter);
				go.AddOption(Rhino.UI.LOC.CON("NewSketch"));
				var rc = go.Get();
				if(rc == GetResult.Object)
				{
					obj = new SketchPlaneObject(docContext.RuntimeSerialNumber, go.Object(0).RuntimeSerialNumber);
					return true;
				}
				else if(rc == GetResult.Option)
				{
					var objs = ids.Select(x => x.ObjectId).ToArray();
					return CreateNewSketch(objs, out obj) == Result.Success;
				}

				return false;
			}

			RhinoApp.WriteLine("Objects are in different sketches");
			return false;
		}

		/// <summary>
		/// Finds the sketch itself when none is passed, then adds the constraint and solves the
		/// sketch's set. The sketch is stored and committed only when solving succeeds; otherwise a
		/// conflict message is printed and false returned.
		/// </summary>
		internal bool AddConstraint(Constraint constraint, SketchPlaneObject sketchPlaneObject = null)
		{
			if (docContext == null)
			{
				return false;
			}

			if(sketchPlaneObject == null)
			{
				// The bool result is ignored because the null check below covers every failing
				// path.
				TryGetSetForNewConstraint(constraint, out sketchPlaneObject);
			}

			if (sketchPlaneObject == null)
			{
				return false;
			}

			var constraints = sketchPlaneObject.SketchConstraints;
			if (constraint.IsDimension)
			{
				// Trial values are 110% and 90% of the requested dimension, each clamped to
				// [DimensionMinumum, DimensionMaximum]. Example: value 10 with range 0..100 tests
				// 11 and 9; value 95 tests 100, since 104.5 is clamped, and 85.5.
				var maxDimension = Math.Min(Math.Max(constraint.DimensionValue * 1.1, constraint.DimensionMinumum), constraint.DimensionMaximum);
				var minDimension = Math.Min(Math.Max(constraint.DimensionValue * 0.9, constraint.DimensionMinumum), constraint.DimensionMaximum);

				// Both trials run on duplicated sets, so a failing trial leaves the sketch's
				// constraints unchanged.
				if (!ValidateDimension(constraints, constraint, maxDimension))
				{
					RhinoApp.WriteLine($"New {constraint.TypeName.ToLower()} constraint created a conflict and cannot be added to the sketch");
					return false;
				}
				if (!ValidateDimension(constraints, constraint, minDimension))
				{
					RhinoApp.WriteLine($"New {constraint.TypeName.ToLower()} constraint created a conflict and cannot be added to the sketch");
					return false;
				}
			}

			constraints.Add(constraint);
			// replaceOnSuccess true lets the solver apply its results through ReplaceAll only when
			// the solve succeeded.
			var solved = TrySolveConstraints(constraints, docContext, true);
			if (solved)
			{
				sketchPlaneObject.SetSketchConstraints(constraints);
				sketchPlaneObject.Commit(docContext);
			
				return solved;
			}

			RhinoApp.WriteLine($"New {constraint.TypeName.ToLower()} constraint created a conflict and cannot be added to the sketch");
			return solved;
		}

		/// <summary>
		/// Solves a duplicate of the whole set plus a duplicate of the constraint carrying the
		/// trial value, without applying results. The name "New &lt;TypeName&gt;" is what the
		/// conflict report prints for the trial constraint, because TrySolveConstraints lists
		/// constraints by Name.
		/// </summary>
		private bool ValidateDimension(Constraints constraints, Constraint constraint, double dimensionValue)
		{
			var draftConstraints = constraints.DuplicateConstraints();
			var draftConstraint = constraint.DuplicateConstraint();
			draftConstraint.DimensionValue = dimensionValue;
			draftConstraint.Name = "New " + draftConstraint.TypeName;
			draftConstraints.Add(draftConstraint);
			return TrySolveConstraints(draftConstraints, docContext, false);
		}

		/// <summary>
		/// The solver is disposed by the using block. On failure it prints each conflicting goal
		/// group and maps the goals back to constraint names. A HashSet per group lists each name
		/// once even when one constraint produced several goals. Goals with no matching constraint
		/// are left out.
		/// </summary>
		private bool TrySolveConstraints(Constraints constraints, RhinoDoc doc, bool replaceOnSuccess)
		{
			using (var solver = new ConstraintsSolver(doc, constraints))
			{
				solver.Solve();
				var solved = solver.Solved;
				// Non-short-circuit & on two bools gives the same result as &&.
				if (solved & replaceOnSuccess)
				{
					solver.ReplaceAll();
				}

				if (!solved)
				{
					var badgroups = solver.GetConflictingGoals();
					RhinoApp.WriteLine($"{badgroups.Count} group(s) are conflicting in constraints sketch: {constraints.Name}");
					for (int i = 0; i < badgroups.Count; i++)
					{
						var badgoals = badgroups[i];
						RhinoApp.WriteLine($"Group {i + 1} conflicting constraints:");
						var uniqueids = new HashSet<string>();
						foreach (var badgoal in badgoals)
						{
							var c = solver.ConstraintForGoal(badgoal);
							if (c != null)
							{
								uniqueids.Add(c.Name);
							}
						}
						foreach (var id in uniqueids)
						{
							RhinoApp.WriteLine($"\t {id}");
						}
					}
				}

				return solved;
			}
		}

		/// <summary>
		/// Counts only objects of the requested type. A state of 2 adds one, while a state of 3
		/// sets the count to that object's number of selected subobjects. Only whether the final
		/// count is above zero matters.
		/// </summary>
		public bool DocHasSelection(ObjectType type)
		{
			if (docContext == null)
			{
				return false;
			}

			int selectedCount = 0;
			foreach (var ob in docContext.Objects)
			{
				if (ob == null)
				{
					continue;
				}
				if (ob.ObjectType != type)
				{
					continue;
				}
				var selectedState = ob.IsSelected(true);
				if (selectedState == 2)
				{
					selectedCount++;
				}
				else if (selectedState == 3)
				{
					selectedCount = ob.GetSelectedSubObjects().Length;
				}
			}

			return selectedCount > 0;
		}

		/// <summary>
		/// Takes the preselection only when it yields exactly one arc, and otherwise prompts
		/// through gcs. A picked curve that is not an arc is reported and gives false. The out
		/// parameters fill arcPair's ObjRef and Arc fields directly.
		/// </summary>
		protected bool GetArc(string prompt, out ArcPair arcPair)
		{
			if (DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(1, 1, out var lineRefs, out var arcRefs) && arcRefs.Length == 1)
				{
					arcPair = arcRefs[0];
					return true;
				}
			}

			arcPair = new ArcPair();
			if (gcs == null)
			{
				return false;
			}

			gcs.SetCommandPrompt(prompt);
			if (!gcs.GetOne(out var curve, out arcPair.ObjRef))
			{
				return false;
			}

			var isArc = curve.TryGetArc(out arcPair.Arc);
			if (!isArc)
			{
				RhinoApp.WriteLine("Curve is not an arc");
			}
			return isArc;
		}

		/// <summary>
		/// usePreselect false lets GetTwoLines prompt for each line even when curves are selected,
		/// after its own two-line preselection check has failed.
		/// </summary>
		protected bool GetLine(string prompt, out ObjRef objRef, out Line line, bool usePreselect)
		{
			line = Line.Unset;
			objRef = null;
			if(gcs == null)
			{
				return false;
			}

			if (usePreselect && DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(1, -1, out var lineRefs, out var arcRefs) && lineRefs.Length == 1)
				{
					line = lineRefs[0].Line;
					objRef = lineRefs[0].ObjRef;
					return true;
				}
			}

			gcs.SetCommandPrompt(prompt);
			if (!gcs.GetOne(out var curve, out objRef))
			{
				return false;
			}

			var isLine = Utils.TryGetLine(curve, out line);
			if (!isLine)
			{
				RhinoApp.WriteLine("Curve is not a line");
			}

			return isLine;
		}

		/// <summary>
		/// Runs two curve-then-point picks. Each point's identifier uses a MeshVertex component
		/// index holding the point's position in that curve's particle-point list. The returned
		/// line joins the two picked points. If docContext is null, the first pick already returns
		/// false, so the UnselectAll below is never reached.
		/// </summary>
		internal bool GetPointPointLine(out ConstraintsPointPointLineIdentifier pointPoint, out Line line)
		{
			pointPoint = null;
			line = Line.Unset;
			var rc = GetCurveParticlePoint("Select curve", out var firstPoint, out var firstId, out var firstIndex, out var firstPts);
			if (!rc)
			{
				return false;
			}
			docContext.Objects.UnselectAll();
			rc = GetCurveParticlePoint("Select curve", out var secondPoint, out var secondId, out var secondIndex, out var secondPts);
			if (!rc)
			{
				return false;
			}

			pointPoint = new ConstraintsPointPointLineIdentifier();
			pointPoint.PointOneIdentifier = new ConstraintObjectIdentifier(firstId, new ComponentIndex(ComponentIndexType.MeshVertex, firstIndex));
			pointPoint.PointTwoIdentifier = new ConstraintObjectIdentifier(secondId, new ComponentIndex(ComponentIndexType.MeshVertex, secondIndex));
			line = new Line(firstPoint, secondPoint);
			return true;
		}

		/// <summary>
		/// Yields an arc that measures an angle: either a picked arc, leaving objTwo as an empty
		/// ObjRef, or an arc that UnsafeNativeMethods.GetArc builds from two lines. In preselection
		/// one arc is tested before two lines. Interactively, the first curve decides the branch: a
		/// line requires a second line, an arc ends the picks, and anything else fails.
		/// </summary>
		public bool GetArcOrLineAngle(out ObjRef objOne, out ObjRef objTwo, out Arc arc)
		{
			objOne = new ObjRef();
			objTwo = new ObjRef();
			arc = Arc.Unset;
			bool line = false;
			bool isArc = false;
			Line lineOne = Line.Unset;
			Line lineTwo = Line.Unset;
			if (DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(1, 2, out var lineRefs, out var arcRefs))
				{
					if(arcRefs.Length == 1)
					{
						isArc = true;
						objOne = arcRefs[0].ObjRef;
						arc = arcRefs[0].Arc;

						AddFeedbackDraw(arc);
						docContext.Views.Redraw();
					}
					else if (lineRefs.Length == 2)
					{
						line = true;
						objOne = lineRefs[0].ObjRef;
						lineOne = lineRefs[0].Line;
						objTwo = lineRefs[1].ObjRef;
						lineTwo = lineRefs[1].Line;

						AddFeedbackDraw(lineOne);
						AddFeedbackDraw(lineTwo);
						docContext.Views.Redraw();
					}
				}
			}

			if(!isArc && !line)
			{
				gcs.SetCommandPrompt("Select arc or line");
				if (!gcs.GetOne(out var curve, out objOne))
				{
					return false;
				}

				if(Utils.TryGetLine(curve, out lineOne))
				{
					AddFeedbackDraw(lineOne);
					docContext.Views.Redraw();

					gcs.SetCommandPrompt("Select second line");
					if (!gcs.GetOne(out var curveTwo, out objTwo))
					{
						return false;
					}
					if (Utils.TryGetLine(curveTwo, out lineTwo))
					{
						line = true;
						AddFeedbackDraw(lineTwo);
						docContext.Views.Redraw();
					}
					else
					{
						RhinoApp.WriteLine("Curve is not a line");
						return false;
					}
				}
				else if (curve.TryGetArc(out arc))
				{
					isArc = true;
					AddFeedbackDraw(arc);
					docContext.Views.Redraw();
				}
				else
				{
					RhinoApp.WriteLine("Curve is not an arc or line");
					return false;
				}
			}

			if(!isArc && !line)
			{
				return false;
			}

			if (line)
			{
				// The arc plane passes through lineOne.From, with its normal equal to the cross
				// product of the two directions. Example: directions (1,0,0) and (0,1,0) give
				// normal (0,0,1), a plane parallel to world XY.
				var cross = Vector3d.CrossProduct(lineOne.Direction, lineTwo.Direction);
				var plane = new Plane(lineOne.From, cross);

				if (!UnsafeNativeMethods.GetArc(ref lineOne, ref lineTwo, ref plane, ref arc, docContext.ModelAbsoluteTolerance))
				{
					RhinoApp.WriteLine("Unable to create arc from lines");
					return false;
				}

				return true;
			}
			else if (isArc)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same line-to-arc construction as the two-line branch of GetArcOrLineAngle, but it
		/// accepts only lines, obtained through GetTwoLines.
		/// </summary>
		protected bool GetAngle(out ObjRef objOne, out ObjRef objTwo, out Arc arc)
		{
			objOne = null;
			objTwo = null;
			arc = Arc.Unset;

			if (!GetTwoLines(out objOne, out var lineOne, out objTwo, out var lineTwo))
			{
				return false;
			}

			var cross = Vector3d.CrossProduct(lineOne.Direction, lineTwo.Direction);
			var plane = new Plane(lineOne.From, cross);

			if(!UnsafeNativeMethods.GetArc(ref lineOne, ref lineTwo, ref plane, ref arc, docContext.ModelAbsoluteTolerance))
			{
				RhinoApp.WriteLine("Unable to create arc from lines");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the preselection when it gives exactly two lines, and otherwise prompts twice and
		/// draws feedback for each line. Only the interactive path rejects picking the same
		/// reference twice.
		/// </summary>
		protected bool GetTwoLines(out ObjRef objOne, out Line lineOne, out ObjRef objTwo, out Line lineTwo)
		{
			objOne = null;
			objTwo = null;
			lineOne = Line.Unset;
			lineTwo = Line.Unset;

			if (docContext == null)
			{
				return false;
			}

			if (DocHasSelection(ObjectType.Curve) && gcs.ProcessPreselect(2, 2, out var lineRefs, out var arcRefs) && lineRefs.Length == 2)
			{
				objOne = lineRefs[0].ObjRef;
				lineOne = lineRefs[0].Line;
				objTwo = lineRefs[1].ObjRef;
				lineTwo = lineRefs[1].Line;
			}
			else
			{
				if (!GetLine("Select first line", out objOne, out lineOne, false))
				{
					return false;
				}
				AddFeedbackDraw(lineOne);
				if (!GetLine("Select second line", out objTwo, out lineTwo, false))
				{
					return false;
				}
				AddFeedbackDraw(lineTwo);
				docContext.Views.Redraw();

				if (objOne == objTwo)
				{
					RhinoApp.WriteLine("Items must be different");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Uses the preselection when it holds at least minimum lines, without adding feedback, and
		/// otherwise runs the interactive loop in the static overload.
		/// </summary>
		public bool GetMultipleLines(int minimum, out ObjRef[] refs, out Line[] lines)
		{
			if (DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(minimum, -1, out var lineRefs, out var arcRefs) && lineRefs.Length >= minimum)
				{
					lines = lineRefs.Select(x => x.Line).ToArray();
					refs = lineRefs.Select(x => x.ObjRef).ToArray();
					return true;
				}
			}
			
			if(!GetMultipleLines(gcs, this, minimum, out refs, out lines))
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Keeps prompting until the user ends input, which is GetResult.Nothing. Cancel aborts the
		/// whole selection. Null picks are skipped, and non-line curves are reported but the loop
		/// continues. Any other result just prompts again. Example: minimum 2 with picks line, arc,
		/// line, Enter accepts two lines. Feedback is cleared only on success.
		/// </summary>
		internal static bool GetMultipleLines(GetCurveSegment gcs, ConstraintsCreationCmd feedbackProvider, int minimum, out ObjRef[] refs, out Line[] lines)
		{
			refs = new ObjRef[0];
			lines = new Line[0];

			var oRefs = new List<ObjRef>();
			var oLines = new List<Line>();
			while (true)
			{
				var rc = gcs.TryGetOne(out var curve, out var objRef);
				if (rc == GetResult.Object)
				{
					if (curve == null || objRef == null)
					{
						continue;
					}

					if (Utils.TryGetLine(curve, out var line))
					{
						oRefs.Add(objRef);
						oLines.Add(line);
						feedbackProvider.AddFeedbackDraw(line);
					}
					else
					{
						RhinoApp.WriteLine("Curve is not a line");
					}
				}
				else if (rc == GetResult.Cancel)
				{
					return false;
				}
				else if (rc == GetResult.Nothing)
				{
					break;
				}
			}
			if (oRefs.Count < minimum)
			{
				// Write, not WriteLine, so this message ends without a newline.
				RhinoApp.Write($"Selection must be at least {minimum} lines");
				return false;
			}

			refs = oRefs.ToArray();
			lines = oLines.ToArray();
			feedbackProvider.ClearDraw();
			return true;
		}

		/// <summary>
		/// Arc counterpart of GetMultipleLines: preselection first, then the static loop.
		/// </summary>
		protected bool GetMultipleArcs(int minimum, out ObjRef[] refs, out Arc[] arcs)
		{
			if (DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(minimum, -1, out var lineRefs, out var arcRefs) && arcRefs.Length >= minimum)
				{
					arcs = arcRefs.Select(x => x.Arc).ToArray();
					refs = arcRefs.Select(x => x.ObjRef).ToArray();
					return true;
				}
			}

			if(!GetMultipleArcs(gcs, this, minimum, out refs, out arcs))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same loop rules as the static GetMultipleLines, except that picked curves are tested for
		/// arcs, and null picks are not skipped before the arc test.
		/// </summary>
		internal static bool GetMultipleArcs(GetCurveSegment gcs, ConstraintsCreationCmd feedbackProvider, int minimum, out ObjRef[] refs, out Arc[] arcs)
		{
			refs = new ObjRef[0];
			arcs = new Arc[0];

			var oRefs = new List<ObjRef>();
			var oArcs = new List<Arc>();
			while (true)
			{
				var rc = gcs.TryGetOne(out var curve, out var objRef);
				if (rc == GetResult.Object)
				{
					if (curve.TryGetArc(out var arc))
					{
						oRefs.Add(objRef);
						oArcs.Add(arc);
						feedbackProvider.AddFeedbackDraw(arc);
					}
					else
					{
						RhinoApp.WriteLine("Curve is not an arc");
					}
				}
				else if (rc == GetResult.Cancel)
				{
					return false;
				}
				else if (rc == GetResult.Nothing)
				{
					break;
				}
			}

			if (oRefs.Count < minimum)
			{
				RhinoApp.WriteLine($"Selection must be at least {minimum} arcs");
				return false;
			}

			refs = oRefs.ToArray();
			arcs = oArcs.ToArray();
			feedbackProvider.ClearDraw();
			return true;
		}

		/// <summary>
		/// Picks a curve, computes its particle points at the model absolute tolerance, then lets
		/// the user choose one of them. index is the chosen point's position in pts, and pts is
		/// returned so callers can relate that index to coordinates. A curve with no particle
		/// points fails before the point prompt.
		/// </summary>
		protected bool GetCurveParticlePoint(string prompt, out Point3d point, out System.Guid objectId, out int index, out Point3d[] pts)
		{
			point = Point3d.Unset;
			objectId = System.Guid.Empty;
			index = -1;
			pts = new Point3d[0];

			if (docContext == null)
			{
				return false;
			}

			var rc = RhinoGet.GetOneObject(prompt, false, ObjectType.Curve, out var objRef);
			if (rc != Result.Success)
			{
				return false;
			}

			if (objRef == null)
			{
				return false;
			}
			var rhObject = objRef.Object();
			if (rhObject == null)
			{
				return false;
			}
			var crv = rhObject.Geometry as Curve;
			if (crv == null)
			{
				return false;
			}

			pts = Utils.GetParticlePoints(crv, docContext.ModelAbsoluteTolerance);
			if (pts.Length == 0)
			{
				return false;
			}

			var gpfs = new GetPointFromSet(pts);
			gpfs.SetCommandPrompt("Select curve point");
			if (!gpfs.TryGetIndex(out index))
			{
				return false;
			}
			point = pts[index];
			objectId = objRef.ObjectId;

			return true;
		}

		/// <summary>
		/// Finds an arc and an arc or line that Utils.IsConntected reports as connected. arcParam
		/// and arcOrLineParam return the parameters it reports on each curve. The preselection is
		/// used for two arcs or for one arc plus one line. Unconnected or other preselections fall
		/// through to the interactive picks, where the arc is always picked first.
		/// </summary>
		internal bool GetTangentArc(out ObjRef arcRef, out double arcParam, out ObjRef arcOrLineRef, out double arcOrLineParam)
		{
			arcRef = null;
			arcOrLineRef = null;
			arcParam = RhinoMath.UnsetValue;
			arcOrLineParam = RhinoMath.UnsetValue;

			if (docContext == null || gcs == null)
			{
				return false;
			}

			var curveTolerance = docContext.ModelAbsoluteTolerance;

			if (DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(2, 2, out var lineRefs, out var arcRefs) && arcRefs.Length >= 1)
				{
					if (arcRefs.Length == 2)
					{
						if (Utils.IsConntected(new ArcCurve(arcRefs[0].Arc), new ArcCurve(arcRefs[1].Arc), curveTolerance, out arcParam, out arcOrLineParam))
						{
							arcRef = arcRefs[0].ObjRef;
							arcOrLineRef = arcRefs[1].ObjRef;
							return true;
						}
					}
					else if (arcRefs.Length == 1 && lineRefs.Length == 1)
					{
						if (Utils.IsConntected(new ArcCurve(arcRefs[0].Arc), new LineCurve(lineRefs[0].Line), curveTolerance, out arcParam, out arcOrLineParam))
						{
							arcRef = arcRefs[0].ObjRef;
							arcOrLineRef = lineRefs[0].ObjRef;
							return true;
						}
					}
				}
			}

			if (!GetArc("Select arc", out var arcPair))
			{
				return false;
			}
			arcRef = arcPair.ObjRef;

			var arc = new ArcCurve(arcPair.Arc);

			AddFeedbackDraw(arcPair.Arc);
			gcs.SetCommandPrompt("Select arc or line");
			if (!gcs.GetOne(out var curve, out var secondRef))
			{
				return false;
			}

			// IsLinear and IsArc are used here with their default tolerance, while the connection
			// test uses the model tolerance.
			if (!curve.IsLinear() && !curve.IsArc())
			{
				RhinoApp.WriteLine("Curve is not arc or line");
				return false;
			}

			if (!Utils.IsConntected(arc, curve, docContext.ModelAbsoluteTolerance, out arcParam, out arcOrLineParam))
			{
				RhinoApp.WriteLine("Curves must be connected");
				return false;
			}

			AddFeedbackDraw(curve);

			arcOrLineRef = secondRef;
			return true;
		}

		/// <summary>
		/// Returns two curves of the same kind, with isArcs telling which kind. In preselection two
		/// lines are tested before two arcs. Interactively the first pick fixes the kind, and a
		/// second pick of the other kind fails with the offset message.
		/// </summary>
		public bool GetTwoArcsOrLines(out ObjRef refOne, out Curve curveOne, out ObjRef refTwo, out Curve curveTwo, out bool isArcs)
		{
			refOne = null;
			refTwo = null;
			curveOne = null;
			curveTwo = null;
			isArcs = false;

			if (docContext == null || gcs == null)
			{
				return false;
			}

			var points = new List<Point3d>();
			if (DocHasSelection(ObjectType.Curve))
			{
				if (gcs.ProcessPreselect(2, 2, out var lineRefs, out var arcRefs))
				{
					if (lineRefs.Length == 2 || arcRefs.Length == 2)
					{
						if (lineRefs.Length == 2)
						{
							refOne = lineRefs[0].ObjRef;
							refTwo = lineRefs[1].ObjRef;

							Utils.AddLinePoints(points, lineRefs[0].Line);
							Utils.AddLinePoints(points, lineRefs[1].Line);
							curveOne = new LineCurve(lineRefs[0].Line);
							curveTwo = new LineCurve(lineRefs[1].Line);
						}
						else if (arcRefs.Length == 2)
						{
							refOne = arcRefs[0].ObjRef;
							refTwo = arcRefs[1].ObjRef;

							Utils.AddArcPoints(points, arcRefs[0].Arc);
							Utils.AddArcPoints(points, arcRefs[1].Arc);
							curveOne = new ArcCurve(arcRefs[0].Arc);
							curveTwo = new ArcCurve(arcRefs[1].Arc);
							isArcs = true;
						}
						return true;
					}
				}
			}

			gcs.SetCommandPrompt("Select arc or line");
			if (!gcs.GetOne(out curveOne, out refOne))
			{
				return false;
			}

			if (Utils.TryGetLine(curveOne, out var lineOne))
			{
				Utils.AddLinePoints(points, lineOne);
			}
			else if (curveOne.TryGetArc(out var arcOne))
			{
				Utils.AddArcPoints(points, arcOne);
				isArcs = true;
			}
			else
			{
				RhinoApp.WriteLine("Curve is not an arc or line");
				return false;
			}

			AddFeedbackDraw(curveOne);
			docContext.Views.Redraw();

			if (isArcs)
			{
				gcs.SetCommandPrompt("Select second arc");
			}
			else
			{
				gcs.SetCommandPrompt("Select second line");
			}
			if (!gcs.GetOne(out curveTwo, out refTwo))
			{
				return false;
			}

			if (isArcs && curveTwo.TryGetArc(out var arcTwo))
			{
				Utils.AddArcPoints(points, arcTwo);
			}
			else if (!isArcs && Utils.TryGetLine(curveTwo, out var lineTwo))
			{
				Utils.AddLinePoints(points, lineTwo);
			}
			else
			{
				RhinoApp.WriteLine("Cannot create offset for selection");
				return false;
			}

			AddFeedbackDraw(curveTwo);
			docContext.Views.Redraw();

			return true;
		}

		/// <summary>
		/// Has the user draw a line, projects both ends to plane coordinates and unitizes the 2D
		/// difference. It then rebuilds the 3D vector from the plane axes so that it lies in the
		/// plane. Example: WorldXY with a line from (0,0,5) to (3,4,9) gives (0.6,0.8) and
		/// (0.6,0.8,0). A line along the plane normal projects to zero length, so Unitize fails.
		/// </summary>
		protected bool GetAlignmentVector(Plane plane, out Vector2d alignment2d, out Vector3d alignment3d)
		{
			alignment2d = Vector2d.Zero;
			alignment3d = Vector3d.Zero;

			RhinoApp.WriteLine("Set line to measure along");
			if (RhinoGet.GetLine(out var line) != Result.Success)
			{
				return false;
			}

			if (!plane.ClosestParameter(line.From, out var fx, out var fy) ||
				!plane.ClosestParameter(line.To, out var sx, out var sy))
			{
				RhinoApp.WriteLine("Alignment line cannot be projected to the construction plane");
				return false;
			}

			var fp = new Point2d(fx, fy);
			var to = new Point2d(sx, sy);
			alignment2d = to - fp;
			if (!alignment2d.Unitize())
			{
				RhinoApp.WriteLine("Invalid alignment line");
				return false;
			}

			alignment3d = (plane.XAxis * alignment2d.X) + (plane.YAxis * alignment2d.Y);
			alignment3d.Unitize();

			return true;
		}

		/// <summary>
		/// Succeeds only if every id that resolves to a curve is planar and all of those planes are
		/// coplanar with the first one. The plane snaps to a world plane when possible. The surface
		/// then bounds 32 samples per curve in plane coordinates, padded by 0.5 on each side, with
		/// the origin moved to the lower corner. Example: samples spanning x 0..10 and y 0..4 give
		/// an origin at plane point (-0.5,-0.5) and intervals [0,11] and [0,5].
		/// </summary>
		protected bool TryGetPlaneForObjects(RhinoDoc doc, Guid[] objectIds, out PlaneSurface planeSurface)
		{
			planeSurface = null;
			if (doc == null)
			{
				return false;
			}

			if (objectIds.Length == 0)
			{
				return false;
			}

			// Ids that are not found, or are not curve objects, are dropped silently rather than
			// failing.
			var curves = objectIds.Select(x => doc.Objects.Find(x) as CurveObject)
				.Where(x => x != null)
				.ToArray()
				.Select(x => x.CurveGeometry)
				.Where(x => x != null)
				.ToArray();

			var planes = new List<Plane>();
			foreach (var curve in curves)
			{
				if (!curve.TryGetPlane(out var p))
				{
					return false;
				}

				planes.Add(p);
			}

			// Empty when no id resolved to a curve.
			if (planes.Count <= 0)
			{
				return false;
			}

			var tolerance = doc.ModelAbsoluteTolerance;
			var angleTolRadians = doc.ModelAngleToleranceRadians;
			var plane = planes[0];

			for (int i = 1; i < planes.Count; i++)
			{
				if (!IsCoplanar(plane, planes[i], tolerance, angleTolRadians))
				{
					return false;
				}
			}

			var minPoint = new Point2d(double.MaxValue, double.MaxValue);
			var maxPoint = new Point2d(double.MinValue, double.MinValue);

			// Snapping happens only when the curves' plane passes within tolerance of the world
			// origin. Curves lying on z = 5 keep their fitted plane.
			if (IsDefaultPlane(plane, tolerance, angleTolRadians, out var defaultPlane))
			{
				plane = defaultPlane;
			}

			foreach (var curve in curves)
			{
				const int PLANE_SAMPLE_COUNT = 32;
				for (int i = 0; i < PLANE_SAMPLE_COUNT; i++)
				{
					// Dividing by 31 maps i = 0..31 onto 0..1 inclusive, so both ends of each
					// curve's domain are sampled.
					var t = curve.Domain.ParameterAt((double)i / (PLANE_SAMPLE_COUNT - 1));
					var p = curve.PointAt(t);
					if (plane.ClosestParameter(p, out var x, out var y))
					{
						minPoint.X = Math.Min(minPoint.X, x);
						minPoint.Y = Math.Min(minPoint.Y, y);
						maxPoint.X = Math.Max(maxPoint.X, x);
						maxPoint.Y = Math.Max(maxPoint.Y, y);
					}
				}
			}

			var extra = new Vector2d(0.5, 0.5);
			minPoint -= extra;
			maxPoint += extra;

			var diff = maxPoint - minPoint;
			var origin = plane.PointAt(minPoint.X, minPoint.Y);
			plane.Origin = origin;

			var xInterval = new Interval(0, diff.X);
			var yInterval = new Interval(0, diff.Y);
			planeSurface = new PlaneSurface(plane, xInterval, yInterval);

			return true;
		}

		/// <summary>
		/// Compares only planeTwo's origin against planeOne, so the test is not symmetric.
		/// IsParallelTo returns 0 only for non-parallel normals, so opposite normals still count as
		/// coplanar.
		/// </summary>
		private bool IsCoplanar(Plane planeOne, Plane planeTwo, double tolerance, double angleRadiansTolerance)
		{
			if (planeOne.DistanceTo(planeTwo.Origin) > tolerance)
			{
				return false;
			}
			if (planeOne.Normal.IsParallelTo(planeTwo.Normal, angleRadiansTolerance) == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tests XY, then YZ, then ZX, and the first match wins.
		/// </summary>
		private bool IsDefaultPlane(Plane testPlane, double tolerance, double angleToleranceRadians, out Plane defaultPlaneOut)
		{
			if(IsCoplanar(testPlane, Plane.WorldXY, tolerance, angleToleranceRadians))
			{
				defaultPlaneOut = Plane.WorldXY;
				return true;
			}
			if (IsCoplanar(testPlane, Plane.WorldYZ, tolerance, angleToleranceRadians))
			{
				defaultPlaneOut = Plane.WorldYZ;
				return true;
			}
			if (IsCoplanar(testPlane, Plane.WorldZX, tolerance, angleToleranceRadians))
			{
				defaultPlaneOut = Plane.WorldZX;
				return true;
			}

			defaultPlaneOut = Plane.Unset;
			return false;
		}
	}
}
