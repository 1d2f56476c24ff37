using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Interface to marks an object as a <see cref="Document"/> member.
  /// </summary>
  public interface IDocumentObject : IStorable
  {
    /// <summary>
    /// Gets and sets the the instance-level unique identifier.
    /// This ID is used to keep track of objects within a <see cref="Document"/>.
    /// </summary>
    Guid InstanceId { get; set; }

    /// <summary>
    /// Gets the object icon.
    /// Icons can be used to specify both extrinsic
    /// icons (as part of the <see cref="Doc.IDocumentAttributes"/>), as well as
    /// intrinsic icons (as part of some implicit process).
    /// </summary>
    IIcon Icon { get; }

    /// <summary>
    /// Gets the object name.
    /// </summary>
    UI.Nomen Nomen { get; }

    /// <summary>
    /// Change the <see cref="UserName"/> and <see cref="UserInfo"/> fields in unison,
    /// because many objects need these members to be notified of changes simultaneously.
    /// </summary>
    void ModifyNameAndInfo(string name = null, string info = null);

    /// <summary>
    /// Sets an instance-level intrinsic icon that will be used in place of whatever
    /// <see cref="IGuidAccess.StaticId"/> is defined for the object.
    /// This icon can be overriden by another client-level call to <see cref="IDocumentObject.ModifyIcon(IIcon, bool)"/>.
    /// </summary>
    void ModifyIcon(IIcon newIcon, bool overrideExtrinsicIcon = true);

    /// <summary>
    /// Gets and sets the name of the object, as set by the user.
    /// 
    /// Setting this <em>may</em> cause an <c>NameChanged</c> event to be raised.
    /// </summary>
    string UserName { get; set; }

    /// <summary>
    /// Gets the name under which the object is displayed.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Indicate whether an object is obsolete and should be handled with caution.
    /// Obsolete objects will only appear if a document's constructor was called with
    /// LoadOptions.AllowObsolete, and will be marked as such in the canvas.
    /// </summary>
    bool Obsolete { get; }

    /// <summary>
    /// Gets or sets whether an object is <see cref="ObjectSelection.Selected"/>, or not.
    /// Selectedness affects the way objects are drawn in the <see cref="IDocumentCanvas"/>.
    /// </summary>
    ObjectSelection Selection { get; set; }

    /// <summary>
    /// Indicate whether this object is <see cref="ObjectSelection.Selected"/> or not.
    /// </summary>
    bool Selected { get; }

    /// <summary>
    /// Gets a value indicating whether the object may/should compute its contents and produce new <see cref="SolutionData"/>.
    /// Disabled objects do not compute and should be considered inert.
    /// </summary>
    ObjectActivity Activity { get; set; }

    /// <summary>
    /// Gets or sets whether an object is <see cref="ObjectRelevance.Relevant"/> or not.
    /// Irrelevant objects are removed from computation and <see cref="Solution"/> local evaluation,
    /// which is the default when every solution begins. Irrelevant objects and wires are still kept around
    /// in case they connect to other objects, and will gain/regain relevance if this dependancy is true.
    /// </summary>
    ObjectRelevance Relevance { get; set; }

    /// <summary>
    /// Gets a value indicating whether the object has visible and rendered output.
    /// </summary>
    ObjectDisplay Display { get; set; }

    /// <summary>
    /// Gets or sets higher-level display properties for the object, such as whether it is <see cref="ObjectSelection.Selected"/> or not.
    /// Selectedness affects the way objects are drawn in the <see cref="IDocumentCanvas"/>.
    /// </summary>
    ObjectDisplayStyle DisplayStyle { get; set; }

    /// <summary>
    /// Gets the percentage of how far an object is into its calculation, assuming that
    /// the object is calculating at all.
    /// </summary>
    int ProgressPercentage { get; }

    #region events
    /// <summary>
    /// Raised when InstanceId is reassigned, for instance on paste remapping.
    /// </summary>
    event EventHandler<ObjectGuidEventArgs> InstanceIdChanged;

    /// <summary>
    /// An event to notify when some name field has been modified.
    /// This includes <see cref="UserName"/>, <see cref="Nomen"/>, and others.
    /// </summary>
    event EventHandler<ObjectNameEventArgs> NameChanged;

    /// <summary>
    /// An event to notify when the value of <see cref="Selected"/> changed.
    /// </summary>
    event EventHandler<ObjectEventArgs> SelectedChanged;

    /// <summary>
    /// An event to notify when the <see cref="Activity"/> has changed.
    /// </summary>
    event EventHandler<ObjectEventArgs> ActivityChanged;

    /// <summary>
    /// An event to notify when the <see cref="Relevance"/> has changed.
    /// </summary>
    event EventHandler<ObjectEventArgs> RelevanceChanged;

    /// <summary>
    /// An event that indicates <see cref="Display"/> has changed its data representation.
    /// </summary>
    event EventHandler<ObjectEventArgs> DisplayChanged;

    /// <summary>
    /// An event that indicates <see cref="Display"/> has changed its layout.
    /// </summary>
    event EventHandler<ObjectEventArgs> LayoutChanged;

    /// <summary>
    /// An event that indicates the object has been expired and may/should be computed at a given time.
    /// </summary>
    event EventHandler<ObjectEventArgs> Expired;
    #endregion
    /// <summary>
    /// Raises DisplayChanged.
    /// </summary>
    void OnDisplayChanged();

    /// <summary>
    /// Raises LayoutChanged.
    /// </summary>
    void OnLayoutChanged();

    /// <summary>
    /// Adds this object's editable fields to the given input panel.
    /// </summary>
    void AppendToInputPanel(InputPanel panel);

    /// <summary>
    /// Raised when this object asks its document for an autosave.
    /// </summary>
    event EventHandler<ObjectAutoSaveEventArgs> AutosaveRequested;

    /// <summary>
    /// The result says whether a save was attempted or why it was ignored, for example because the
    /// document is unsaved or the reason was filtered.
    /// </summary>
    AutoSaveResult RequestAutoSave(AutoSaveReason reason);

    /// <summary>
    /// The id lets repeated requests from the same source be told apart and ignored.
    /// </summary>
    AutoSaveResult RequestAutoSave(AutoSaveReason reason, Guid autosaveId);

    /// <summary>
    /// Adds an undo record to the document.
    /// </summary>
    void AddUndoRecord(VerbNoun name, Undo.Action action);
    /// <summary>
    /// Adds a prebuilt record instead of building one from a name and action.
    /// </summary>
    void AddUndoRecord(Undo.Record record);
    #region phase and solution
    /// <summary>
    /// Gets the present solution <see cref="Phase"/> of this object.
    /// The pahse is the execution state of the object generating <see cref="SolutionData"/>.
    /// </summary>
    Phase Phase { get; }

    /// <summary>
    /// Gets the present <see cref="ObjectSolutionState"/> of the object.
    /// </summary>
    ObjectSolutionState State { get; }

    /// <summary>
    /// Notify the object that it needs recomputing.
    /// </summary>
    void Expire();

    /// <summary>
    /// Access the object's evaluation once.
    /// </summary>
    SolutionData Compute(Solution solution, CallStack stack);
    #endregion

    #region display
    /// <summary>
    /// Gets a value indicating whether this object has visual output.
    /// This value is <c>false</c> if the emitted <see cref="SolutionData"/> cannot be converted to renderable geometry,
    /// or is just not considered to be part of the client's display aesthetic.
    /// </summary>
    bool DisplayCapable { get; }

    /// <summary>
    /// Stow geometry away in the render pipeline as wires, via a render.
    /// </summary>
    void DisplayWires(Rhino.Display.DisplayPipeline pipeline, Guises guises, ref Rhino.Geometry.BoundingBox extents);

    /// <summary>
    /// Stow geometry away in the display pipeline as faces, via a render.
    /// </summary>
    void DisplayFaces(Rhino.Display.DisplayPipeline pipeline, Guises guises, ref Rhino.Geometry.BoundingBox extents);

    /// <summary>
    /// Bounds of the geometry this object previews, matching what DisplayWires and DisplayFaces add
    /// to their extents.
    /// </summary>
    Rhino.Geometry.BoundingBox DisplayBounds();
    /// <summary>
    /// Refreshes preview data from a solution result under the given rules; the token lets a newer
    /// solution cancel the update.
    /// </summary>
    void UpdateDisplay(SolutionData data, DisplayRules rules, CancellationToken token);
    #endregion
    /// <summary>
    /// Per-object custom values stored with the object.
    /// </summary>
    KeyedValues CustomValues { get; }

    #region creation mod info
    /// <summary>
    /// Returns false when no creation info is recorded, leaving the out values meaningless.
    /// </summary>
    bool GetCreationInfo(out string userName, out DateTime time);

    /// <summary>
    /// Returns false when no modification info is recorded.
    /// </summary>
    bool GetModificationInfo(out string userName, out DateTime time);

    /// <summary>
    /// Stamps creation info on the object.
    /// </summary>
    void SetCreationInfo();

    /// <summary>
    /// Stamps modification info on the object.
    /// </summary>
    void SetModificationInfo();
    #endregion
    #region attributes
    /// <summary>
    /// Canvas layout and drawing for this object.
    /// </summary>
    IAttributes Attributes { get; }

    /// <summary>
    /// Returns whether the replacement attributes were accepted.
    /// </summary>
    bool OverrideAttributes(IAttributes attributes);
    #endregion
    #region parent-child hierarchy
    /// <summary>
    /// The top-most object in a parent-child hiearchy, or the object itself if it has no parent.
    /// </summary>
    IDocumentObject FoundingObject { get; }

    /// <summary>
    /// Specific, single parent object that dictates the context for value referencing.
    /// </summary>
    IDocumentObject ParentObject { get; set; }

    /// <summary>
    /// Gets an iterator for all children <see cref="IDocumentObject"/> representatives for an <see cref="IDocumentObject"/>.
    /// </summary>
    IEnumerable<IDocumentObject> ChildrenObjects { get; }

    /// <summary>
    /// Gets the sibling <see cref="IDocumentObject"/> representatives for an <see cref="IDocumentObject"/>.
    /// </summary>
    IEnumerable<IDocumentObject> SiblingObjects { get; }

    /// <summary>
    /// Gets the entire n-sized tree structure that describes a parents and chldren.
    /// </summary>
    IEnumerable<IDocumentObject> EntireFamily { get; }
    #endregion

    /// <summary>
    /// Gets the connectivity for this object.
    /// </summary>
    IObjectConnectivity Connectivity { get; }

    /// <summary>
    /// Gets a reference to a <see cref="IDocument"/> if this object is a direct member of it.
    /// </summary>
    Document Document { get; set; }

    /// <summary>
    /// An event that indicates the object <see cref="Document"/> changed.
    /// </summary>
    event EventHandler<ObjectDocumentEventArgs> DocumentChanged;
  }
}
