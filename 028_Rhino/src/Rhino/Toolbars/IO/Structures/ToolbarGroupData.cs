/*
 * Groups toolbars by Id in a dictionary, so a toolbar whose Id is already present is refused and
 * the first one is kept. Each added toolbar gets the group as Parent. The constructor taking a
 * HorizontalContainerData sets that container as the group's Parent. Copying keeps the group Id
 * and re-adds the copied toolbars through TryAdd, so the same duplicate rule applies to the copy.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    class ToolbarGroupData : IToolbarNode
    {
        private Dictionary<Guid, Toolbar> InternalChildren { get; }
        public Guid Id { get; }
        /// <summary>
        /// Children exposes the dictionary's values directly, so later additions show up in it
        /// without rebuilding.
        /// </summary>
        public IReadOnlyCollection<IToolbarNode> Children => InternalChildren.Values;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public ToolbarGroupData(HorizontalContainerData containerData) : this(Guid.NewGuid())
        {
            Parent = containerData;
        }

        public ToolbarGroupData(Guid id) : base()
        {
            Id = id;
            InternalChildren = new Dictionary<Guid, Toolbar>();
        }

        public bool TryAdd(Toolbar item)
        {
            if (InternalChildren.ContainsKey(item.Id))
            {
                return false;
            }

            InternalChildren.Add(item.Id, item);
            item.Parent = this;

            return true;
        }

        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new ToolbarGroupData(Id);

            var children = Copier.CopyMany(InternalChildren.Values, recursive);
            foreach (var child in children)
            {
                copy.TryAdd(child);
            }

            return copy;
        }
        
        public override string ToString()
        {
            return $"Group {Name}";
        }
    }
}
