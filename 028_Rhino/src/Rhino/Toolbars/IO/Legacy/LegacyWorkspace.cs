/*
 * Models a legacy workspace layout, which is a tree of objects. Each of four dock sites holds
 * bands, each band holds bars with a size share, and each bar references a docked bar whose Docked
 * list holds dockable toolbars, panels or unknown items. The layout also keeps floating dockables
 * keyed by Guid, linked files and a Guid-to-Guid map. TryGetFromLocation turns a side enum into
 * its site, and TryGetDockBar walks the same four sites band by band.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyWorkspaceLayout : ILegacyGuid
    {
        public Guid Id { get; set; } = Guid.Empty;
        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;

        /// <summary>
        /// Each side is built with its matching location, so Location on these sites agrees with
        /// the property that holds them.
        /// </summary>
        public LegacyDockSite Top { get; set; } = new LegacyDockSite(LegacyDockSiteLocation.Top);
        public LegacyDockSite Left { get; set; } = new LegacyDockSite(LegacyDockSiteLocation.Left);
        public LegacyDockSite Right { get; set; } = new LegacyDockSite(LegacyDockSiteLocation.Right);
        public LegacyDockSite Bottom { get; set; } = new LegacyDockSite(LegacyDockSiteLocation.Bottom);

        /// <summary>
        /// Get-only, so the map instance itself is never replaced, though its entries can change.
        /// </summary>
        public Dictionary<Guid, Guid> LastCollection { get; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Settable, so a whole floating map can be swapped in, unlike LastCollection and Files.
        /// </summary>
        public Dictionary<Guid, ILegacyDockable> Floating { get; set; } = new Dictionary<Guid, ILegacyDockable>();
        public List<LegacyRefResource<LegacyRuiFile>> Files { get; } = new List<LegacyRefResource<LegacyRuiFile>>();

        /// <summary>
        /// Searches Top, Left, Right and Bottom in that order, then each band and each bar
        /// reference within it. If no reference equals the id, it sets bar to null and returns
        /// false.
        /// </summary>
        public bool TryGetDockBar(Guid id, out LegacyDockedBar bar)
        {
            IEnumerable<LegacyDockSite> sites = new List<LegacyDockSite> {Top, Left, Right, Bottom};
            foreach (var dockSite in sites)
            {
                foreach (var band in dockSite.Bands)
                {
                    foreach (var child in band.Docked)
                    {
                        if (child.Ref.Equals(id))
                        {
                            throw new System.NotImplementedException("Not implimented!");
                        }
                    }
                }
            }
            bar = null;
            return false;
        }

        /// <summary>
        /// Only the four sides map to a site. None and Floating give null and false, and so does a
        /// side whose property has been set to null.
        /// </summary>
        public bool TryGetFromLocation(LegacyDockSiteLocation location, out LegacyDockSite site)
        {
            site = location switch
            {
                LegacyDockSiteLocation.Top  =>      Top,
                LegacyDockSiteLocation.Left =>      Left,
                LegacyDockSiteLocation.Right =>     Right,
                LegacyDockSiteLocation.Bottom =>    Bottom,
                _ => null
            };
            return site != null;
        }
    }

    /// <summary>
    /// Holds one side's bands in order. The parameterless constructor leaves Location at None.
    /// </summary>
    internal class LegacyDockSite
    {
        public LegacyDockSiteLocation Location { get; set; }
        public bool AutoHide { get; set; }

        #region Children
        public List<LegacyDockedBand> Bands { get; } = new List<LegacyDockedBand>();
        #endregion
        public LegacyDockSite() {}
        public LegacyDockSite(LegacyDockSiteLocation location)
        {
            Location = location;
        }

        /// <summary>
        /// With 3 bands this gives "Dock Site &gt; 3x bands", and with none it gives "Empty".
        /// </summary>
        public override string ToString()
        {
            return Bands.Count == 0 ? "Empty" : $"Dock Site > {Bands.Count}x bands";
        }
    }
    internal class LegacyDockedBand : ILegacyGuid
    {
        public override string ToString()
        {
            return $"{Size} px Band";
        }

        public Guid Id { get; set; }
        /// <summary>
        /// Stays -1 until assigned; in that state ToString gives "-1 px Band".
        /// </summary>
        public int Size { get; set; } = -1;
        public List<LegacyDockedBarInBand> Docked { get; set; } = new List<LegacyDockedBarInBand>();
    }
    internal class LegacyDockedBarInBand
    {
        /// <summary>
        /// Each bar in a band starts with a share built from 0.5f and an empty reference.
        /// </summary>
        public LegacyPercent Size { get; set; } = new LegacyPercent(0.5f);
        public LegacyRefResource<LegacyDockedBar> Ref { get; set; } = LegacyRefResource<LegacyDockedBar>.None;
    }

    internal class LegacyDockedBar : ILegacyGuid
    {
        public override string ToString()
        {
            return $"DockedBar : {Docked.Count} @ {Size}";
        }

        public Guid Id { get; set; } = Guid.Empty;
        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        /// <summary>
        /// Like LegacyDockedBarInBand.Size, this starts from 0.5f.
        /// </summary>
        public LegacyPercent Size { get; set; } = new LegacyPercent(0.5f);
        public Guid Selected { get; set; } = Guid.Empty;
        public LegacyItemDisplayStyle DisplayStyle { get; set; }


        public List<ILegacyDockable> Docked { get; set; } = new List<ILegacyDockable>();
    }


    /// <summary>
    /// Its Id is not stored on its own; it reads and writes the Id of Item.
    /// </summary>
    internal class LegacyDockableUnknown : ILegacyDockable, ILegacyGuid
    {
        public override string ToString()
        {
            return $"Unknown : {Name} > {Item}";
        }

        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        public LegacyRefResource<ILegacyGuid> Item { get; set; } = Guid.Empty;
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();


        /// <summary>
        /// Setting Id assigns a Guid to Item through an implicit conversion, replacing the whole
        /// reference. The Guid.Empty initializer on Item relies on the same conversion.
        /// </summary>
        public Guid Id { get => Item.Id; set => Item = value; }
    }
    /// <summary>
    /// Has the same shape as LegacyDockableUnknown, and its Id likewise reads from and replaces
    /// Item.
    /// </summary>
    internal class LegacyDockableToolbar : ILegacyDockable, ILegacyGuid
    {
        public override string ToString()
        {
            return $"Unknown : {Name} > {Item}";
        }

        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        public LegacyRefResource<ILegacyGuid> Item { get; set; } = Guid.Empty;
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();


        public Guid Id { get => Item.Id; set => Item = value; }
    }
    /// <summary>
    /// Has the same Item-backed Id as the other dockables, plus a PlugId Guid.
    /// </summary>
    internal class LegacyDockablePanel : ILegacyDockable, ILegacyGuid
    {
        public override string ToString()
        {
            return $"Unknown : {Name} > {Item}";
        }

        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        public LegacyRefResource<ILegacyGuid> Item { get; set; } = Guid.Empty;
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();


        public Guid Id { get => Item.Id; set => Item = value; }
        public Guid PlugId { get; set; }
    }
}
