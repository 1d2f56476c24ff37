/*
 * Builds an HTML page, or a fragment of one, as indented text in a single StringBuilder. Spans are
 * IDisposable: the constructor writes the opening tag and Dispose writes the closing tag, so
 * nested using blocks nest the markup. BlockSpan raises the shared Indent for its children and
 * lowers it again on Dispose, so spans must be disposed innermost first. The _newLine flag records
 * whether output sits at the start of a line, which decides whether the next write gets the
 * two-spaces-per-level prefix. BeginHead writes the whole head: meta tags, a JSON island holding a
 * placeholder, the page scripts, and a style element holding another placeholder.
 */
using System;
using System.Text;

namespace DocumentationPlatform.Display
{
    /// <summary>
    /// Callers are expected to open BeginHtml, then BeginHead (disposed), then BeginBody, and read
    /// the result with ToString. Nothing checks this order.
    /// </summary>
    public sealed class HtmlBuilder
    {
        // Placeholder keys, replaced when the page is assembled.

        public const string CssKey = @"{{{css}}}";
        public const string TitleKey = @"{{{title}}}";
        /// <summary>
        /// This key sits inside the application/json island, so the text put in its place must
        /// parse as JSON. The page script otherwise falls back to an empty table and attaches no
        /// popups.
        /// </summary>
        public const string PopupsKey = @"{{{popups}}}";

        // The popup table island, read at each page's load.

        const string PopupsId = "term-popups";

        public const string SimpleContentKey = @"{{{simple}}}";
        public const string AdvancedContentKey = @"{{{advanced}}}";
        public const string InternalsKey = @"{{{internals}}}";
        public const string ExternalsKey = @"{{{externals}}}";
        public const string ExamplesKey = @"{{{examples}}}";

        const string PrepareContentFunction = "ghPrepareContent";


        readonly StringBuilder _builder = new();

        /// <summary>
        /// Starts true, so the first write is treated as being at a line start. It is true whenever
        /// the last write ended a line. SelfClosingSpan and the raw CSS write bypass it.
        /// </summary>
        bool _newLine = true;

        /// <summary>
        /// Passing false gives a fragment with no doctype. ConstructAdvancedFrame builds its frames
        /// this way.
        /// </summary>
        public HtmlBuilder(bool includeHtmlCode = true)
        {
            if (includeHtmlCode)
            {
                _builder.AppendLine(@"<!DOCTYPE html>");
            }
        }

        /// <summary>
        /// One level is two spaces, for example Indent 3 gives a six-space prefix. Prefix clamps a
        /// negative Indent to zero, so an extra Dispose does not throw.
        /// </summary>
        int Indent { get; set; } = 0;

        string Prefix => new(' ', Math.Max(Indent, 0) * 2);

        public void Append(string text)
        {
            if (_newLine)
            {
                _builder.Append(Prefix);
            }
            _builder.Append(text);
            // Only a trailing line break counts. For Append("a\nb"), "b" stays unprefixed and the
            // next write continues on its line without a prefix.
            _newLine = text.EndsWith("\n") || text.EndsWith("\r");
            return;
        }

        public void AppendLine()
        {
            // A blank line gets no prefix, so it carries no trailing spaces.
            _builder.AppendLine();
            _newLine = true;
        }

        // Opens a fresh line if output has run on.
        void EnsureLine()
        {
            // This is already true at a line start, so no blank line is added there.
            if (_newLine)
                return;

            _builder.AppendLine();
            _newLine = true;
        }

        public void AppendLine(string text)
        {
            if (_newLine)
            {
                _builder.Append(Prefix);
            }
            // The prefix goes only before the first line of text. Any line breaks inside text keep
            // their own indentation.
            _builder.AppendLine(text);
            _newLine = true;
        }

        public void AppendElement(string tag, string content)
        {
            // Writes the tag, its content and the closing tag on one line. The content is inserted
            // as given, not HTML-encoded.
            using (SingleSpan(tag))
            {
                Append(content);
            }
        }
        public void AppendComment(string text)
        {
            AppendLine($@"<!-- {text} -->");
        }
        public void AppendSpacer()
        {
            // The using block is empty, so this yields an empty spacer div on one line.
            using (SingleSpan("div", ("class", "spacer"))) { };
        }
        private static string CreateAttributeString(params (string key, string value)[] attributes)
        {
            // A params array is null only when a caller passes null explicitly. That case, like an
            // empty array, gives no attributes.
            if (attributes == null)
            {
                return String.Empty;
            }
            if (attributes.Length == 0)
            {
                return String.Empty;
            }
            var sAttributes = new string[attributes.Length];
            for (int i = 0; i < attributes.Length; i++)
            {
                // Values go inside double quotes without escaping, so a value that holds a quote
                // breaks the attribute.
                sAttributes[i] = $@"{attributes[i].key}=""{attributes[i].value}""";
            }
            // The leading space lets the result follow the tag name directly. For example,
            // ("class","spacer") gives ` class="spacer"`.
            return $@" {string.Join(" ", sAttributes)}";
        }
        public IDisposable MultiSpan(string tag, params (string key, string value)[] attributes)
        {
            // A null tag becomes "none" rather than failing.
            return new BlockSpan(this, tag ?? "none", CreateAttributeString(attributes));
        }
        public IDisposable SingleSpan(string tag, params (string key, string value)[] attributes)
        {
            return new ElementSpan(this, tag ?? "none", CreateAttributeString(attributes));
        }
        public void SelfClosingSpan(string tag, params (string key, string value)[] attributes)
        {
            // Once EnsureLine has run, _newLine is true, and the raw write below does not change
            // it. The tag therefore gets no indent prefix, and the next write adds its prefix on
            // this same line.
            EnsureLine();
            var sAttributes = CreateAttributeString(attributes);
            _builder.Append($@"<{tag}{sAttributes}/>");
        }

        public IDisposable BeginHtml()
        {
            // The generation comment becomes the first child of the html element.
            var span = MultiSpan("html", ("lang", "en"));
            AppendAutoComment();
            return span;
        }
        public IDisposable BeginHead()
        {
            // The head span is returned still open, so a caller can add more head content before
            // disposing it.
            var span = MultiSpan("head");

            AppendCharSetMeta();
            AppendCompatibilityMeta();

            // The application/json type keeps the browser from running this block. ghTermPopups
            // reads it by its id at each page's load.
            using (SingleSpan("script", ("type", "application/json"), ("id", PopupsId)))
            {
                Append(PopupsKey);
            }
            
            // ghTermPopups is a const that gets its value as this script runs. ghPrepareContent
            // only calls the functions at window load, after every definition here exists.
            using (MultiSpan("script", ("type", "text/javascript")))
            {
                AppendImageResizeFunction();
                AppendImageCaptionFunction();
                AppendTermPopupFunction();
                AppendDragSourcesFunction();
                AppendPrepareContentFunction();
            }

            using (MultiSpan("style"))
            {
                // This is written straight to the buffer, so the placeholder has no indent prefix.
                // _newLine is then set by hand, because the raw write skips the tracking and the
                // closing tag must start a fresh line.
                _builder.AppendLine(CssKey);
                _newLine = true;
            }

            return span;
        }
        public IDisposable BeginBody()
        {
            return MultiSpan("body", ("onload", $@"altTextToImageCaption();"));
        }
        private void AppendCompatibilityMeta()
        {
            AppendLine(@"<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">");
        }

        private void AppendCharSetMeta()
        {
            this.AppendLine(@"<meta charset=""UTF-8"">");
        }

        private void AppendAutoComment()
        {
            AppendComment($@"Auto-generated using the Grasshopper Documentation Platform");
        }

        private void AppendPrepareContentFunction()
        {
            EnsureLine();
            // Putting ghPrepareContent on window makes it callable again after load. The popup and
            // drag setup guard against being run twice.
            AppendLine(@"window.ghPrepareContent = function() {");
            AppendLine(@"  ghResizePreviews();");
            AppendLine(@"  ghCaptionImages();");
            AppendLine(@"  ghTermPopups();");
            AppendLine(@"  ghDragSources();");
            AppendLine(@"};");
            // The arrow function defers the lookup until load, when window.ghPrepareContent is
            // certain to be set.
            AppendLine(@"window.addEventListener('load', () => window.ghPrepareContent());");
        }

        private void AppendImageResizeFunction()
        {
            EnsureLine();
            AppendLine(@"function ghResizePreviews() {");
            AppendLine(@"  const containers = document.querySelectorAll('.shrink-preview');");
            AppendLine(@"  containers.forEach(container => {");
            AppendLine(@"    const img = container.querySelector('img');");
            AppendLine(@"    if (!img) return;");
            // Each preview is shown at a quarter of its natural width. For example, an 800px image
            // becomes 200px wide.
            AppendLine(@"    const resize = () => { img.style.width = (img.naturalWidth * 0.25) + 'px'; };");
            // An image that is already loaded is sized at once. Otherwise the resize waits for its
            // load event, since naturalWidth is only known then.
            AppendLine(@"    if (img.complete) resize();");
            AppendLine(@"    else img.addEventListener('load', resize);");
            AppendLine(@"  });");
            AppendLine(@"}");
        }

        private void AppendImageCaptionFunction()
        {

            EnsureLine();
            AppendLine(@"function ghCaptionImages() {");

            // Select images whose alt text starts with "Figure " or "Table "
            AppendLine(@"  const imgs = document.querySelectorAll('img[alt^=""Figure ""], img[alt^=""Table ""]');");

            AppendLine(@"  imgs.forEach(img => {");
            AppendLine(@"    const altText = img.alt;");
            AppendLine(@"    if (!altText) return;");

            AppendLine(@"    const caption = document.createElement('div');");
            AppendLine(@"    caption.className = 'image-caption';");
            // textContent puts the alt text in as plain text, never as markup.
            AppendLine(@"    caption.textContent = altText;");

            // Insert the caption immediately after the image
            AppendLine(@"    img.parentNode.insertBefore(caption, img.nextSibling);");
            AppendLine(@"  });");
            AppendLine(@"}");
        }

        private void AppendTermPopupFunction()
        {
            EnsureLine();

            // ghTermPopups builds one shared card and positions it by hand. A link's text lives in the popups
            // island, keyed by the href, so the links still behave as anchors. A spot's text is its own
            // embedded .param-tip.

            AppendLine($@"const ghTermPopups = (() => {{");
            // data maps an href to the card's HTML, popup is the one shared card, and shown is the
            // element whose card is up. These live in the closure, so they survive repeated calls
            // to the returned function.
            AppendLine($@"  let data = {{}}, popup = null, shown = null, showTimer = 0, hideTimer = 0;");
            AppendLine($@"  const cancel = () => {{");
            AppendLine($@"    clearTimeout(showTimer); clearTimeout(hideTimer);");
            AppendLine($@"    showTimer = 0; hideTimer = 0;");
            AppendLine($@"  }};");
            AppendLine($@"  const hide = () => {{ cancel(); shown = null; if (popup) popup.style.display = 'none'; }};");
            AppendLine();
            // Position near the link, below it where it fits and above it otherwise.
            AppendLine($@"  const place = (link) => {{");
            // The card is laid out invisibly at the origin first, so getBoundingClientRect
            // measures its real size before it is placed.
            AppendLine($@"    popup.style.visibility = 'hidden';");
            AppendLine($@"    popup.style.display = 'block';");
            AppendLine($@"    popup.style.left = '0px';");
            AppendLine($@"    popup.style.top = '0px';");
            AppendLine($@"    const margin = 8;");
            AppendLine($@"    const box = link.getBoundingClientRect();");
            AppendLine($@"    const card = popup.getBoundingClientRect();");
            // The card is centred under the link. For example, link left 100 and width 50 with a
            // 200-wide card gives 100 + (50 − 200) / 2 = 25.
            AppendLine($@"    let left = box.left + (box.width - card.width) / 2;");
            // The position is clamped to stay 8px inside both viewport edges. In a 1000px window a
            // 200px card can sit no further left than 792.
            AppendLine($@"    left = Math.max(margin, Math.min(left, window.innerWidth - card.width - margin));");
            AppendLine($@"    let top = box.bottom + margin;");
            AppendLine($@"    if (top + card.height > window.innerHeight - margin) {{");
            AppendLine($@"      const above = box.top - card.height - margin;");
            // If the card fits neither below nor above, it is pinned to the bottom margin, but
            // never above the top margin.
            AppendLine($@"      top = above >= margin ? above : Math.max(margin, window.innerHeight - card.height - margin);");
            AppendLine($@"    }}");
            AppendLine($@"    popup.style.left = left + 'px';");
            AppendLine($@"    popup.style.top = top + 'px';");
            AppendLine($@"    popup.style.visibility = 'visible';");
            AppendLine($@"  }};");
            AppendLine();
            AppendLine($@"  const show = (el, html) => {{");
            // An element with no entry in data, or with no tip, shows nothing and leaves shown
            // unchanged.
            AppendLine($@"    if (!html) return;");
            AppendLine($@"    shown = el;");
            AppendLine($@"    popup.innerHTML = html;");
            AppendLine($@"    place(el);");
            AppendLine($@"  }};");
            AppendLine();
            // Entering arms a delayed show and leaving arms a delayed hide, so re-entering the shown
            // target keeps the card up.
            AppendLine($@"  const attach = (el, content, dwell) => {{");
            AppendLine($@"    el.addEventListener('mouseenter', () => {{");
            AppendLine($@"      cancel();");
            // Re-entering the element whose card is up only cancels the pending hide.
            AppendLine($@"      if (shown === el) return;");
            AppendLine($@"      showTimer = setTimeout(() => show(el, content()), dwell);");
            AppendLine($@"    }});");
            AppendLine($@"    el.addEventListener('mouseleave', () => {{");
            AppendLine($@"      cancel();");
            // The 200ms delay gives a pointer that re-enters the target time to cancel the hide.
            AppendLine($@"      hideTimer = setTimeout(hide, 200);");
            AppendLine($@"    }});");
            AppendLine($@"  }};");
            AppendLine();
            // The listener is added in the capture phase, so a scroll in any nested scroller also
            // hides the card, whose place was computed from viewport coordinates.
            AppendLine($@"  window.addEventListener('scroll', hide, true);");
            AppendLine($@"  document.addEventListener('keydown', (e) => {{ if (e.key === 'Escape') hide(); }});");
            AppendLine();
            AppendLine($@"  return () => {{");
            AppendLine($@"    hide();");
            AppendLine($@"    popup = null;");
            AppendLine($@"    const island = document.getElementById('{PopupsId}');");
            // A missing or empty island parses as '{}'. On bad JSON, data is emptied and the
            // function returns before any card or listener is set up.
            AppendLine($@"    try {{ data = JSON.parse(island && island.textContent ? island.textContent : '{{}}'); }}");
            AppendLine($@"    catch (e) {{ data = {{}}; return; }}");
            AppendLine($@"    const links = document.querySelectorAll('a.term-link');");
            AppendLine($@"    const spots = document.querySelectorAll('.param-spot');");
            // With no links and no spots, no card element is created, and popup stays null.
            AppendLine($@"    if (!links.length && !spots.length) return;");
            AppendLine();
            AppendLine($@"    popup = document.createElement('div');");
            AppendLine($@"    popup.className = 'term-popup';");
            AppendLine($@"    popup.style.display = 'none';");
            // Moving onto the card closes it.
            AppendLine($@"    popup.addEventListener('mouseenter', hide);");
            AppendLine($@"    document.body.appendChild(popup);");
            AppendLine();
            // The key is the raw href attribute, not the resolved URL, so the island's keys must
            // match the attribute text exactly. Links wait 1000ms before showing, spots 150ms.
            AppendLine($@"    links.forEach(link => attach(link, () => data[link.getAttribute('href')], 1000));");
            AppendLine();
            AppendLine($@"    spots.forEach(spot => {{");
            AppendLine($@"      const content = () => {{");
            AppendLine($@"        const tip = spot.querySelector('.param-tip');");
            // With no .param-tip in the spot, null is returned, so show does nothing.
            AppendLine($@"        return tip ? '<p class=""param-card"">' + tip.innerHTML + '</p>' : null;");
            AppendLine($@"      }};");
            AppendLine($@"      attach(spot, content, 150);");
            // Keyboard focus shows the card at once, with no delay, and blur hides it.
            AppendLine($@"      spot.addEventListener('focus', () => {{ cancel(); show(spot, content()); }});");
            AppendLine($@"      spot.addEventListener('blur', hide);");
            AppendLine($@"    }});");
            AppendLine($@"  }};");
            // The outer function runs once, as the script loads, so the scroll and Escape
            // listeners are added only once. ghTermPopups holds the returned setup function.
            AppendLine($@"}})();");
        }

        // Drag to copy: previews, example images and hotspots carry their address as the dragged data.

        private void AppendDragSourcesFunction()
        {
            EnsureLine();

            // A drag that started here sets a flag, so only such drags are accepted as copies on the page.

            AppendLine($@"function ghDragSources() {{");
            // Without text no drag data is set, and the browser's default drag goes on unchanged.
            AppendLine($@"  const start = (e, text, image, dx, dy) => {{");
            AppendLine($@"    if (!text) return;");
            AppendLine($@"    window.ghDragging = true;");
            AppendLine($@"    e.dataTransfer.effectAllowed = 'copy';");
            AppendLine($@"    e.dataTransfer.setData('text/plain', text);");
            // Both formats carry the same address, so a drop target that reads either one gets it.
            AppendLine($@"    e.dataTransfer.setData('text/uri-list', text);");
            AppendLine($@"    if (image) e.dataTransfer.setDragImage(image, dx, dy);");
            AppendLine($@"  }};");
            AppendLine();

            // Each preview wrap is bound once, and its parameter spots drag along with the image.

            AppendLine($@"  document.querySelectorAll('.shrink-preview').forEach(wrap => {{");
            AppendLine($@"    const img = wrap.querySelector('img');");
            // The data-gh-drag flag stops a wrap from being bound twice when ghPrepareContent runs
            // again.
            AppendLine($@"    if (!img || wrap.dataset.ghDrag) return;");
            AppendLine($@"    wrap.dataset.ghDrag = '1';");
            AppendLine($@"    wrap.querySelectorAll('.param-spot').forEach(spot => spot.setAttribute('draggable', 'true'));");
            AppendLine($@"    wrap.addEventListener('dragstart', e => {{");
            AppendLine($@"      const box = img.getBoundingClientRect();");
            // The offset keeps the cursor at the point it grabbed. A press at clientX 150 on an
            // image whose left is 100 gives dx 50.
            AppendLine($@"      start(e, img.src, img, e.clientX - box.left, e.clientY - box.top);");
            AppendLine($@"    }});");
            AppendLine($@"  }});");
            AppendLine();

            AppendLine($@"  document.querySelectorAll('img.example-image').forEach(img => {{");
            AppendLine($@"    img.addEventListener('dragstart', e => start(e, img.src, null, 0, 0));");
            AppendLine($@"  }});");
            // A hotspot drags its own link, with the part of the image under it as the drag image.

            AppendLine($@"  document.querySelectorAll('.hotspot-container').forEach(container => {{");
            AppendLine($@"    const img = container.querySelector('img');");
            AppendLine($@"    container.querySelectorAll('.hotspot-item').forEach(item => {{");
            AppendLine($@"      const link = item.querySelector('a.hot-link');");
            AppendLine($@"      if (!link) return;");
            AppendLine($@"      item.setAttribute('draggable', 'true');");
            AppendLine($@"      item.addEventListener('dragstart', e => {{");
            AppendLine($@"        let ghost = null, dx = 0, dy = 0;");
            // naturalWidth is 0 until the image loads, and then the drag simply has no custom
            // image.
            AppendLine($@"        if (img && img.naturalWidth) {{");
            AppendLine($@"          const ib = img.getBoundingClientRect(), hb = item.getBoundingClientRect();");
            // These scale from displayed pixels to source pixels. For example, natural width 1600
            // shown at 400 gives sx 4, so a hotspot 20px from the image's left edge starts at
            // source x 80.
            AppendLine($@"          const sx = img.naturalWidth / ib.width, sy = img.naturalHeight / ib.height;");
            AppendLine($@"          const canvas = document.createElement('canvas');");
            // Rounded, and at least 1px, so a zero-sized hotspot still gives a valid canvas.
            AppendLine($@"          canvas.width = Math.max(1, Math.round(hb.width));");
            AppendLine($@"          canvas.height = Math.max(1, Math.round(hb.height));");
            AppendLine($@"          try {{");
            AppendLine($@"            canvas.getContext('2d').drawImage(img,");
            AppendLine($@"              (hb.left - ib.left) * sx, (hb.top - ib.top) * sy, hb.width * sx, hb.height * sy,");
            AppendLine($@"              0, 0, canvas.width, canvas.height);");
            AppendLine($@"            canvas.style.position = 'absolute';");
            // The canvas is put in the document off-screen to serve as the drag image, then
            // removed on the next task, after the drag has taken it.
            AppendLine($@"            canvas.style.left = '-10000px';");
            AppendLine($@"            canvas.style.top = '0';");
            AppendLine($@"            document.body.appendChild(canvas);");
            AppendLine($@"            setTimeout(() => canvas.remove(), 0);");
            // The cursor keeps its place on the part of the picture being dragged.

            AppendLine($@"            ghost = canvas; dx = e.clientX - hb.left; dy = e.clientY - hb.top;");
            AppendLine($@"          }} catch (x) {{ ghost = null; }}");  // a tainted canvas just has no custom ghost
            AppendLine($@"        }}");
            // link.href is the resolved absolute URL, unlike the raw attribute the popups are
            // keyed by.
            AppendLine($@"        start(e, link.href, ghost, dx, dy);");

            AppendLine($@"      }});");
            AppendLine($@"    }});");
            AppendLine($@"  }});");
            AppendLine();
            // Only drags started on this page are accepted as copies; every other drag passes straight through.

            AppendLine($@"  if (window.ghDragListening) return;");  // listeners are document-wide, so only once however many pages load into it
            AppendLine($@"  window.ghDragListening = true;");
            // The flag is cleared at every drag end, including a drag that was cancelled.
            AppendLine($@"  document.addEventListener('dragend', () => {{ window.ghDragging = false; }});");
            AppendLine($@"  document.addEventListener('dragover', e => {{");
            AppendLine($@"    if (!window.ghDragging) return;");
            // Cancelling dragover is what makes the page accept a drop, and then only for drags
            // started by start.
            AppendLine($@"    e.preventDefault();");
            AppendLine($@"    e.dataTransfer.dropEffect = 'copy';");
            AppendLine($@"  }});");
            // Cancelling the drop stops the browser from navigating to the dropped address.
            AppendLine($@"  document.addEventListener('drop', e => {{ e.preventDefault(); window.ghDragging = false; }});");
            AppendLine($@"}}");
        }
        /// <summary>
        /// Whitespace or null content gives an empty string, so no frame is written.
        /// </summary>
        internal static string ConstructAdvancedFrame(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return string.Empty;
            }

            // A fresh Guid in "N" form (32 hex digits) gives each frame its own checkbox id, so
            // several frames on one page don't share a toggle.
            var id = $"advanced-toggle-{Guid.NewGuid():N}";
            // Two levels in, to line up with the page content around the frame.

            var html = new HtmlBuilder(false) { Indent = 2 };
            using (html.MultiSpan("div", ("class", "slab advanced-frame")))
            {
                // The label's for attribute ties clicks on the header to this checkbox. Because of
                // SelfClosingSpan's raw write, the label's opening tag follows it on the same
                // line.
                html.SelfClosingSpan("input", ("type", "checkbox"), ("id", id), ("class", "advanced-check"));
                using (html.MultiSpan("label", ("for", id), ("class", "advanced-header")))
                using (html.SingleSpan("span"))
                {
                    html.Append("Advanced Content");
                }
                using (html.MultiSpan("div", ("class", "advanced-content")))
                {
                    // Trimmed, so the content starts on its own line without leading blank lines.

                    content = content.Trim();
                    // Trim drops leading and trailing blank lines. The indent prefix reaches only
                    // the content's first line.
                    html.AppendLine(content);
                }
            }
            // The spacer goes after the frame, at the outer level, not inside it.
            html.AppendSpacer();

            // Headed by a line break.

            return Environment.NewLine + html.ToString();
        }
        /// <summary>
        /// Returns only what has been written so far. Spans not yet disposed stay unclosed in the
        /// text.
        /// </summary>
        public override string ToString()
        {
            return _builder.ToString();
        }
        /// <summary>
        /// Keeps the open tag and its content on the current line. Dispose then writes the closing
        /// tag and ends the line.
        /// </summary>
        private sealed class ElementSpan : IDisposable
        {
            private readonly HtmlBuilder _builder;
            private readonly string _tag;
            public ElementSpan(HtmlBuilder builder, string tag, string attributes)
            {
                _builder = builder;
                _tag = tag;
                _builder.EnsureLine();   // a span may follow output which has run on
                _builder.Append($@"<{_tag}{attributes}>");

            }
            public void Dispose()
            {
                _builder.AppendLine($"</{_tag}>");
            }
        }
        /// <summary>
        /// Puts the opening tag on its own line and indents the children one level deeper. For
        /// example, at Indent 2 the tag gets four spaces and the children six.
        /// </summary>
        private sealed class BlockSpan : IDisposable
        {
            private readonly HtmlBuilder _builder;
            private readonly string _tag;
            public BlockSpan(HtmlBuilder builder, string tag, string attributes)
            {
                _builder = builder;
                _tag = tag;
                _builder.EnsureLine();   // a block span opens on its own line

                _builder.AppendLine($"<{_tag}{attributes}>");
                _builder.Indent += 1;

            }
            public void Dispose()
            {
                // Indent drops before the closing tag is written, so that tag lines up with its
                // opening tag.
                _builder.Indent -= 1;
                _builder.AppendLine($"</{_tag}>");
            }
        }
    }
}
