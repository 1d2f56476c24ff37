/*
 * Builds the object-properties page that shows the constraints touching the current selection.
 * Update maps the selected objects to the constraint sets they belong to and continues only when
 * exactly one set is found. It then gathers whole-object and subobject selections and keeps each
 * constraint in that set that refers to any of them. LayoutForConstraints turns the result into a
 * name label and one collapsible ConstraintSection per constraint panel, each bound to a
 * ConstraintViewModel.
 */
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using ConstraintsUI.ConstraintsSDK;
using Color = Rhino.Display.Color4f;

namespace ConstraintsUI
{
  internal class ConstraintsObjectPropertiesPanel : Panel
  {
    public ConstraintsObjectPropertiesPanel()
    {
    }

    public void Update(ObjectPropertiesPageEventArgs e)
    {
      // Content is cleared first, so the page stays empty whenever a guard below fails, for
      // example when the selection spans two sketches or none.
      this.Content = null;
      var ssObjects = SetIdsForObjects(e.Objects, e.DocRuntimeSerialNumber);

      var doc = RhinoDoc.FromRuntimeSerialNumber(e.DocRuntimeSerialNumber);
      // Objects that belong to no sketch add nothing to the set. A count of one therefore means
      // every sketch-bound object in the selection shares one constraint set.
      if (ssObjects.Count == 1 && doc is not null)
      {
        Guid ssObjectId = ssObjects.Single();
        var sketchPlaneObject = SketchPlaneObject.FindSketchPlaneObjectForConstraints(doc, ssObjectId);
        if (sketchPlaneObject is not null)
        {
          var constraintsSet = sketchPlaneObject.SketchConstraints;
          if (constraintsSet is not null)
          {
            HashSet<Guid> objectIds = new();
            List<ConstraintObjectIdentifier> subObjectIdentifiers = new();
            foreach (var rhObj in e.Objects)
            {
              if (rhObj is null) continue;
              // Only states 2 and 3 are handled. State 2 adds the whole object id, and state 3
              // turns each selected component into an identifier paired with the object id.
              var selectType = rhObj.IsSelected(checkSubObjects: true);
              if (selectType == 2)
              {
                objectIds.Add(rhObj.Id);
              }
              else if (selectType == 3)
              {
                var selectedSubs = rhObj.GetSelectedSubObjects();
                if (selectedSubs is not null && selectedSubs.Length > 0)
                {
                  var subIDs = selectedSubs.Select(x => {
                    ConstraintObjectIdentifier objIdentifier = new ConstraintObjectIdentifier {
                      ObjectId = rhObj.Id,
                      ComponentIndex = x
                    };
                    return objIdentifier; });
                  subObjectIdentifiers.AddRange(subIDs);
                }
              }
            }
            HashSet<Guid> selectedConstraintsIds = new HashSet<Guid>();
            foreach (var constraint in constraintsSet)
            {
              // A constraint is kept when any of its identifiers names a whole-selected object or
              // equals a selected subobject identifier. The breaks stop the search for that
              // constraint at its first match.
              foreach (var identifier in constraint.AssociatedIdentifiers)
              {
                if (objectIds.Contains(identifier.ObjectId))
                {
                  selectedConstraintsIds.Add(constraint.Id);
                  break;
                }

                bool foundMatchingConstraintIdentifier = false;
                foreach (var subObjIdentifier in subObjectIdentifiers)
                {
                  // Matching relies on the == operator of ConstraintObjectIdentifier.
                  if (identifier == subObjIdentifier)
                  {
                    selectedConstraintsIds.Add(constraint.Id);
                    foundMatchingConstraintIdentifier = true;
                    break;
                  }
                }
                if (foundMatchingConstraintIdentifier) break;
              }
            }
            var constraints = new List<Constraint>();
            // Each collected id is resolved back through FromId, and ids that return null are
            // skipped.
            foreach (var constraintId in selectedConstraintsIds)
            {
              var constraint = constraintsSet.FromId(constraintId);
              if (constraint is not null)
              {
                constraints.Add(constraint);
              }
            }
            this.Content = LayoutForConstraints(constraintsSet, constraints, e.DocRuntimeSerialNumber);
          }
        }
      }
    }

    /// <summary>
    /// Returns an empty table when constraints is null. Otherwise it builds a sketch-name row, a
    /// row holding the collapsible holder, and a trailing null row that takes up the leftover
    /// height.
    /// </summary>
    public static TableLayout LayoutForConstraints(Constraints constraintsSet, IEnumerable<Constraint> constraints, uint docSerialNumber)
    {
      TableLayout elementsLayout = new TableLayout();
      if (constraints is null) return elementsLayout;

      var ssNameLabel = new Label {
        Text = "Sketch name: " + constraintsSet.Name
      };
      elementsLayout.Rows.Add(new TableRow(new TableCell(ssNameLabel)));

      EtoCollapsibleSectionHolder2 holder = new EtoCollapsibleSectionHolder2();
      elementsLayout.Rows.Add(new TableRow(new TableCell(holder)));

      foreach (var constraint in constraints)
      {
        // Constraints that return no panel are left out of the holder.
        var panel = constraint.UserInterfacePanel();

        if (panel is not null)
        {
          // The panel gets the document serial number and constraint id through its view model.
          // RefreshPanel runs after DataContext is set, so the refresh sees the new view model.
          var vm = new ConstraintViewModel(docSerialNumber, constraint.Id);
          panel.DataContext = vm;
          panel.RefreshPanel();
          holder.Add(new ConstraintSection(constraint.Name, panel));
        }
      }
      elementsLayout.Rows.Add(null);

      return elementsLayout;
    }

    /// <summary>
    /// Collects the constraint set Id of each object that belongs to a sketch plane object.
    /// Duplicates collapse, so three objects from one sketch give a set of one. If the serial
    /// number no longer resolves to a document, the set comes back empty.
    /// </summary>
    public HashSet<Guid> SetIdsForObjects(IEnumerable<RhinoObject> rhObjects, uint docSerial)
    {
      var ssIds = new HashSet<Guid>();
      RhinoDoc doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);
      if (doc is not null)
      {
        foreach (var rhObject in rhObjects)
        {
          var ssObject = ConstraintsSDK.SketchPlaneObject.FindSketchPlaneObjectForConstrainedObject(doc, rhObject.Id);
          if (ssObject is not null)
          {
            ssIds.Add(ssObject.SketchConstraints.Id);
          }
        }
      }
      return ssIds;
    }
  }

  /// <summary>
  /// Wraps one constraint panel as a collapsible section whose caption is the constraint name.
  /// </summary>
  internal class ConstraintSection : EtoCollapsibleSection3
  {
    private string constraintName = "";
    public ConstraintSection(string constraintName, ConstraintsUI.ConstraintsSDK.ConstraintPanel panel)
    {
      this.constraintName = constraintName;
      Content = panel;
    }

    /// <summary>
    /// The same name is used for both strings of the caption pair.
    /// </summary>
    public override LocalizeStringPair Caption => new LocalizeStringPair(constraintName,constraintName);

    /// <summary>
    /// The section height follows the panel's current Height.
    /// </summary>
    public override int SectionHeight => Content.Height;

  }
}
