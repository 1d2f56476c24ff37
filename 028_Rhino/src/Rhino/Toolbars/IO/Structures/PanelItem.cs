/*
 * Describes a panel as a leaf node with a fixed, empty child collection. ReturnCopy gives a new
 * panel with the same Id but the default Name and Parent, and the recursive flag has no effect on
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rhino.Toolbars.IO.Structures
{
    class PanelItem : IToolbarOrPanel
    {
        public Guid PlugInId { get; }
        public Guid PanelId { get; }
        public bool PlugInLoaded { get; }
        public Guid Id { get; }
        public IReadOnlyCollection<IToolbarNode> Children { get; }
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public PanelItem() : this(Guid.NewGuid())
        {
            
        }

        /// <summary>
        /// The id argument becomes the Id, so ReturnCopy produces a panel with the same Id.
        /// </summary>
        private PanelItem(Guid id) : base()
        {
            Id = id;
            // The empty list is wrapped read-only, so children cannot be added by casting Children
            // back to a list.
            Children = new ReadOnlyCollection<IToolbarNode>(new List<IToolbarNode>());
        }

        public IToolbarNode ReturnCopy(bool recursive)
        {
            return new PanelItem(Id);
        }

        public override string ToString()
        {
            return $"Panel {Name}";
        }
    }
}
