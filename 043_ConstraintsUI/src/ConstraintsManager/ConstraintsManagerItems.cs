/*
 * Defines the rows of a constraints manager tree: a base row and subclasses for constraint sets,
 * single constraints, fixed group headers and referenced Rhino objects. Rows cache no document
 * data. Each getter looks up the live set, constraint or object from the document through Id, so a
 * row always shows the current document state. Setters open an undo record, change the data, and
 * write it back through the sketch plane object that owns the Id before committing. Move up/down
 * availability comes from the row's position among its parent's children or, for top-level rows,
 * in the view model's ConstraintsCollection.
 */
using ConstraintsUI.ConstraintsSDK;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Render;
using System;
using System.Linq;

namespace ConstraintsUI.ConstraintsManager
{
    abstract class ConstraintsManagerItemBase : TreeGridItem
    {
        public Image Image;
        /// <summary>
        /// Runtime serial of the owning document; Document resolves it again on every access, and
        /// several members check that result for null before using it.
        /// </summary>
        public uint DocSerial;
        public bool SupportsWidget;

        public abstract string Name { get; set; }

        public abstract bool CanMoveUp { get; }
        public abstract bool CanMoveDown { get; }

        public virtual bool CanDelete => true;

        public virtual void Draw(DisplayPipeline pipe, RhinoDoc doc)
        { }

        public virtual bool IsDimension => false;
        public virtual double DimensionValue { get; set; }

        public virtual string DimensionSuffix => "";

        public virtual double DimensionMinimum => double.MinValue;
        public virtual double DimensionMaximum => double.MaxValue;

        /// <summary>
        /// Not cached: each use of Document repeats the serial lookup, so members that touch it
        /// several times do several lookups.
        /// </summary>
        public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocSerial);

        /// <summary>
        /// The settings colour is forced fully opaque by replacing its alpha with 255, whatever
        /// alpha the setting holds.
        /// </summary>
        protected DisplayPen DisplayPenForConstraints(ConstraintsSDK.Constraints constraints)
        {
            var pen = new DisplayPen();
            var color = ConstraintsSettings.ConstraintsColor;
            pen.Color = System.Drawing.Color.FromArgb(255, color);
            pen.Thickness = 4;
            pen.CapStyle = LineCapStyle.Flat;
            pen.JoinStyle = LineJoinStyle.Bevel;
            return pen;
        }

        // Easy stuff to determine possible values for Move Up/Down tool.

        bool GetIndex(out int index, out int count)
        {
            // The -1 defaults are what callers see when the method returns false.
            index = -1;
            count = -1;

            // A nested row's position comes from its parent's children.
            if (Parent is TreeGridItem parentTreeGridItem)
            {
                index = parentTreeGridItem.Children.IndexOf(this);
                count = parentTreeGridItem.Children.Count;
                return true;
            }
            else if (Document.GetConstraintsViewModel().ConstraintsCollection.Contains(this)) // Case for first element: constraints items (directly added to Children).
            {
                // GetConstraintsViewModel creates and attaches a view model if the document has
                // none, so this branch never finds a missing model.
                index = Document.GetConstraintsViewModel().ConstraintsCollection.IndexOf(this);
                count = Document.GetConstraintsViewModel().ConstraintsCollection.Count;
                return true;
            }

            // No containing list was found, so FirstInPanel and LastInPanel are false and
            // IndexInPanel is -1 for such items.
            return false;
        }

        public bool FirstInPanel
        {
            get
            {
                // An example with three siblings: only the row at index 0 is first. A row with no
                // containing list is never first.
                return GetIndex(out var index, out var count) && index == 0;
            }
        }

        public bool LastInPanel
        {
            get
            {
                // An example with three siblings: only index 2 (count - 1) is last. If the lookup
                // fails, the && short-circuits to false.
                return GetIndex(out var index, out var count) && index == count - 1;
            }
        }

        public int IndexInPanel
        {
            get
            {
                return GetIndex(out var index, out var count) ? index : -1;
            }
        }

        public ConstraintsManagerItemBase NeighborAbove
        {
            get
            {
                // Top-level rows do get an index, but the parent check below is false for them, so
                // they always get null here.
                var myIndex = IndexInPanel;
                if (myIndex != -1)
                {
                    if (Parent is ConstraintsManagerItemBase parentItem)
                    {
                        // For the first row, myIndex - 1 is -1, and ElementAtOrDefault gives null
                        // for a negative index.
                        return parentItem.Children.ElementAtOrDefault(myIndex - 1) as ConstraintsManagerItemBase;
                    }
                }

                return null;
            }
        }

        public ConstraintsManagerItemBase NeighborBelow
        {
            get
            {
                var myIndex = IndexInPanel;
                if (myIndex != -1)
                {
                    if (Parent is ConstraintsManagerItemBase parentItem)
                    {
                        // For the last row, myIndex + 1 equals the count, so ElementAtOrDefault
                        // returns null.
                        return parentItem.Children.ElementAtOrDefault(myIndex + 1) as ConstraintsManagerItemBase;
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Its meaning depends on the subclass: the constraints set id, the constraint id, or the
        /// Rhino object id.
        /// </summary>
        public Guid Id = Guid.Empty; // Id of subject item.
        public Guid TypeId = Guid.Empty;
    }

    class ConstraintsManagerSetItem : ConstraintsManagerItemBase
    {
        public override string Name
        {
            get
            {
                // Returns an empty name when no set with this Id exists in the document.
                var constraints = ConstraintsSDK.Constraints.FindConstraintsById(Document, Id);
                if (constraints != null)
                    return constraints.Name;
                return "";
            }
            set
            {
                if (Document != null)
                {
                    // The undo record is opened before the lookup, so it is created even when no
                    // sketch plane holds the set.
                    using (new RhinoDocUndoRecord(Document, "Constraints name change"))
                    {
                        var plane = SketchPlaneObject.FindSketchPlaneObjectForConstraints(Document, Id);
                        if (plane != null)
                        {
                            // The set is renamed on the constraints taken from the plane, written
                            // back with SetSketchConstraints, and only then committed to the
                            // document.
                            var constraints = plane.SketchConstraints;
                            constraints.Name = value;
                            plane.SetSketchConstraints(constraints);
                            plane.Commit(Document);
                        }
                    }
                }
            }
        }

        public override bool CanMoveUp
        {
            get
            {
                // GetIndex failing makes FirstInPanel false, so a row with no containing list
                // reports that it can move up.
                return !FirstInPanel;
            }
        }

        public override bool CanMoveDown
        {
            get
            {
                return !LastInPanel;
            }
        }
    }

    class ConstraintsManagerConstraintItem : ConstraintsManagerItemBase
    {
        public override string Name
        {
            get
            {
                return Constraint != null ? Constraint.Name : "";
            }
            set
            {
                // Finds the plane that holds this constraint, takes the constraint from the
                // plane's set by id, and opens an undo record only when both are found.
                var plane = SketchPlaneObject.FindSketchPlaneObjectForConstraint(Document, Id);
                if (plane != null)
                {
                    var sketchConstraints = plane.SketchConstraints;
                    var constraint = sketchConstraints.FromId(Id);
                    if (constraint != null)
                    {
                        using (new RhinoDocUndoRecord(Document, "Rename constraint"))
                        {
                            constraint.Name = value;
                            // The edited constraint is put back into the set, and the set is put
                            // back on the plane, before the commit.
                            sketchConstraints.ReplaceConstraint(constraint);
                            plane.SetSketchConstraints(sketchConstraints);
                            plane.Commit(Document);
                        }
                    }
                }
            }
        }

        public override void Draw(DisplayPipeline pipe, RhinoDoc doc)
        {
            if (Constraint != null)
            {
                // When the constraint no longer exists, nothing is drawn.
                Constraint.DrawPreview(doc, pipe);
            }
        }

        private SketchConstraints SketchConstraints
        {
            get
            {
                if (Document != null && Constraint != null)
                {
                    // Resolves the parent set through the constraint's ConstraintsSetId; the
                    // result is null when that set is not a SketchConstraints.
                    return ConstraintsSDK.Constraints.FindConstraintsById(Document, Constraint.ConstraintsSetId) as SketchConstraints;
                }
                return null;
            }
        }

        /// <summary>
        /// A fresh document lookup on every access, so getters such as IsDimension look the
        /// constraint up twice.
        /// </summary>
        private Constraint Constraint => Constraint.FindConstraint(Document, Id);

        public override bool IsDimension => Constraint != null && Constraint.IsDimension;
        public override double DimensionValue
        {
            get
            {
                return Constraint != null ? Constraint.DimensionValue : 0;
            }
            set
            {
                var plane = SketchPlaneObject.FindSketchPlaneObjectForConstraint(Document, Id);
                if (plane != null)
                {
                    var sketchConstraints = plane.SketchConstraints;
                    var constraint = sketchConstraints.FromId(Id);
                    if (constraint != null)
                    {
                        using (new RhinoDocUndoRecord(Document, "Change constraint dimension"))
                        {
                            constraint.DimensionValue = value;
                            sketchConstraints.ReplaceConstraint(constraint);

                            // After the new value is stored, the set's solver is set up and run.
                            // Its solution reaches the document only when both Setup and Solve
                            // return true.
                            var solver = sketchConstraints.Solver();
                            if (solver != null)
                            {
                                if (solver.Setup(Document))
                                {
                                    if (solver.Solve())
                                    {
                                        solver.CommitSolutionToDocument(Document);
                                    }
                                }
                            }
                            // This runs whether or not solving succeeded, so the new dimension
                            // value is kept on the plane even when no solution was committed.
                            plane.SetSketchConstraints(sketchConstraints);
                            plane.Commit(Document);
                        }

                        // The redraw happens after the undo record is disposed.
                        Document.Views.Redraw();
                    }
                }
            }
        }

        public override string DimensionSuffix => Constraint != null ? Constraint.DimensionSuffix : "";
        /// <summary>
        /// Without a constraint, the base range double.MinValue..double.MaxValue applies.
        /// </summary>
        public override double DimensionMinimum => Constraint != null ? Constraint.DimensionMinumum : base.DimensionMinimum;
        public override double DimensionMaximum => Constraint != null ? Constraint.DimensionMaximum : base.DimensionMaximum;

        public override bool CanMoveUp
        {
            get
            {
                return !FirstInPanel;
            }
        }

        public override bool CanMoveDown
        {
            get
            {
                return !LastInPanel;
            }
        }
    }

    /// <summary>
    /// A fixed group header: its name is constant, the setter ignores input, and it can neither
    /// move nor be deleted.
    /// </summary>
    class ConstraintsManagerConstraintsItem : ConstraintsManagerItemBase
    {
        public override string Name
        {
            get => "Constraints";
            set { }
        }
        public override bool CanMoveUp => false;
        public override bool CanMoveDown => false;
        public override bool CanDelete => false;
    }

    class ConstraintsManagerDimensionsItem : ConstraintsManagerItemBase
    {
        public override string Name
        {
            get => "Dimensions";
            set { }
        }
        public override bool CanMoveUp => false;
        public override bool CanMoveDown => false;
        public override bool CanDelete => false;
    }

    class ConstraintsManagerObjectsItem : ConstraintsManagerItemBase
    {
        public override string Name
        {
            get => "Objects";
            set { }
        }
        public override bool CanMoveUp => false;
        public override bool CanMoveDown => false;
        public override bool CanDelete => false;
    }

    class ConstraintsManagerObjectItem : ConstraintsManagerItemBase
    {
        public Guid ConstraintsId = Guid.Empty; // Identifies the constraint/constraints.

        /// <summary>
        /// The name is read from the Rhino object found by Id; it is empty when the document or the
        /// object is missing.
        /// </summary>
        public override string Name
        {
            get
            {
                if (Document != null)
                {
                    var obj = Document.Objects.Find(Id);
                    if (obj != null)
                        return obj.Name;
                }

                return "";
            }
            set
            {
                if (Document != null)
                {
                    var obj = Document.Objects.Find(Id);
                    if (obj != null)
                    {
                        using (new RhinoDocUndoRecord(Document, "Object name change"))
                        {
                            // Renames through the object's attributes, then CommitChanges inside
                            // the undo record.
                            obj.Attributes.Name = value;
                            obj.CommitChanges();
                        }
                    }
                }
            }
        }

        RhinoObject RhinoObject
        {
            get
            {
                if (Document != null)
                    return Document.Objects.Find(Id);
                return null;
            }
        }

        /// <summary>
        /// Only these additional reference objects can be deleted; objects belonging to a set
        /// report CanDelete false.
        /// </summary>
        public bool IsAdditionalObject { get; set; } = false; // Is this object part of a constraints set, or is it an additional (external) reference object?

        public override bool CanDelete => IsAdditionalObject;
        public override bool CanMoveUp => false;
        public override bool CanMoveDown => false;

        public override void Draw(DisplayPipeline pipe, RhinoDoc doc)
        {
        }

        public bool Locked
        {
            get
            {
                // Reports unlocked when the object cannot be found.
                bool locked = false;
                var obj = RhinoObject;
                if (obj != null)
                    locked = obj.IsLocked;
                return locked;
            }
            set
            {
                var doc = Document;
                if (doc != null)
                {
                    // Lock and unlock both act on the object by Id inside one undo step.
                    using (new RhinoDocUndoRecord(Document, "Lock object"))
                    {
                        if (value)
                        {
                            doc.Objects.Lock(Id, true);
                        }
                        else
                        {
                            doc.Objects.Unlock(Id, true);
                        }
                    }
                }
            }
        }
    }
}
