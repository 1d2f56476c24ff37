using System;
using System.Collections.Generic;

using Rhino.Toolbars.IO.Collections;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    /// <summary>Main structure of UI elements</summary>
    /// <seealso cref="IToolbarNode" />
    internal sealed class WorkspaceData : IToolbarNode
    {
        /// <summary>Initializes a new instance of the <see cref="WorkspaceData" /> class.</summary>
        public WorkspaceData() : this(Guid.NewGuid()) { }
        /// <summary>The unique identifier</summary>
        public Guid Id { get; }
        /// <summary>Description</summary>
        public LocaleText Name { get; set; } = LocaleText.Default;
        /// <summary>
        /// Keyed by container Id, so a floating container Id can appear only once; the public view
        /// is the read-only Floating.
        /// </summary>
        private Dictionary<Guid, UnOrientatedContainerData> FloatingData { get; } = new Dictionary<Guid, UnOrientatedContainerData>();
        private Dictionary<String, String> InternalSettings { get; set; } = new Dictionary<string, string>();

        /// <inheritdoc cref="IToolbarNode.Parent" />
        public IToolbarNode Parent { get => new NonExistantNode(); set { } }
        /// <summary>The left <see cref="SidebarRegions.Id.One">Sidebar 1</see> data</summary>
        /// <remarks>Replaces value <see cref="IO.Constants.SidebarRegions.FileProperty.One"/></remarks>
        public VerticalContainerData Left { get; set; }
        /// <summary>The right <see cref="SidebarRegions.Id.Two">Sidebar 2</see> data</summary>
        public VerticalContainerData Right { get; set; }
        /// <summary>The top sidebar <see cref="SidebarRegions.Id.Three">Sidebar 3</see> data</summary>
        public HorizontalContainerData Top { get; set; }
        /// <summary>The bottom<see cref="SidebarRegions.Id.Four">Sidebar 4</see> data</summary>
        public HorizontalContainerData Bottom { get; set; }
        /// <summary>The floating containers</summary>
        public IReadOnlyDictionary<Guid, UnOrientatedContainerData> Floating => FloatingData;
        /// <summary>Saved settings/values</summary>
        public IReadOnlyDictionary<String, String> Settings => InternalSettings;

        /// <summary>The children</summary>
        public IReadOnlyCollection<IToolbarNode> Children
        {
            get
            {
                // The fixed order is Left, Top, Right, Bottom, then the floating containers in
                // dictionary enumeration order. RecallRecord.CreateTree replicates children in the
                // same order.
                var collection = new List<IToolbarNode>() { Left, Top, Right, Bottom };
                collection.AddRange(Floating.Values);
                return collection;
            }
        }

        /// <summary>
        /// All four sidebars are created here, so a new workspace never starts with a null sidebar.
        /// They can still be set to null later through their setters.
        /// </summary>
        private WorkspaceData(Guid id)
        {
            Id = id;
            Left = new VerticalContainerData(this);
            Top = new HorizontalContainerData(this);
            Right = new VerticalContainerData(this);
            Bottom = new HorizontalContainerData(this);
        }
        /// <summary>Adds Floating <see cref="UnOrientatedContainerData"/></summary>
        /// <param name="containerData">Data</param>
        /// <returns>True if added, False otherwise</returns>
        public Boolean TryAddFloatingContainer(UnOrientatedContainerData containerData)
        {
            // A duplicate Id is rejected without touching the existing entry. The rejected
            // container's Parent is left unchanged.
            if (FloatingData.ContainsKey(containerData.Id))
                return false;
            FloatingData.Add(containerData.Id, containerData);
            // The Parent is set only after the add succeeds, so a failed add never re-parents the
            // container.
            containerData.Parent = this;
            return true;
        }

        /// <summary>Returns a copy of this object, this copy WILL HAVE A DIFFERENT ID</summary>
        /// <param name="recursive">Iff true, the copy is a deep copy</param>
        /// <returns>Object copy</returns>
        public IToolbarNode ReturnCopy(Boolean recursive)
        {
            // The public constructor calls Guid.NewGuid(), so the copy never shares this
            // workspace's Id.
            var copy = new WorkspaceData()
            {
                Left = recursive ? (VerticalContainerData)Left.ReturnCopy(recursive) : new VerticalContainerData(this),
                Top = recursive ? (HorizontalContainerData)Top.ReturnCopy(recursive) : new HorizontalContainerData(this),
                Right = recursive ? (VerticalContainerData)Right.ReturnCopy(recursive) : new VerticalContainerData(this),
                Bottom = recursive ? (HorizontalContainerData)Bottom.ReturnCopy(recursive) : new HorizontalContainerData(this),
            };
            foreach (IToolbarNode sidebar in new IToolbarNode[] { copy.Left, copy.Top, copy.Right, copy.Bottom })
                sidebar.Parent = copy;
            // A shallow copy gets no floating containers; only a recursive copy brings them
            // across.
            if (recursive)
                foreach (var item in Copier.CopyMany(FloatingData.Values, recursive))
                    copy.TryAddFloatingContainer(item);
            return copy;
        }

        /// <inheritdoc/>
        public override String ToString() => string.Format("Workspace : {0}", Children.Count);
    }
}
