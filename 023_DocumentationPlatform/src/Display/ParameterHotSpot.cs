using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;

namespace DocumentationPlatform.Display
{
    /// <summary>
    /// A region overlaid on an image: one parameter of the method the image
    /// depicts, with a tip card holding its facts and info. Unlike
    /// <see cref="ImageHotSpot"/>, which links from one page to another, a
    /// spot here links to the term page of the parameter's type, if any.
    /// </summary>
    public sealed class ParameterHotSpot
    {
        /// <summary>
        /// Bounds are fractions of the image size, e.g. Left 0.25 gives left:25.00%.
        /// </summary>
        public const string WrapClass = "preview-wrap";

        /// <param name="name">The parameter's own name.</param>
        /// <param name="info">The info text of the parameter.</param>
        /// <param name="typeName">The type whose term page the spot links to; empty when there is none.</param>
        /// <param name="role">"input" or "output"; an input's card also states whether it is required.</param>
        public ParameterHotSpot(RectangleF bounds, string name, string info, string typeName, string role, string access, string requirement)
            : this(bounds, name, info, typeName, role, access, requirement, default)
        {
        }

        public ParameterHotSpot(RectangleF bounds, string name, string info, string typeName, string role, string access, string requirement, (float topLeft, float topRight, float bottomRight, float bottomLeft) corners)
        {
            NormalisedBounds = bounds;
            // The default corners are all zero, which writes no border-radius.
            CornerRadii = corners;
            Name = name ?? string.Empty;
            Info = info;
            TypeName = typeName;
            Role = role ?? string.Empty;
            Access = access;
            Requirement = requirement;
        }

        public RectangleF NormalisedBounds { get; }
        public string Name { get; }
        public string Info { get; }
        public string TypeName { get; }
        public string Role { get; }
        public (float topLeft, float topRight, float bottomRight, float bottomLeft) CornerRadii { get; }
        /// <summary>The parameter's access kind, shown as list, tree or item.</summary>
        public string Access { get; }
        /// <summary>The input's requirement, shown as required, may be null or optional.</summary>
        public string Requirement { get; }

        /// <summary>
        /// Overlays the spots on an image, inside a wrap that anchors them to it.
        /// Returns the image unchanged when there are no spots.
        /// </summary>
        /// <param name="termLink">Maps a type name to its term page's link.</param>
        /// <param name="infoHtml">Turns a parameter's info into html; when it yields nothing the
        /// info is encoded as plain text.</param>
        public static string Wrap(string image, IEnumerable<ParameterHotSpot> spots, Func<string, string> termLink, Func<string, string> infoHtml = null)
        {
            if (spots == null)
            {
                return image;
            }

            var html = new StringBuilder();
            // Null spots are skipped; if every spot is null or the list is empty, the image is
            // returned unwrapped.
            foreach (var spot in spots)
            {
                if (spot == null)
                {
                    continue;
                }
                // A spot without a type, or whose link function returns null, renders as a
                // focusable span instead of a link.
                var href = string.IsNullOrWhiteSpace(spot.TypeName) ? null : termLink?.Invoke(spot.TypeName);

                html.Append(spot.ToHtml(href, infoHtml));
            }

            return html.Length == 0
                ? image
                : $"<div class=\"{WrapClass}\">{image}{html}</div>";
        }

        public string ToHtml(string href, Func<string, string> infoHtml = null)
        {
            var b = NormalisedBounds;
            var style = string.Format(CultureInfo.InvariantCulture
                , "left:{0:F2}%;top:{1:F2}%;width:{2:F2}%;height:{3:F2}%"
                , 100f * b.Left, 100f * b.Top, 100f * b.Width, 100f * b.Height);

            var (tl, tr, br, bl) = CornerRadii;
            if (tl > 0f || tr > 0f || br > 0f || bl > 0f)
            {
                style += string.Format(CultureInfo.InvariantCulture
                    , ";border-radius:{0:F1}px {1:F1}px {2:F1}px {3:F1}px", tl, tr, br, bl);
            }

            // A spot centred in the right half of the image is marked so its tip can open to the left.
            var cx = b.Left + b.Width / 2f;
            // A centre at exactly 0.5 counts as the left half.
            var dir = cx > 0.5f ? " param-spot-r" : string.Empty;
            var tip = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(TypeName)
                ? $"{Name}, {Role}"
                : $"{Name}, {Role}: {TypeName}");

            // The card's content is the descendant .param-tip.
            var inner = TipHtml(infoHtml);

            // The span gets tabindex so it can take focus like the link form; href is inserted
            // unencoded.
            return href is null
                ? $"<span class=\"param-spot{dir}\" style=\"{style}\" tabindex=\"0\" aria-label=\"{tip}\">{inner}</span>"
                : $"<a class=\"param-spot{dir}\" style=\"{style}\" href=\"{href}\" aria-label=\"{tip}\">{inner}</a>";
        }

        string TipHtml(Func<string, string> infoHtml)
        {
            static string H(string t) => WebUtility.HtmlEncode(t ?? string.Empty);

            var facts = new List<string>();
            if (!string.IsNullOrWhiteSpace(TypeName))
            {
                facts.Add(TypeName);
            }

            // Access values other than Twig or Tree, including null, show as item.
            facts.Add(Access == "Twig" ? "list" : Access == "Tree" ? "tree" : "item");
            if (Role == "input")
            {
                // Only inputs state a requirement; any value other than MustExist or MayBeNull
                // shows as optional.
                facts.Add(Requirement == "MustExist" ? "required" : Requirement == "MayBeNull" ? "may be null" : "optional");
            }

            var html = new StringBuilder("<span class=\"param-tip\">");
            html.Append($"<b>{H(Name)}</b> <i>{H(Role)}</i>");
            html.Append($"<span class=\"param-facts\">{H(string.Join(" · ", facts))}</span>");
            if (!string.IsNullOrWhiteSpace(Info))
            {
                var interp = infoHtml?.Invoke(Info);
                // Html from infoHtml is inserted as given; only the fallback is encoded.
                html.Append($"<span class=\"param-info\">{(string.IsNullOrWhiteSpace(interp) ? H(Info) : interp)}</span>");
            }
            html.Append("</span>");
            return html.ToString();
        }
    }

    /// <summary>
    /// Collects the parameter hot spots of one spec.
    /// </summary>
    public sealed class ParameterHotSpotsEventArgs : EventArgs
    {
        readonly List<ParameterHotSpot> _list;

        public ParameterHotSpotsEventArgs(Guid specId)
        {
            SpecId = specId;
            _list = new List<ParameterHotSpot>();
        }

        public Guid SpecId { get; }
        /// <summary>
        /// Returns a copy, so callers cannot change the collected list.
        /// </summary>
        public ParameterHotSpot[] HotSpots => _list.ToArray();
        public int HotSpotCount => _list.Count;

        public void AddHotSpot(ParameterHotSpot spot)
        {
            // Null spots are ignored.
            if (spot != null)
            {
                _list.Add(spot);
            }
        }
    }
}
