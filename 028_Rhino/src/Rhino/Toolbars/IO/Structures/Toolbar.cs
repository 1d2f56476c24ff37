/*
 * Represents a toolbar that holds an ordered list of toolbar items. TryAdd refuses null, and each
 * item it accepts gets this toolbar as Parent. ReturnCopy keeps the Id and casts each item copy
 * back to ToolbarItem before adding it.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    class Toolbar : IToolbarOrPanel
    {
        private List<ToolbarItem> InternalChildren { get; } = new List<ToolbarItem>();

        public Guid PlugInId { get; }
        public bool PlugInLoaded { get; }
        public Guid Id { get; }
        public bool Visible { get; set; }
        public IReadOnlyCollection<IToolbarNode> Children => InternalChildren;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public Toolbar() : this(Guid.NewGuid()) 
        { 

        }

        /// <summary>
        /// This constructor is public, unlike the Id-taking constructors of the container classes.
        /// Callers can therefore build a toolbar with a known Id, as ReturnCopy does.
        /// </summary>
        public Toolbar(Guid id) : base()
        {
            Id = id;
        }

        public bool TryAdd(ToolbarItem item)
        {
            if (item == null)
            {
                return false;
            }

            InternalChildren.Add(item);
            item.Parent = this;

            return true;
        }

        public override string ToString()
        {
            return $"Toolbar {Name}";
        }

        /// <summary>
        /// The Id, Name and Visible are kept. Items are copied when recursive is set.
        /// </summary>
        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new Toolbar(Id) { Name = Name, Visible = Visible };
            if (recursive)
            {
                foreach (var item in InternalChildren)
                {
                    // The cast holds because ToolbarItem.ReturnCopy builds and returns a
                    // ToolbarItem. Adding through TryAdd gives each copied item the copy as
                    // Parent.
                    copy.TryAdd((ToolbarItem)item.ReturnCopy(recursive));
                }
            }
            return copy;
        }
    }
}
