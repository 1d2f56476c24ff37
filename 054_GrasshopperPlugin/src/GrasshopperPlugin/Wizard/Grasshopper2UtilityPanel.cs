/*
 * Dockable utility panel that shows a Copy Selection button and keeps its enabled state and
 * tooltip matched to the Rhino selection. Rhino event handlers are attached when the panel is
 * shown and detached when it is hidden or closed. While attached, each select, deselect, clear-all
 * or active-document change recounts the selected objects of supported types.
 */
using Grasshopper2.Extensions;
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using System;
using System.Runtime.InteropServices;
using Eto.Forms;

namespace GrasshopperPlugin.Wizard
{
    [Guid("00000000-ef74-4336-b5ad-9c79b8cae113")]
    public sealed class Grasshopper2UtilityPanel : StackLayout, IPanel
    {
        #region Fields

        /// <summary>
        /// Created once in CreateContent; UpdateRhinoSelectionState later changes its Enabled state
        /// and tooltip.
        /// </summary>
        private Button _buttonReferenceSelection;

        #endregion

        #region Construction

        public Grasshopper2UtilityPanel()
            : base()
        {
            Padding = 10;
            Spacing = 10;
            Orientation = Eto.Forms.Orientation.Vertical;

            CreateContent();
        }

        private void CreateContent()
        {
            // Starts disabled until the first selection count enables it.
            _buttonReferenceSelection = new Button() { Enabled = false, Text = "Copy Selection", ToolTip = "Copy the selected objects into a new Grasshopper document" };
            _buttonReferenceSelection.Click += ReferenceSelectionHandler;

            Items.Add(new StackLayoutItem(_buttonReferenceSelection, HorizontalAlignment.Stretch, false));
            // The empty label is set to expand and takes the remaining height, so the button stays
            // at the top.
            Items.Add(new StackLayoutItem(new Label(), HorizontalAlignment.Stretch, true));
        }

        #endregion

        #region IPanel implementation

        /// <summary>
        /// Closing and hiding both detach the Rhino handlers, so a hidden panel does no selection
        /// work; removing a handler that is not attached has no effect on a C# event.
        /// </summary>
        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
            RemoveRhinoEventHandlers();
        }

        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
            RemoveRhinoEventHandlers();
        }

        /// <summary>
        /// Handlers are attached before the immediate refresh, so the button matches the active
        /// document's selection as soon as the panel appears.
        /// </summary>
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            AddRhinoEventHandlers();

            UpdateStates(RhinoDoc.ActiveDoc);
        }

        #endregion

        #region Rhino Event

        private void AddRhinoEventHandlers()
        {
            RhinoDoc.ActiveDocumentChanged += ActiveDocumentChangedHandler;

            // Select and deselect share one handler because both only trigger a recount; clear-all
            // needs its own handler because its event args type differs.
            RhinoDoc.SelectObjects += SelectionChangedHandler;
            RhinoDoc.DeselectObjects += SelectionChangedHandler;
            RhinoDoc.DeselectAllObjects += SelectionClearedHandler;
        }

        private void RemoveRhinoEventHandlers()
        {
            RhinoDoc.ActiveDocumentChanged -= ActiveDocumentChangedHandler;

            RhinoDoc.SelectObjects -= SelectionChangedHandler;
            RhinoDoc.DeselectObjects -= SelectionChangedHandler;
            RhinoDoc.DeselectAllObjects -= SelectionClearedHandler;
        }

        private void ActiveDocumentChangedHandler(object sender, DocumentEventArgs e)
        {
            UpdateStates(e.Document);
        }

        private void SelectionChangedHandler(object sender, RhinoObjectSelectionEventArgs e)
        {
            UpdateRhinoSelectionState(e.Document);
        }

        private void SelectionClearedHandler(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            UpdateRhinoSelectionState(e.Document);
        }

        #endregion

        #region State Management

        /// <summary>
        /// Single entry point for refreshing panel state, used when the panel is shown and when the
        /// active document changes.
        /// </summary>
        private void UpdateStates(RhinoDoc doc)
        {
            UpdateRhinoSelectionState(doc);
        }

        /// <summary>
        /// Counts the selected objects by type, leaving out lights and grips. Surfaces, breps,
        /// SubDs and extrusions share one counter, and types not listed add nothing. A total of 0
        /// disables the button and 1 gives the singular tooltip. Anything more gives the plural
        /// one; two curves plus a mesh, for example, make 3.
        /// </summary>
        private void UpdateRhinoSelectionState(RhinoDoc doc)
        {
            int dots = 0;
            int points = 0;
            int curves = 0;
            int nurbs = 0;
            int meshes = 0;

            foreach (RhinoObject item in doc.Objects.GetSelectedObjects(false, false))
            {
                switch (item.ObjectType)
                {
                    case ObjectType.Point:
                        points++;
                        break;
                    case ObjectType.TextDot:
                        dots++;
                        break;
                    case ObjectType.Curve:
                        curves++;
                        break;
                    case ObjectType.Surface:
                    case ObjectType.Brep:
                    case ObjectType.SubD:
                    case ObjectType.Extrusion:
                        nurbs++;
                        break;
                    case ObjectType.Mesh:
                        meshes++;
                        break;
                }
            }

            int total = dots + points + curves + nurbs + meshes;
            _buttonReferenceSelection.Enabled = total > 0;

            switch (total)
            {
                case 0:
                    _buttonReferenceSelection.ToolTip = "No supported selected objects...";
                    break;
                case 1:
                    _buttonReferenceSelection.ToolTip = "Create a parameter in Grasshopper which references the selected object.";
                    break;
                default:
                    _buttonReferenceSelection.ToolTip = "Create parameters in Grasshopper which reference the selected objects.";
                    break;
            }
        }

        #endregion

        #region Handlers

        private void ReferenceSelectionHandler(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
