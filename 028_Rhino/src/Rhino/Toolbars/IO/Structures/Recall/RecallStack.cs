/*
 * Keeps a list of recall records, one per pushed workspace, with Position indexing the latest
 * pushed record. GetCurrentHistory folds records 1 through Position onto record 0, in order,
 * through Combine.
 */
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Structures.Recall
{
    internal class RecallStack
    {
        private List<RecallRecord> History { get; }

        private int Position { get; set; }

        public RecallStack() => History = new List<RecallRecord>();

        /// <summary>
        /// While Position points at the last record, the removal count is zero, so each push only
        /// appends. For example, after three pushes Position is 2.
        /// </summary>
        public void PushHistory(WorkspaceData data)
        {
            var record = RecallRecord.CreateTree(data);

            if (Position > 0)
                History.RemoveRange(Position, History.Count - Position - 1);
            Position = History.Count;
            this.History.Add(record);
        }

        public RecallRecord GetCurrentHistory()
        {
            // Needs at least one record, because GetRange throws ArgumentException on an empty
            // history.
            var range = History.GetRange(1, Position);
            return SmushRecords(History[0], range);
        }

        RecallRecord SmushRecords(RecallRecord baseline, List<RecallRecord> records)
        {
            foreach (var record in records)
                baseline = Combine(baseline, record);
            return baseline;
        }

        private RecallRecord Combine(RecallRecord baseline, RecallRecord record)
        {
            throw new System.NotImplementedException("oops");
        }
    }
}
