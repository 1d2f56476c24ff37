/*
 * Holds a set of toolbar groups keyed by their Id, along with a file name and the distinct error
 * messages gathered while working on the file. Groups enter only through TryAdd, which refuses a
 * group whose Id is already present and keeps the first one. Groups and Children expose the same
 * dictionary values. Errors are held in a set, so logging the same message twice stores it once.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Structures;

namespace Rhino.Toolbars.IO
{
    sealed internal class RuiFile : IToolbarNode
    {
        private Dictionary<Guid, ToolbarGroupData> InternalGroups { get; } = new Dictionary<Guid, ToolbarGroupData>();
        private HashSet<string> InternalErrors { get; } = new HashSet<string>();

        public Guid Id { get; }
        public string FileName { get; private set; }

        /// <summary>
        /// Children and Groups are live views over the dictionary's values, so a later TryAdd shows
        /// up in both without rebuilding anything.
        /// </summary>
        public IReadOnlyCollection<IToolbarNode> Children => InternalGroups.Values;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public IReadOnlyCollection<ToolbarGroupData> Groups => InternalGroups.Values;
        public IReadOnlyCollection<string> Errors => InternalErrors;

        public RuiFile(string fileName) : base()
        {
            FileName = fileName;
        }

        public bool TryAdd(ToolbarGroupData data)
        {
            if (InternalGroups.ContainsKey(data.Id))
            {
                return false;
            }

            InternalGroups.Add(data.Id, data);
            return true;
        }

        public IToolbarNode ReturnCopy(bool recursive)
        {
            throw new NotImplementedException("whoops");
        }

        /// <summary>
        /// Null or empty messages are dropped, so the set never holds an empty entry.
        /// </summary>
        public void LogError(string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                return;
            }

            InternalErrors.Add(error);
            return;
        }

        /// <summary>
        /// Only the exception's Message is kept, so two exceptions with the same text count as one
        /// error.
        /// </summary>
        public void LogError(Exception error)
        {
            if (error == null)
            {
                return;
            }

            InternalErrors.Add(error.Message);
        }

        public override string ToString()
        {
            return "RuiFile";
        }
    }
}
