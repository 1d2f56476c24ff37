using Grasshopper.Preview;
using Grasshopper.Undo;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Grasshopper.Doc
{
    /// <summary>
    /// Represents an instance of an element in the Grasshopper document space.
    /// </summary>
    public interface IDocumentObject : IStorable
    {
        #region Icons and Naming

        /// <summary>
        /// The instance id is settable; InstanceIdChanged reports a change to it.
        /// </summary>
        Guid InstanceId { get; set; }

        IIcon Icon { get; }
        Nomen Nomen { get; }

        /// <summary>
        /// A null argument leaves that part unchanged, given the null defaults.
        /// </summary>
        void ModifyNameAndInfo(string name = null, string info = null);

        string UserName { get; set; }
        string DisplayName { get; }
        bool Obsolete { get; }

        #endregion
        #region Selections

        /// <summary>
        /// Selected is read-only and reflects the Selection value.
        /// </summary>
        ObjectSelection Selection { get; set; }
        bool Selected { get; }

        #endregion
        #region Activity/Relevance states

        ObjectActivity Activity { get; set; }
        ObjectRelevance Relevance { get; set; }

        #endregion
        #region Preview states

        ObjectPreview Preview { get; set; }
        ObjectPreviewStyle PreviewStyle { get; set; }

        #endregion
        #region Events

        /// <summary>
        /// Progress is reported as a percentage.
        /// </summary>
        int ProgressPercentage { get; }

        event EventHandler<ObjectGuidEventArgs>     InstanceIdChanged;
        event EventHandler<ObjectNameEventArgs>     NameChanged;
        event EventHandler<ObjectEventArgs>         SelectedChanged;
        event EventHandler<ObjectEventArgs>         ActivityChanged;
        event EventHandler<ObjectEventArgs>         RelevanceChanged;
        event EventHandler<ObjectEventArgs>         PreviewChanged;
        event EventHandler<ObjectEventArgs>         DisplayChanged;
        event EventHandler<ObjectEventArgs>         Expired;

        /// <summary>
        /// Raise the PreviewChanged and DisplayChanged events.
        /// </summary>
        void OnPreviewChanged();
        void OnDisplayChanged();

        #endregion
        #region Input Layout

        /// <summary>
        /// Adds this object's controls to an input panel.
        /// </summary>
        void AppendToInputPanel(InputPanel panel);

        #endregion
        #region AutoSave

        event EventHandler<ObjectAutoSaveEventArgs>         AutosaveRequested;

        /// <summary>
        /// The reason is tested against AutoSaveReason flags; the id overload lets an object be
        /// excluded from auto-saving, giving IgnoredBecauseOfId.
        /// </summary>
        AutoSaveResult RequestAutoSave(AutoSaveReason reason);
        AutoSaveResult RequestAutoSave(AutoSaveReason reason, Guid autosaveId);

        #endregion
        #region Undo

        /// <summary>
        /// Adds an undo record, either built from a verb-noun name and an action or passed
        /// ready-made.
        /// </summary>
        void AddUndoRecord(VerbNoun name, Grasshopper.Undo.Action action);
        void AddUndoRecord(Record record);

        #endregion
        #region State Control

        /// <summary>
        /// A coarse representation of what the object is doing.
        /// </summary>
        Phase Phase { get; }
        /// <summary>
        /// Fine-grained state of progress.
        /// </summary>
        ObjectSolutionState State { get; }

        /// <summary>
        /// Expires the preview data of an object.
        /// </summary>
        void Expire();

        #endregion
        #region Processing

        /// <summary>
        /// Perform any calculations required and update the object's preview geometry.
        /// This method is used for non-evaluatable objects only.
        /// </summary>
        SolutionData Compute(Solution solution, CallStack stack);

        #endregion
        #region Messages

        /// <summary>
        /// An object for grouping messages into some logical containment. 
        /// 
        /// An object may set its <see cref="Messages"/> property to null once it has 
        /// completed its processing. This is to reduce memory footprint, as it is 
        /// expected that most compute cycles will have reported no errors. An object 
        /// may also initialise this property from an external thread to indicate 
        /// ongoing processing; for example if the object delegates responsibility 
        /// to external processes.
        /// </summary>
        Messages Messages { get; set; }

        #endregion
        #region Preview

        /// <summary>
        /// Wire and face preview grow the shared extents box by ref, so every object adds to a
        /// single box.
        /// </summary>
        bool PreviewCapable { get; }
        void PreviewWires(DisplayPipeline pipeline, Semblances semblances, ref BoundingBox extents);
        void PreviewFaces(DisplayPipeline pipeline, Semblances semblances, ref BoundingBox extents);
        BoundingBox PreviewBounds();

        /// <summary>
        /// If the object's <see cref="PreviewStyle"/> is <see cref="ObjectPreviewStyle.User"/> the 
        /// object will be forced to generate preview geometry for its output parameters.
        /// This method will be called by its output parameters, and can be used to test for neighbours.
        /// </summary>
        void UpdatePreview(SolutionData data, PreviewRules rules, CancellationToken token);

        #endregion
        #region CustomValues

        /// <summary>
        /// Stores values under keys such as those listed in StandardKeys.
        /// </summary>
        KeyedValues CustomValues { get; }

        #endregion
        #region Timestamps

        /// <summary>
        /// Returns false when no creation or modification info is recorded; the Set methods stamp
        /// the current details.
        /// </summary>
        bool GetCreationInfo(out string userName, out DateTime time);
        bool GetModificationInfo(out string userName, out DateTime time);

        void SetCreationInfo();
        void SetModificationInfo();

        #endregion
        #region Attributes

        IAttributes Attributes { get; }
        /// <summary>
        /// Returns whether the replacement attributes were accepted.
        /// </summary>
        bool OverrideAttributes(IAttributes attributes);

        #endregion
        #region Family

        /// <summary>
        /// Family links; ParentObject is settable, and the other relations come from it.
        /// </summary>
        IDocumentObject FoundingObject { get; }

        IDocumentObject ParentObject { get; set; }
        IEnumerable<IDocumentObject> ChildrenObjects { get; }
        IEnumerable<IDocumentObject> SiblingObjects { get; }
        IEnumerable<IDocumentObject> EntireFamily { get; }

        IObjectConnectivity Connectivity { get; }

        #endregion
        #region Documents

        /// <summary>
        /// Changing the document raises DocumentChanged.
        /// </summary>
        Document Document { get; set; }
        event EventHandler<ObjectDocumentEventArgs> DocumentChanged;

        #endregion
    }
}
