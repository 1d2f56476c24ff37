/*
 * Keeps one shared Rhino display conduit that widens each viewport's bounding box to cover the
 * geometry of every registered widget component. Add and Remove maintain the registration set and
 * keep the conduit enabled only while the set is non-empty.
 */
using System.Collections.Generic;
using Rhino.Display;

namespace XformComponents.Widget
{
    class DisplayConduitBoundingBox : DisplayConduit
    {
        // We're using the singleton pattern to force there to only be one instance of this display conduit
        private DisplayConduitBoundingBox()
        {
        }

        private static readonly DisplayConduitBoundingBox Instance = new DisplayConduitBoundingBox();
        /// <summary>
        /// A set, so registering a component twice keeps one entry, and removing an unregistered
        /// one changes nothing.
        /// </summary>
        private static readonly HashSet<ScalarWidgetComponent> Components = new HashSet<ScalarWidgetComponent>();

        public static void Add(ScalarWidgetComponent component)
        {
            Components.Add(component);
            Instance.Enabled = Components.Count > 0;
        }

        public static void Remove(ScalarWidgetComponent component)
        {
            Components.Remove(component);
            Instance.Enabled = Components.Count > 0;
        }

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            foreach (var component in Components)
            {
                e.IncludeBoundingBox(component.GetBoundingBox(e.Viewport, e.Display.DpiScale));
            }
        }
    }
}
