/*
 * Holds an ordered list of toolbars or panels and has no add or remove methods of its own. Outside
 * the class, the list is reachable only through Children. A copy keeps the Id and takes the
 * children returned by Copier.CopyMany.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    sealed class FloatingContainerData : IToolbarNode
    {
        private List<IToolbarOrPanel> InternalChildren { get; }

        public Guid Id { get; }
        public IReadOnlyCollection<IToolbarNode> Children => InternalChildren;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new FloatingContainerData(Id);

            var children = Copier.CopyMany(InternalChildren, recursive);
            // AddRange puts the copied children straight into the list without going through any
            // add method.
            copy.InternalChildren.AddRange(children);

            return copy;
        }
        public FloatingContainerData() : this(Guid.NewGuid())
        {

        }

        private FloatingContainerData(Guid id) : base()
        {
            Id = id;
            InternalChildren = new List<IToolbarOrPanel>();
        }

        public override string ToString()
        {
            return $"Floating Container : {Children.Count}";
        }
    }
}
