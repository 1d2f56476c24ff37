/*
 * Builds a three-level tree of chapters, sections and object proxies from ObjectProxies.Chapters,
 * then filters which proxies appear under each section. The constructor keeps two aligned copies
 * of the tree. _filter holds the chapter rows the grid shows, and _set keeps every proxy row per
 * chapter and section so that filtering can be undone. Update rebuilds each section's children
 * from _set through Include, while the fold methods only set Expanded flags on chapter and section
 * rows. The owning form reassigns the store to the grid after each of these calls so the view
 * rereads it.
 */
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Framework;

namespace Grasshopper.UI.Canvas
{
    partial class ObjectBrowserForm
    {
        /// <summary>
        /// Implementation of a store/filtration data model for the
        /// <see cref="ObjectBrowserForm"/> tree grid view.
        /// </summary>
        sealed class ReviewStore : ITreeGridStore<ReviewItem>
        {
            /// <summary>
            /// _set[c][s] holds every proxy row of the c-th kept chapter and its s-th kept section,
            /// in the same order as _filter and that chapter's section children; Update depends on
            /// this alignment.
            /// </summary>
            readonly ReviewItem[][][] _set;
            /// <summary>
            /// The top-level chapter rows exposed through the data store. The array is fixed after
            /// construction; only the section children below these rows change.
            /// </summary>
            ReviewItem[] _filter;
            public ReviewStore()
            {
                var all = new List<ReviewItem>();
                var all2 = new List<ReviewItem[][]>();
                // Counters start at zero and rise only after the empty-title check, so skipped
                // entries leave no gaps: chapters titled "", "A" and "B" are numbered 1 and 2.
                var chapter = 0U;
                foreach (var chap in ObjectProxies.Chapters)
                {
                    // Skip 'empty' categories of the framework.
                    if (string.IsNullOrEmpty(chap.ChapterTitle)) continue;
                    chapter++;
                    // Each row gets an index path: a section row gets the chapter number with its
                    // section number appended, and a proxy row gets both plus its own number, so
                    // the third proxy of the second section in chapter one is labelled (1.2.3).
                    var sections = new int[] { (int)chapter };
                    // Chapters start expanded and sections start collapsed.
                    var citem = new ReviewItem(sections, chap.ChapterTitle, null) {Expanded=true};
                    all.Add(citem);
                    var section = 0U;
                    var all3 = new List<ReviewItem[]>();
                    foreach (var secs in chap.Sections)
                    {
                        // Skip 'empty' categories of the framework.
                        if (string.IsNullOrEmpty(secs.SectionName)) continue;
                        section++;
                        var sitem = new ReviewItem(sections.Append((int)section), null, secs.SectionName) { Expanded = false };
                        citem.Children.Add(sitem);
                        var proxy = 0U;
                        var all4 = new List<ReviewItem>();
                        foreach (var comp in secs.Proxies)
                        {
                            // Skip 'empty' categories of the framework.
                            if (string.IsNullOrEmpty(comp.Nomen.Name)) continue;
                            proxy++;
                            var pitem = new ReviewItem(sections.Append((int)section, (int)proxy), comp);
                            sitem.Children.Add(pitem);
                            // Proxy rows also go into all4, the unfiltered list that Update draws
                            // on after it clears the section's children.
                            all4.Add(pitem);
                        }
                        // A section with no named proxies still adds an empty array, so section
                        // positions in _set stay aligned with the section rows.
                        all3.Add(all4.ToArray());
                    }
                    all2.Add(all3.ToArray());
                }
                _set = all2.ToArray();
                _filter = all.ToArray();
                // All state filters start on, and Update runs once so the children already follow
                // Include at first display; MatchName is still null, so no name filtering applies.
                ShowNeedsReview = true;
                ShowInProgress = true;
                ShowFinished = true;
                ShowReview = true;
                Update();
            }
            ReviewItem IDataStore<ReviewItem>.this[int index] => _filter[index];
            public int Count => _filter.Length;
            public bool ShowNeedsReview { get; set; }
            public bool ShowInProgress { get; set; }
            public bool ShowFinished { get; set; }
            public bool ShowReview { get; set; }
            public string MatchName { get; set; }
            public string MatchUserName { get; set; }
            public string MatchInfo { get; set; }
            public string MatchInputInfo { get; set; }
            public string MatchOutputInfo { get; set; }
            public void Update()
            {
                // Chapter and section rows stay in place; only proxy rows are cleared and
                // re-added, in their original order.
                for (var chap = 0; chap < _filter.Length; chap++)
                {
                    var citem = _filter[chap];
                    for (var sect = 0; sect < citem.Children.Count; sect++)
                    {
                        var sitem = (ReviewItem)citem.Children[sect];
                        sitem.Children.Clear();
                        for (var proxy = 0; proxy < _set[chap][sect].Length; proxy++)
                            if (Include(_set[chap][sect][proxy]))
                                sitem.Children.Add(_set[chap][sect][proxy]);
                    }
                }
            }
            /// <summary>
            /// An item passes unless the Show flag for its state is off, or MatchName has text that
            /// fails WildcardMatch against the proxy name. Items in ReviewState.None have no flag
            /// and pass the state checks.
            /// </summary>
            bool Include(ReviewItem item)
            {
                // Quick exit condition for structural labelling items.
                if (item.Proxy == null) return true;
                // Apply the individual state inclusions.
                if (ShowReview == false && item.State == ReviewState.Review) return false;
                if (ShowFinished == false && item.State == ReviewState.Finished) return false;
                if (ShowInProgress == false && item.State == ReviewState.InProgress) return false;
                if (ShowNeedsReview == false && item.State == ReviewState.Unchecked) return false;
                // Apply any finer matching criteria.
                if (!string.IsNullOrWhiteSpace(MatchName)
                    && MatchName.WildcardMatch(item.Proxy.Nomen.Name) == false) return false;
                return true;
            }
            /// <summary>
            /// Fold shut all of the groupings in the browser.
            /// </summary>
            public void FoldAll()
            {
                for (var chap = 0; chap < _filter.Length; chap++)
                {
                    var citem = _filter[chap];
                    citem.Expanded = false;
                    // Only chapters and sections are folded, because proxy rows have no children.
                    for (var sect = 0; sect < citem.Children.Count; sect++)
                        ((ReviewItem)citem[sect]).Expanded = false;
                }
            }
            /// <summary>
            /// Unfold open all of the groupings in the browser which contain elements, and
            /// fold closed those which are empty.
            /// </summary>
            public void FoldEmpty()
            {
                for (var chap = 0; chap < _filter.Length; chap++)
                {
                    var citem = _filter[chap];
                    // ContainsProxies reflects the last Update, so groups emptied by the filters
                    // close and the rest open.
                    citem.Expanded = citem.ContainsProxies;
                    for (var sect = 0; sect < citem.Children.Count; sect++)
                        ((ReviewItem)citem[sect]).Expanded = ((ReviewItem)citem[sect]).ContainsProxies;
                }
            }
            /// <summary>
            /// Unfold open all of the groupings in the browser.
            /// </summary>
            public void UnfoldAll()
            {
                for (var chap = 0; chap < _filter.Length; chap++)
                {
                    var citem = _filter[chap];
                    citem.Expanded = true;
                    for (var sect = 0; sect < citem.Children.Count; sect++)
                        ((ReviewItem)citem[sect]).Expanded = true;
                }
            }
        }
    }
}
