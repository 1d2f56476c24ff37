/*
 * Holds an ordered set of band containers in a PercentageContainer and exposes them as children.
 * Each added band gets this row as its Parent. Insertions check the index against the current band
 * count before delegating, and the fill option is passed through unchanged to the collection.
 * Copies keep the row's Id and re-add bands at their source indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Toolbars.IO.Collections;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    class BandRow : IToolbarNode
    {
        private PercentageContainer<BandContainerData> Bands { get; }

        public Guid Id { get; }
        /// <summary>
        /// Children builds a new list on each read, so it is a snapshot that later additions do not
        /// change.
        /// </summary>
        public IReadOnlyCollection<IToolbarNode> Children => Bands.Select(b => b).ToList();
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new BandRow(Id);

            // The bands are read into an array first, so the loop counter i is each band's
            // position in the source row.
            var bands = Bands.ToArray();

            for (int i = 0; i < bands.Length; i++)
            {
                if (Copier.TryReturnCopy(bands[i], recursive, out BandContainerData band))
                {
                    copy.TryAdd(band!, i);
                }
            }

            return copy;
        }

        public BandRow() : this(Guid.NewGuid())
        {

        }

        private BandRow(Guid id) : base()
        {
            Id = id;
            Bands = new PercentageContainer<BandContainerData>();
        }

        public bool TryAdd(BandContainerData data, int index, BandFillOption fill = BandFillOption.DivideEvenly)
        {
            if (data == null)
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

            if (Bands.TryAdd(data, index, fill) == false)
            {
                return false;
            }

            data.Parent = this;
            return true;
        }
    }
}
