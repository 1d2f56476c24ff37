#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper.UI.Animation;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// Represents a group of tabs.
    /// </summary>
    public sealed class TabGroup
    {
        #region Constructors

        /// <summary>
        /// Instantiate a new group of tabs.
        /// </summary>
        public TabGroup()
        {
            // Width starts at 40 and height at the tab height; the real bounds are assigned later
            // through the internal setter.
            Bounds = new RectangleF(PointF.Empty, new SizeF((float)40, (float)Layout.TabHeight));
            List = new List<TabLabel>();
            // Starts fully shrunk (0) and already finished, so an empty group draws nothing until
            // AnimateShrinkage grows it.
            Shrinkage = Animators.Finished(0f, Duration.Brief, Motion.Linear);
        }

        #endregion

        /// <summary>
        /// The bounds around all tabs within the group.
        /// </summary>
        public RectangleF Bounds { get; internal set; }

        /// <summary>
        /// For animation purposes on the shrinkage of the group when it is included in the target of a drag operation.
        /// </summary>
        internal Animated<float> Shrinkage { get; set; }

        #region Public methods

        /// <summary>
        /// Animates the shrinkage.
        /// </summary>
        public void AnimateShrinkage()
        {
            // An empty group animates towards 0 and a non-empty one towards 1; the value checks
            // stop the animation restarting every call.
            if (List.Count == 0)
            {
                if (Shrinkage.Value1 != (float)0) Shrinkage += (float)0;
            }
            else
            {
                if (Shrinkage.Value1 != (float)1) Shrinkage += (float)1;
            }
            
        }

        #region Public properties

        /// <summary>
        /// The number of tabs within the group.
        /// </summary>
        public int Count => List.Count;

        /// <summary>
        /// Provides a list over the tabs within the tab group.
        /// </summary>
        public IEnumerable<TabLabel> Tabs
        {
            get { for (var i = 0; i < List.Count; i++) yield return List[i]; }
        }

        #endregion

        #endregion

        #region Internal methods

        /// <summary>
        /// Manage the sorted tabs within the group.
        /// </summary>
        private List<TabLabel> List { get; }

        /// <summary>
        /// Internal method to add a tab label to this group.
        /// </summary>
        /// <param name="label">The label to add.</param>
        internal void Add(TabLabel label)
        {
            List.Add(label);
            // Re-sorting after each add keeps tabs ordered by chapter sort key, so Tabs always
            // yields them in that order.
            List.Sort((a, b) => a.Chapter.SortKey.CompareTo(b.Chapter.SortKey));
        }

        /// <summary>
        /// Removes all tabs from the group.
        /// </summary>
        internal void Clear()
        {
            List.Clear();
        }

        #endregion
    }
}
