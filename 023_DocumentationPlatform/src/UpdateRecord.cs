/*
 * Records which content ids were added, removed or updated, using one set for each. An id that is
 * in both the added and removed sets counts as updated: the enumerations and the Was queries leave
 * it out of Added and Removed and report it under Updated. Normalise makes that explicit in the
 * sets themselves, and UpdateFile clears an id from added and removed before marking it updated.
 */
using System.Collections.Generic;

namespace DocumentationPlatform
{
    internal sealed class UpdateRecord
    {
        private readonly HashSet<ContentId> _added
            = new HashSet<ContentId>();
        private readonly HashSet<ContentId> _removed
            = new HashSet<ContentId>();
        private readonly HashSet<ContentId> _updated
            = new HashSet<ContentId>();

        public void AddFile(ContentId id) => _added.Add(id);
        public void RemoveFile(ContentId id) => _removed.Add(id);
        public void UpdateFile(ContentId id)
        {
            _added.Remove(id);
            _removed.Remove(id);
            _updated.Add(id);
        }

        public void AddFile(Content content) => AddFile(new ContentId(content));
        public void RemoveFile(Content content) => RemoveFile(new ContentId(content));
        public void UpdateFile(Content content) => UpdateFile(new ContentId(content));

        /// <summary>
        /// Loops over a copy, because ids are removed from _added inside the loop. Example: an id
        /// in both _added and _removed ends up only in _updated.
        /// </summary>
        public void Normalise()
        {
            foreach (ContentId id in new List<ContentId>(_added))
                if (_removed.Remove(id))
                {
                    _added.Remove(id);
                    _updated.Add(id);
                }
        }

        public IEnumerable<ContentId> Added
        {
            get
            {
                foreach (ContentId id in _added)
                    if (!_removed.Contains(id))
                        yield return id;
            }
        }

        public IEnumerable<ContentId> Removed
        {
            get
            {
                foreach (ContentId id in _removed)
                    if (!_added.Contains(id))
                        yield return id;
            }
        }

        /// <summary>
        /// Lists explicit updates, then ids in both added and removed that are not already in
        /// _updated. This avoids duplicates and gives the same result before or after Normalise.
        /// </summary>
        public IEnumerable<ContentId> Updated
        {
            get
            {
                foreach (ContentId id in _updated)
                    yield return id;
                foreach (ContentId id in _added)
                    if (_removed.Contains(id) && !_updated.Contains(id))
                        yield return id;
            }
        }

        public bool WasAdded(ContentId id)
            => _added.Contains(id) && !_removed.Contains(id);
        public bool WasRemoved(ContentId id)
            => _removed.Contains(id) && !_added.Contains(id);
        public bool WasUpdated(ContentId id)
            => _updated.Contains(id)
            || (_removed.Contains(id) && _added.Contains(id));
    }
}
