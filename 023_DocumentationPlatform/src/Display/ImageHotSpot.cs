/*
 * Holds one rectangular hotspot on an image, with bounds given as fractions of the image size. It
 * writes itself as a div placed by percentages, holding its index and a link.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;


namespace DocumentationPlatform.Display
{
    public sealed class ImageHotSpot
    {
        public ImageHotSpot(RectangleF bounds, Guid id, string descriptor, string link)
        {
            Id = id;
            Link = link;
            // A null descriptor becomes a default phrase used in the hover title.
            Descriptor = descriptor ?? "unknown object";
            NormalisedBounds = bounds;
        }

        public RectangleF NormalisedBounds { get; }
        public Guid Id { get; }
        public string Link { get; }
        public string Descriptor { get; }

        internal void AppendToHtml(HtmlBuilder html, string index)
        {
            // Each fraction becomes a percentage with two decimals in the invariant culture, so
            // the separator is always a dot. For example, Left 0.125 gives "12.50%".
            var left = string.Format(CultureInfo.InvariantCulture, "{0:0.00}%", NormalisedBounds.Left * 100);
            var top = string.Format(CultureInfo.InvariantCulture, "{0:0.00}%", NormalisedBounds.Top * 100);
            var width = string.Format(CultureInfo.InvariantCulture, "{0:0.00}%", NormalisedBounds.Width * 100);
            var height = string.Format(CultureInfo.InvariantCulture, "{0:0.00}%", NormalisedBounds.Height * 100);

            using (html.MultiSpan("div",
                ("class", "hotspot-item"),
                ("title", $"Open the specification for the {Descriptor}."),
                ("style", $"left:{left}; top:{top}; width: calc({width} + 2px); height:{height}")))
            {
                html.Append(index);
                // The anchor has no content. ghDragSources finds it by its hot-link class to get
                // the address a drag carries.
                using (html.SingleSpan("a", ("class", "hot-link"), ("href", Link)))
                {

                }
            }
        }
    }
}
