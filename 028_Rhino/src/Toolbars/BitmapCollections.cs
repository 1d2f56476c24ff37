/*
 * Keeps three parallel bitmap collections (small, normal and large) whose items share one Guid per
 * image, and reads and writes them as the "bitmaps" element of an RUI file. Adding, blank-adding,
 * deleting, clearing and backup calls fan out to all three collections so that an id present in
 * one is expected in the others. GetBitmapForId sits on top of them and builds square bitmaps of
 * any requested width, resampled from the closest-sized collection and kept in a per-id cache that
 * this class owns and disposes. MakeBackup, RestoreBackup and DeleteBackup swap whole collection
 * sets so edits can be rolled back.
 */
using System;
using Rhino;

using System.Drawing;
using System.Xml;

using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using Rhino.DocObjects;
using Rhino.UI.Controls;

namespace Toolbars
{
    sealed class BitmapCollections : IDisposable
    {
        internal enum CollectionImageSize
        {
            Small, Medium, Large
        }

        /// <summary>
        /// One collection per size; the constructor always creates all three, and only Dispose or
        /// RestoreBackup replaces them.
        /// </summary>
        private BitmapCollection m_small_collection;
        private BitmapCollection m_medium_collection;
        private BitmapCollection m_large_collection;
        /// <summary>
        /// Child element names under "bitmaps"; ParseBitmaps and Write both use them, so a written
        /// file parses back into the same collections.
        /// </summary>
        private const string NODE_SMALLCOLLECTION = "small_bitmap";
        private const string NODE_MEDIUMCOLLECTION = "normal_bitmap";
        private const string NODE_LARGECOLLECTION = "large_bitmap";

        public static string RuiFileNodeName { get { return "bitmaps"; } }

        /// <summary>
        /// Returns null instead of throwing when the node is not a "bitmaps" element, compared
        /// ordinally and so case-sensitively; callers must check for null.
        /// </summary>
        public static BitmapCollections CreateFromXmlNode(RuiFile parentFile, XmlNode node)
        {
            if (string.Compare(node.Name, RuiFileNodeName, StringComparison.Ordinal) != 0)
                return null;

            BitmapCollections rc = new BitmapCollections(parentFile);
            rc.ParseBitmaps(node);

            return rc;
        }

        public BitmapCollections(RuiFile file)
        {
            m_small_collection = new BitmapCollection(file, BitmapCollection.SmallBitmapSize);
            m_medium_collection = new BitmapCollection(file, BitmapCollection.NormalBitmapSize);
            m_large_collection = new BitmapCollection(file, BitmapCollection.LargeBitmapSize);
        }

        /// <summary>
        /// The three InternalAppendBlankItems calls run in order small, medium, large, and the
        /// &amp;&amp; chain stops calling later ones once one returns false. The id comes from the
        /// medium collection's AddItem, and the small and large bitmaps are filed under that same
        /// id only when it is non-empty. Guid.Empty is returned whenever any step fails.
        /// </summary>
        public Guid AddItem(Bitmap bmpSmall, Bitmap bmpNormal, Bitmap bmpLarge)
        {
            if (bmpSmall == null)
                throw new ArgumentNullException("bmpSmall");
            if (bmpNormal == null)
                throw new ArgumentNullException("bmpNormal");
            if (bmpLarge == null)
                throw new ArgumentNullException("bmpLarge");

            bool rc1 = m_small_collection.InternalAppendBlankItems(1);
            bool rc2 = rc1 && m_medium_collection.InternalAppendBlankItems(1);
            bool rc3 = rc2 && m_large_collection.InternalAppendBlankItems(1);

            if (rc1 && rc2 && rc3)
            {
                Guid id = m_medium_collection.AddItem(bmpNormal);
                if (Guid.Empty != id)
                {
                    m_small_collection.InternalAddItem(id, bmpSmall);
                    m_large_collection.InternalAddItem(id, bmpLarge);
                }

                return id;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Same steps as the three-bitmap overload, but the one Bitmap object is handed to all
        /// three collections.
        /// </summary>
        public Guid AddItem(Bitmap bitmap)
        {
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");
            
            bool rc1 = m_small_collection.InternalAppendBlankItems(1);
            bool rc2 = rc1 && m_medium_collection.InternalAppendBlankItems(1);
            bool rc3 = rc2 && m_large_collection.InternalAppendBlankItems(1);

            if (rc1 && rc2 && rc3)
            {
                Guid id = m_medium_collection.AddItem(bitmap);
                if (Guid.Empty != id)
                {
                    m_small_collection.InternalAddItem(id, bitmap);
                    m_large_collection.InternalAddItem(id, bitmap);
                }

                return id;
            }

            return Guid.Empty;
        }


        /// <summary>
        /// A single new Guid is given to all three collections so the blank item can be looked up
        /// by the same id in each size.
        /// </summary>
        public Guid AddBlankItem()
        {
            Guid rc = Guid.Empty;
            bool rc1 = m_small_collection.InternalAppendBlankItems(1);
            bool rc2 = rc1 && m_medium_collection.InternalAppendBlankItems(1);
            bool rc3 = rc2 && m_large_collection.InternalAppendBlankItems(1);

            if (rc1 && rc2 && rc3)
            {
                rc = Guid.NewGuid();
                if (rc != Guid.Empty)
                {
                    m_small_collection.AddBlankItem(rc);
                    m_medium_collection.AddBlankItem(rc);
                    m_large_collection.AddBlankItem(rc);
                }
            }

            return rc;
        }

        /// <summary>
        /// The requested size is squared to its smaller side; for example, 40x32 gives reqWidth 32,
        /// and the result is 32x32. Cached bitmaps are matched by width only.
        /// </summary>
        public Bitmap GetBitmapForId(Guid bitmapId, System.Drawing.Size size)
        {
            int reqWidth = Math.Min(size.Width, size.Height);

            // First check the cache for an existing bitmap of the right size
            Bitmap rc = null;
            if (m_bitmap_cache.TryGetValue(bitmapId, out var bitmapList))
            {
                foreach (var bmp in bitmapList)
                {
                    if (bmp.Width == reqWidth)
                    {
                        rc = bmp;
                        break;
                    }
                }
            }

            // If not, create one and add it to the cache
            if (rc == null)
            {
                // Picks a search order that starts with the collection whose size is closest to
                // the request. A reqWidth no larger than the small width tries Small, then Medium,
                // then Large. Up to the normal width it tries Medium first, and anything larger
                // tries Large first. The first collection that yields a bitmap wins.
                var collections = (reqWidth <= BitmapCollection.SmallBitmapSize.Width)
                    ? new CollectionImageSize[] { CollectionImageSize.Small, CollectionImageSize.Medium, CollectionImageSize.Large }
                    : (reqWidth <= BitmapCollection.NormalBitmapSize.Width) 
                        ? new CollectionImageSize[] { CollectionImageSize.Medium, CollectionImageSize.Large, CollectionImageSize.Small }
                        : new CollectionImageSize[] { CollectionImageSize.Large, CollectionImageSize.Medium, CollectionImageSize.Small };

                // Extract the original bitmap from the most suitable size collection
                foreach (CollectionImageSize collectionImageSize in collections)
                {
                    Bitmap bmp = GetBitmapCollection(collectionImageSize).ExtractBitmap(bitmapId);
                    if (bmp != null)
                    {
                        // If we happened on the right size, use it as-is
                        if (bmp.Width == reqWidth)
                        {
                            rc = bmp;
                            break;
                        }

                        // Otherwise, make a nice resampled copy of the right size
                        rc =  new Bitmap(bmp, new System.Drawing.Size(reqWidth, reqWidth));
                        bmp.Dispose();
                        break;
                    }
                }

                // Add the bitmap to the cache
                if (rc != null)
                {
                    // bitmapList is still null when TryGetValue missed, so a list is created on
                    // the first cached width for this id. Later widths are appended to the same
                    // list.
                    if (bitmapList == null)
                    {
                        bitmapList = new List<Bitmap>();
                    }
                    bitmapList.Add(rc);
                    m_bitmap_cache[bitmapId] = bitmapList;
                }
            }

            return rc;
        }

        public bool DrawToolBarItem(Graphics g, Point ptDestination, Guid guid)
        {
            // Draws from whichever collection RuiSettings.ToolBar selects, not from the resampling
            // cache.
            var bmpCollection = GetBitmapCollection(RuiSettings.ToolBar);
            return bmpCollection.DrawItem(g, ptDestination, guid);
        }

        /// <summary>
        /// Any value other than Large or Small, Medium included, yields the normal size.
        /// </summary>
        public static Size BitmapSize(CollectionImageSize bitmap)
        {
            if (bitmap == CollectionImageSize.Large) return BitmapCollection.LargeBitmapSize;
            else if (bitmap == CollectionImageSize.Small) return BitmapCollection.SmallBitmapSize;
            else return BitmapCollection.NormalBitmapSize;
        }

        /// <summary>
        /// Maps 0 to Small and 2 to Large; every other integer, including 1, negatives and values
        /// above 2, maps to Medium.
        /// </summary>
        public static CollectionImageSize CollectionIdFromInt(int i)
        {
            if (i == 0) return CollectionImageSize.Small;
            if (2 == i) return CollectionImageSize.Large;
            return CollectionImageSize.Medium;
        }

        /// <summary>
        /// Returns null only for an enum value outside the three named sizes, such as one cast from
        /// an int; the wrappers below turn that into false or null.
        /// </summary>
        internal BitmapCollection GetBitmapCollection(CollectionImageSize bmp)
        {
            if (bmp == CollectionImageSize.Small) return m_small_collection;
            if (bmp == CollectionImageSize.Large) return m_large_collection;
            if (bmp == CollectionImageSize.Medium) return m_medium_collection;
            return null;
        }

        internal bool ExportToPngFile(CollectionImageSize bmp, string sFileName)
        {
            BitmapCollection bmp_collection = GetBitmapCollection(bmp);
            if (bmp_collection == null) return false;
            return bmp_collection.ExportToPngFile(sFileName);
        }

        public bool Exists(CollectionImageSize bmp, Guid guid)
        {
            BitmapCollection bmp_collection = GetBitmapCollection(bmp);
            return (bmp_collection == null) ? false : bmp_collection.Exists(guid);
        }

        public Bitmap CachedExtractedBitmap(CollectionImageSize bmp, Guid guid)
        {
            BitmapCollection bmp_collection = GetBitmapCollection(bmp);
            return (bmp_collection == null) ? null : bmp_collection.CachedExtractedBitmap(guid);
        }
        public Bitmap ExtractBitmap(CollectionImageSize bmp, Guid guid)
        {
            BitmapCollection bmp_collection = GetBitmapCollection(bmp);
            return (bmp_collection == null) ? null : bmp_collection.ExtractBitmap(guid);
        }

        /// <summary>
        /// A copy is made only when the id has a bitmap in all three sizes; otherwise Guid.Empty is
        /// returned. The copy gets a fresh id from the three-bitmap AddItem.
        /// </summary>
        public Guid CloneBitmap(Guid guid)
        {
            Bitmap small = m_small_collection.CachedExtractedBitmap(guid);
            Bitmap medium = m_medium_collection.CachedExtractedBitmap(guid);
            Bitmap large = m_large_collection.CachedExtractedBitmap(guid);
            if (small != null && medium != null && large != null)
                return AddItem(small, medium, large);
            return Guid.Empty;
        }

        public bool SetItemBitmap(CollectionImageSize imageSize, Guid guid, Bitmap bmp)
        {
            BitmapCollection bmp_collection = GetBitmapCollection(imageSize);
            return (bmp_collection == null) ? false : bmp_collection.SetItemBitmap(guid, bmp);
        }

        /// <summary>
        /// Clearing the id lists would leave cached resamples pointing at removed ids, so the cache
        /// is disposed and emptied as well.
        /// </summary>
        internal void Clear()
        {
            m_small_collection.ClearIdList();
            m_medium_collection.ClearIdList();
            m_large_collection.ClearIdList();
            ClearBitmapCache();
        }

        internal void DeleteItem(Guid guid)
        {
            m_small_collection.DeleteItem(guid);
            m_medium_collection.DeleteItem(guid);
            m_large_collection.DeleteItem(guid);
        }

        /// <summary>
        /// Children with any other name are skipped. A name that appears twice is passed to the
        /// same collection's Parse twice.
        /// </summary>
        private void ParseBitmaps(XmlNode node)
        {
            for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
            {
                switch (n.Name)
                {
                    case NODE_SMALLCOLLECTION:
                        m_small_collection.Parse(n);
                        break;
                    case NODE_MEDIUMCOLLECTION:
                        m_medium_collection.Parse(n);
                        break;
                    case NODE_LARGECOLLECTION:
                        m_large_collection.Parse(n);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes small, normal, large in that order inside one "bitmaps" element, passing the file
        /// version through to each collection.
        /// </summary>
        internal void Write(XmlWriter writer, int fileMajorVersion)
        {
            writer.WriteStartElement(RuiFileNodeName);
            m_small_collection.Write(writer, NODE_SMALLCOLLECTION, fileMajorVersion);
            m_medium_collection.Write(writer, NODE_MEDIUMCOLLECTION, fileMajorVersion);
            m_large_collection.Write(writer, NODE_LARGECOLLECTION, fileMajorVersion);
            writer.WriteEndElement();
        }

        /// <summary>
        ///  IDisposable inmplementation for the BitmapCollections class
        /// </summary>

        public void Dispose()
        {
            // Each field is nulled after disposal so a second Dispose call skips it.
            if (m_small_collection != null)
            {
                m_small_collection.Dispose();
            }
            m_small_collection = null;

            if (m_medium_collection != null)
            {
                m_medium_collection.Dispose();
            }
            m_medium_collection = null;

            if (m_large_collection != null)
            {
                m_large_collection.Dispose();
            }
            m_large_collection = null;

            ClearBitmapCache();
        }

        /// <summary>
        /// Maps an item id to the resampled bitmaps built for it, at most one per width, since
        /// GetBitmapForId reuses a matching width. These bitmaps are owned here and disposed only
        /// by ClearBitmapCache or ClearCachedBitmap.
        /// </summary>
        readonly Dictionary<Guid, List<Bitmap>> m_bitmap_cache = new Dictionary<Guid, List<Bitmap>>();

        void ClearBitmapCache()
        {
            foreach (var listList in m_bitmap_cache.Values)
            {
                foreach (var bmp in listList)
                {
                    bmp.Dispose();
                }
            }
            m_bitmap_cache.Clear();
        }

        /// <summary>
        /// Disposes and drops every cached size for one id; an id with no cache entry is a no-op.
        /// </summary>
        internal void ClearCachedBitmap(Guid id)
        {
            m_bitmap_cache.TryGetValue(id, out var list);
            if (list == null) return;
            foreach (var bmp in list)
            {
                bmp.Dispose();
            }
            m_bitmap_cache.Remove(id);
        }

        internal void MakeBackup()
        {
            // Any earlier backup is disposed first so its clones are not orphaned when the fields
            // are overwritten.
            DeleteBackup();

            m_backup_small_collection = m_small_collection.Clone();
            m_backup_normal_collection = m_medium_collection.Clone();
            m_backup_large_collection = m_large_collection.Clone();
        }

        /// <summary>
        /// Each size is restored on its own: the live collection is disposed and replaced by its
        /// backup. The backup field is then nulled so a later DeleteBackup or RestoreBackup cannot
        /// dispose or reuse the collection that is now live.
        /// </summary>
        internal void RestoreBackup()
        {
            if (m_backup_small_collection != null)
            {
                if (m_small_collection != null)
                {
                    m_small_collection.Dispose();
                }
                m_small_collection = m_backup_small_collection;
                m_backup_small_collection = null;
            }

            if (m_backup_normal_collection != null)
            {
                if (m_medium_collection != null)
                {
                    m_medium_collection.Dispose();
                }
                m_medium_collection = m_backup_normal_collection;
                m_backup_normal_collection = null;
            }

            if (m_backup_large_collection != null)
            {
                if (m_large_collection != null)
                {
                    m_large_collection.Dispose();
                }
                m_large_collection = m_backup_large_collection;
                m_backup_large_collection = null;
            }
        }

        /// <summary>
        /// Disposes whichever backup clones exist and nulls all three, leaving the live collections
        /// untouched.
        /// </summary>
        internal void DeleteBackup()
        {
            if (m_backup_small_collection != null)
            {
                m_backup_small_collection.Dispose();
            }
            m_backup_small_collection = null;

            if (m_backup_normal_collection != null)
            {
                m_backup_normal_collection.Dispose();
            }
            m_backup_normal_collection = null;

            if (m_backup_large_collection != null)
            {
                m_backup_large_collection.Dispose();
            }
            m_backup_large_collection = null;
        }

        private BitmapCollection m_backup_small_collection;
        private BitmapCollection m_backup_normal_collection;
        private BitmapCollection m_backup_large_collection;

    }

}
