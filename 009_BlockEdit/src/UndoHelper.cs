/*
 * Brackets block edit changes in one undo record. The constructor clears undo records from the
 * editor's saved serial number onward, then begins a record. Dispose ends the record when one was
 * started, then stores the document's next undo serial number on the editor for the following
 * session.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace BlockEdit
{
    class UndoHelper : IDisposable
    {
        uint m_doc_sn;
        readonly Editor m_editor;

        public UndoHelper(RhinoDoc doc, Editor editor)
        {
            Doc = doc;
            m_editor = editor;
            RecordUndo = 0;

            Doc.ClearUndoRecords(editor.NextUndoRecordSerialNumber, false);
      
            RecordUndo = Doc.BeginUndoRecord(Rhino.UI.Localization.LocalizeString("Block edit", this, 42));
        }

        public void Dispose()
        {
            if (RecordUndo > 0)
            {
                Doc.EndUndoRecord(RecordUndo);
            }
            m_editor.NextUndoRecordSerialNumber = Doc.NextUndoRecordSerialNumber;
        }

        public RhinoDoc Doc
        {
            get
            {
                // Only the serial number is kept, and the document is looked up on each access
                // instead of held as a reference.
                if (m_doc_sn != 0)
                    return RhinoDoc.FromRuntimeSerialNumber(m_doc_sn);
                return null;
            }
            private set
            {
                m_doc_sn = (null == value) ? 0 : value.RuntimeSerialNumber;
            }
        }

        public uint RecordUndo { get; set; } = 0;
    }
}
