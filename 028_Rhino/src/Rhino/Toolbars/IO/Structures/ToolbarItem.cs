/*
 * Holds an ordered list of toolbar icons. TryAdd refuses null, and each icon it accepts gets this
 * item as Parent. The Id is fixed at construction, either given or newly generated.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Structures
{
    class ToolbarItem : IToolbarOrPanel
    {
        private List<ToolbarIcon> InternalChildren { get; } = new List<ToolbarIcon>();
        public Guid PlugInId { get; }
        public bool PlugInLoaded { get; }
        public Guid Id { get; }
        public bool Visible { get; set; }

        public IReadOnlyCollection<IToolbarNode> Children => InternalChildren;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public ToolbarItem() : this(Guid.NewGuid()) 
        {

        }

        /// <summary>
        /// This constructor is public so that a copy can be built with the source's Id.
        /// </summary>
        public ToolbarItem(Guid id) : base()
        {
            Id = id;
        }

        public bool TryAdd(ToolbarIcon icon)
        {
            if (icon == null)
            {
                return false;
            }

            InternalChildren.Add(icon);
            icon.Parent = this;

            return true;
        }

        public override string ToString()
        {
            return $"Toolbar {Name}";
        }

        /// <summary>
        /// The Id, Name and Visible are kept. Icons are copied when recursive is set.
        /// </summary>
        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new ToolbarItem(Id) { Name = Name, Visible = Visible };
            if (recursive)
            {
                foreach (var icon in InternalChildren)
                {
                    // The cast holds because ToolbarIcon.ReturnCopy returns a ToolbarIcon. TryAdd
                    // then makes this copy the Parent of the copied icon.
                    copy.TryAdd((ToolbarIcon)icon.ReturnCopy(recursive));
                }
            }
            return copy;
        }
    }
}
