/*
 * Collects tab labels that share one group marker, keeping them ordered by chapter sort key after
 * every addition, and animates the marker between collapsed and full size depending on whether it
 * holds any labels.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using System;
using System.Collections.Generic;
using Grasshopper2.UI.Animation;

namespace Grasshopper2.UI.TabbedPanel
{
    public sealed class TabGroup
    {
        public TabGroup()
        {
            Bounds = new(PointF.Empty, new SizeF(40, Layout.TabHeight));
            List = [];
            Shrinkage = Animators.Finished(0F, Duration.Brief, Motion.Linear);
        }
        public RectangleF Bounds { get; internal set; }
        internal Animated<float> Shrinkage { get; set; }
        public void AnimateShrinkage()
        {
            // A new target is queued only when Value1 differs from it, so repeated calls don't
            // restart the animation.
            if (List.Count == 0 && Shrinkage.Value1 != 0F) Shrinkage += 0F;
            else if (List.Count != 0 && Shrinkage.Value1 != 1F) Shrinkage += 1F;
        }
        public int Count => List.Count;
        private List<TabLabel> List { get; }
        public IEnumerable<TabLabel> Tabs { get { for (int i = 0; i < List.Count; ++i) yield return List[i]; } }
        internal void Add(TabLabel label) { List.Add(label); List.Sort((a,b) => a.Chapter.SortKey.CompareTo(b.Chapter.SortKey)); }
        internal void Clear() { List.Clear(); }
    }
}
