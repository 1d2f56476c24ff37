/*
 * Holds band rows in a PercentageContainer. The constructor taking a WorkspaceData sets that
 * workspace as Parent at creation. Rows are inserted at a checked index with a fill option, and
 * each inserted row gets this container as Parent. Children copies the rows into a new list on
 * every read, and ReturnCopy rebuilds the container under the same Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Toolbars.IO.Collections;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    sealed class HorizontalContainerData : IBandContainer
    {
        private PercentageContainer<BandRow> Bands { get; }

        public Guid Id { get; }
        public IReadOnlyCollection<IToolbarNode> Children => Bands.Select(b => b).ToList();
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public HorizontalContainerData(WorkspaceData parent) : this(Guid.NewGuid())
        {
            Parent = parent;
        }
        public HorizontalContainerData() : this(Guid.NewGuid())
        {

        }

        /// <summary>
        /// The id argument becomes the Id, so copies share this container's Id.
        /// </summary>
        private HorizontalContainerData(Guid id) : base()
        {
            Id = id;
            Bands = new PercentageContainer<BandRow>();
        }

        /// <summary>
        /// The checks run in this order: null, negative index, index above the row count, then the
        /// collection's own refusal. The row's Parent is set only after all of them pass, so a
        /// refused row keeps its old Parent. With 2 rows, indices 0 to 2 are accepted and 3 is
        /// refused.
        /// </summary>
        public bool TryAdd(BandRow row, int index, BandFillOption fill = BandFillOption.DivideEvenly)
        {
            if (row == null)
            {
                return false;
            }

            if (index < 0)
            {
                return false;
            }

            if (index > Bands.Count)
            {
                return false;
            }

            if(Bands.TryAdd(row, index, fill) == false)
            {
                return false;
            }

            row.Parent = this;
            return true;
        }

        /// <summary>
        /// Rows are re-added at their original indices, and a row that fails to copy is skipped.
        /// </summary>
        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new HorizontalContainerData(Id);

            var bands = Bands.ToArray();

            for (int i = 0; i < bands.Length; i++)
            {
                var band = bands[i];

                if (Copier.TryReturnCopy<BandRow>(band, recursive, out var container))
                {
                    copy.TryAdd(container!, i);
                }
            }

            return copy;
        }

        public override string ToString()
        {
            return $"Horizontal Container : {Children.Count}";
        }
    }
}
