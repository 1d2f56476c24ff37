/*
 * Holds two constant strings, a stylesheet and a browser script, whose class names, ids and
 * attributes depend on each other. The stylesheet takes every colour from custom properties, and
 * these switch to dark values in two cases: a data-theme="dark" attribute on the root element, or
 * a dark system preference when data-theme is not "light". The script's theme toggle sets that
 * attribute and stores the choice under the g2theme key. The script also builds the single
 * .doc-popup card and adds the nudge and sel classes, which only the stylesheet gives a look to.
 * Its search needs elements with the ids search-input and search-results.
 */
namespace StaticDocumentation;

/// <summary>
/// The bundled design system and site behaviour: the two browser scripts every
/// page carries (alpha compositing, doc popups, theme toggle), and the full
/// Grasshopper 2 docs design with the official palette and light/dark support.
///
/// The colour coding mirrors the in-app documentation exporter precisely: amber
/// (Yellow8/9) marks glossary terms and definitions, cyan (Cyan7–9) marks
/// components and specifications, pink (Pink8/9) marks topics, and the Gray
/// scale carries everything else.
/// </summary>
internal static class Assets
{
    /// <summary>
    /// The dark palette appears twice, and an edit to one copy must go into both. The
    /// [data-theme="dark"] block applies when dark has been set explicitly. The media-query block
    /// applies the same values from the system preference unless data-theme is "light", so an
    /// explicit attribute always wins over the system setting. The advanced frame opens without
    /// script through a hidden checkbox, so the header and content must come after .advanced-check
    /// as siblings for the ~ selectors to match. .param-tip stays hidden because the script copies
    /// its markup into the popup instead. Below 920px the sidebar moves off-canvas and slides back
    /// only while body has the nav-open class.
    /// </summary>
    public const string Css = """
/* ---- web fonts (self-hosted, no third-party requests) -------------------- */
/* Roboto for running text (the face priviza.com uses); Lato for headings.  */
@font-face{font-family:'Roboto';font-style:normal;font-weight:400;font-display:swap;src:url("fonts/roboto-400.woff2") format("woff2")}
@font-face{font-family:'Roboto';font-style:normal;font-weight:500;font-display:swap;src:url("fonts/roboto-500.woff2") format("woff2")}
@font-face{font-family:'Roboto';font-style:normal;font-weight:700;font-display:swap;src:url("fonts/roboto-700.woff2") format("woff2")}
@font-face{font-family:'Lato';font-style:normal;font-weight:700;font-display:swap;src:url("fonts/lato-700.woff2") format("woff2")}
@font-face{font-family:'Lato';font-style:normal;font-weight:900;font-display:swap;src:url("fonts/lato-900.woff2") format("woff2")}

/* ---- design tokens · official Grasshopper 2 palette (OpenColor) ----------- */
/* content colour-code, matching the in-app doc exporter:                      */
/*   glossary/terms = amber (Yellow9) · components/specs = cyan (Cyan8)         */
/*   topics = pink (Pink8) · code = Cyan9 · neutrals = Gray0–9                  */
:root{
  --bg:#ffffff; --bg-soft:#f8f9fa; --bg-sink:#f1f3f5;
  --fg:#212529; --fg-soft:#495057; --fg-faint:#868e96;
  --line:#dee2e6; --line-strong:#ced4da;
  --accent:#0c8599; --accent-soft:#e3fafc;
  --term:#e67700; --term-soft:#fff4e0;
  --topic:#c2255c; --topic-soft:#ffe8f0;
  --spec:#0c8599; --spec-soft:#e3fafc;
  --code-bg:#f1f3f5; --code-fg:#0b7285;
  --shadow:0 1px 2px rgba(20,30,40,.08),0 3px 10px rgba(20,30,40,.06);
  /* corner radii: one small family, so panels read as drawn, not inflated */
  --r-s:2px; --r-m:4px; --r-l:6px;
  /* --measure: the content column (figures, tables, example screenshots may use it all);
     --prose: running text is held to ~60-65 characters, the comfortable reading measure. */
  --topbar-h:48px; --side-w:212px; --measure:44rem; --prose:62ch;
  --mono:ui-monospace,"SFMono-Regular",Menlo,Consolas,monospace;
  --sans:'Roboto',system-ui,-apple-system,"Segoe UI",Helvetica,Arial,sans-serif;
  --display:'Lato',var(--sans);
  --math:"Latin Modern Math","STIX Two Math","Cambria Math",serif;
}
:root[data-theme="dark"], html[data-theme="dark"]{
  --bg:#16191d; --bg-soft:#1b2026; --bg-sink:#21262c;
  --fg:#e9ecef; --fg-soft:#adb5bd; --fg-faint:#727b84;
  --line:#2c333b; --line-strong:#3a424b;
  --accent:#22b8cf; --accent-soft:#0e2a30;
  --term:#fcc419; --term-soft:#33280a;
  --topic:#f06595; --topic-soft:#33101f;
  --spec:#22b8cf; --spec-soft:#0e2a30;
  --code-bg:#21262c; --code-fg:#3bc9db;
  --shadow:0 1px 2px rgba(0,0,0,.4),0 4px 14px rgba(0,0,0,.35);
}
@media (prefers-color-scheme:dark){
  :root:not([data-theme="light"]){
    --bg:#16191d; --bg-soft:#1b2026; --bg-sink:#21262c;
    --fg:#e9ecef; --fg-soft:#adb5bd; --fg-faint:#727b84;
    --line:#2c333b; --line-strong:#3a424b;
    --accent:#22b8cf; --accent-soft:#0e2a30;
    --term:#fcc419; --term-soft:#33280a;
    --topic:#f06595; --topic-soft:#33101f;
    --spec:#22b8cf; --spec-soft:#0e2a30;
    --code-bg:#21262c; --code-fg:#3bc9db;
    --shadow:0 1px 2px rgba(0,0,0,.4),0 4px 14px rgba(0,0,0,.35);
  }
}

/* ---- base ---------------------------------------------------------------- */
*{box-sizing:border-box}
html{scroll-behavior:smooth}
body{margin:0;background:var(--bg);color:var(--fg);font-family:var(--sans);
  font-size:16px;line-height:1.5;-webkit-font-smoothing:antialiased;
  font-kerning:normal;text-rendering:optimizeLegibility}
a{color:var(--accent);text-decoration:none}
a:hover{text-decoration:underline;text-underline-offset:.12em}
/* headings in Lato: a geometric, slightly warmer face than the Roboto body,
   so titles are recognisably titles without shouting. */
h1,h2,h3,h4{font-family:var(--display);line-height:1.2;font-weight:700;letter-spacing:-.012em;
  margin:1.35em 0 .4em;text-wrap:balance}
h1{font-size:1.7rem;margin-top:.2em}
h2{font-size:1.22rem}h3{font-size:1.05rem}h4{font-size:1rem}
p{margin:.55em 0}
ul,ol{padding-left:1.4em}
li{margin:.1em 0}
hr{border:0;border-top:1px solid var(--line-strong);width:3rem;margin:1.3em auto}
code{font-family:var(--mono);font-size:.88em;background:var(--code-bg);
  color:var(--code-fg);padding:.08em .3em;border-radius:var(--r-s)}
sub{line-height:0;font-size:.78em;vertical-align:-.2em}
sup{line-height:0;font-size:.78em;vertical-align:.3em}
/* MathML: browsers shrink script levels to ~71%; a slightly larger base keeps
   subscripts and superscripts in formulas legible. The font stack matches the
   in-app CssBuilder so formulae look the same inside and outside Grasshopper. */
math{font-family:var(--math);font-size:1.12em}
::selection{background:var(--accent-soft)}

/* ---- topbar -------------------------------------------------------------- */
.topbar{position:sticky;top:0;z-index:40;height:var(--topbar-h);display:flex;
  align-items:center;gap:12px;padding:0 14px;background:var(--bg);
  border-bottom:1px solid var(--line)}
.hamburger{display:none;border:0;background:none;color:var(--fg);font-size:1.25rem;
  cursor:pointer;padding:4px 8px;border-radius:var(--r-m)}
.hamburger:hover{background:var(--bg-sink)}
.brand{display:flex;align-items:center;gap:10px;color:var(--fg);font-weight:700}
.brand:hover{text-decoration:none}
.brand-mark{display:inline-block;width:42px;height:25px;background:var(--fg);flex:0 0 auto;
  -webkit-mask:url("g2-mark.svg") center/contain no-repeat;mask:url("g2-mark.svg") center/contain no-repeat}
.wordmark{font-family:var(--display);font-size:1.12rem;font-weight:900;letter-spacing:-.02em;line-height:1}
.wordmark i{font-style:normal}
.wordmark .y{color:var(--term)}.wordmark .c{color:var(--accent)}.wordmark .p{color:var(--topic)}
.wordmark sub{color:var(--fg-faint);font-size:.6em;font-weight:900;vertical-align:sub;margin-left:1px}
@media(max-width:560px){.wordmark{font-size:1rem}}
.search{position:relative;flex:1;max-width:520px;margin:0 auto}
#search-input{width:100%;height:30px;padding:0 12px;border-radius:var(--r-m);
  border:1px solid var(--line-strong);background:var(--bg-soft);color:var(--fg);
  font-size:.92rem;outline:none}
#search-input:focus{border-color:var(--accent);box-shadow:0 0 0 2px var(--accent-soft)}
.theme-toggle{border:0;background:none;color:var(--fg-soft);font-size:1.15rem;cursor:pointer;
  padding:5px 7px;border-radius:var(--r-m)}
.theme-toggle:hover{background:var(--bg-sink);color:var(--fg)}
/* Rhino logo + link to priviza.com, right-aligned. Shown only when it fits:
   full (logo + wordmark) on wide viewports, logo-only on medium, hidden on
   narrow ones where the search box needs the room. */
.rhino-link{display:flex;align-items:center;gap:8px;flex:0 0 auto;padding:4px 8px;border-radius:var(--r-m);
  color:var(--fg-soft);font-weight:600;font-size:.86rem;white-space:nowrap}
.rhino-link:hover{background:var(--bg-sink);color:var(--fg);text-decoration:none}
.rhino-link img{height:24px;width:auto;display:block}
@media(max-width:980px){.rhino-link span{display:none}.rhino-link{padding:4px 6px}}
@media(max-width:640px){.rhino-link{display:none}}

.search-results{position:absolute;top:36px;left:0;right:0;background:var(--bg);
  border:1px solid var(--line-strong);border-radius:var(--r-l);box-shadow:var(--shadow);
  overflow:hidden;max-height:70vh;overflow-y:auto}
.search-results a{display:flex;align-items:baseline;gap:10px;padding:7px 12px;color:var(--fg)}
.search-results a:hover,.search-results a.sel{background:var(--bg-soft);text-decoration:none}
.search-results .r-title{font-weight:550}
.search-results .r-snip{color:var(--fg-faint);font-size:.8rem;margin-left:auto;
  max-width:45%;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.search-empty{padding:12px;color:var(--fg-faint);font-size:.88rem}

/* ---- layout -------------------------------------------------------------- */
.layout{display:flex;align-items:flex-start}
.sidebar{position:sticky;top:var(--topbar-h);align-self:flex-start;flex:0 0 var(--side-w);
  width:var(--side-w);height:calc(100vh - var(--topbar-h));padding:12px 8px;
  border-right:1px solid var(--line);display:flex;flex-direction:column;gap:16px;overflow-y:auto}
.sidebar nav{display:flex;flex-direction:column;gap:1px}
.sidebar nav a{display:block;padding:5px 10px;border-radius:var(--r-s);
  color:var(--fg-soft);font-weight:500;font-size:.92rem}
.sidebar nav a:hover{background:var(--bg-soft);color:var(--fg);text-decoration:none}
/* the active section is marked by a rule at the left edge, not a filled pill */
.sidebar nav a.active{color:var(--accent);font-weight:600;box-shadow:inset 2px 0 0 var(--accent);border-radius:0}
.scrim{display:none}

.main{flex:1;min-width:0;padding:16px clamp(16px,4vw,48px) 56px;width:100%}
.content,.index-page,.hero,.cards,.note{max-width:var(--measure);margin-inline:auto}

/* ---- breadcrumb / badges ------------------------------------------------- */
.crumbs{max-width:var(--measure);margin:0 auto 6px;display:flex;align-items:baseline;gap:10px;font-size:.82rem}
.kind-badge{font-weight:600;color:var(--fg-soft)}
.kind-glossary{color:var(--term)}
.kind-topics{color:var(--topic)}
.kind-components{color:var(--spec)}
.kind-auto{color:var(--fg-faint);font-weight:400;cursor:help}
.kind-badge+.kind-badge::before,.crumb-sub::before{content:"\00b7";margin-right:10px;color:var(--fg-faint)}
.crumb-sub{color:var(--fg-faint)}

/* pages synthesised from the component registry (no authored article yet) */
.auto-note{margin:.2em 0 1.2em;padding:8px 12px;border-left:2px solid var(--line-strong);
  border-radius:var(--r-s);background:var(--bg-soft);color:var(--fg-soft);font-size:.9rem}

/* components index: toolbar tab → panel → components; authored ones marked */
.sub-head{font-family:var(--sans);font-size:.78rem;font-weight:600;color:var(--fg-faint);margin:1.1em 0 .15em;
  text-transform:uppercase;letter-spacing:.08em}
.link-list li.authored a{font-weight:600}
.authored-mark{color:var(--spec);font-size:.5rem;vertical-align:middle;margin-left:6px}

/* ---- content ------------------------------------------------------------- */
.content{font-size:1rem}
/* Running text is held to the reading measure (~60-65 characters) and centred
   in the column: every prose block gets the same width, so left edges stay
   aligned, while figures, tables, code blocks and example screenshots may use
   the full column and centre on the same vertical axis as the text. Index
   pages keep the full width for their multi-column link lists. */
.content:not(.index-page) p,.content:not(.index-page) ul,.content:not(.index-page) ol,
.content:not(.index-page) h1,.content:not(.index-page) h2,.content:not(.index-page) h3,.content:not(.index-page) h4,
.content:not(.index-page) dl,.content:not(.index-page) blockquote,
.content .word-meaning,.content .spec-title,.content .topic-title,.content .spec-id{
  width:min(var(--prose),100%);margin-inline:auto}
.content img{display:block;margin:.9em auto;max-width:100%;height:auto;max-height:76vh;
  border-radius:var(--r-m)}
.content p img,.content li img,.content td img{display:inline-block;margin:0;height:1.15em;
  width:auto;vertical-align:sub;border-radius:var(--r-s)}
.image-caption{text-align:center;font-style:italic;color:var(--fg-soft);font-size:.86rem;
  margin:-.3em 0 1.2em;padding:0 1em}
.slab{border:1px solid var(--line-strong);border-radius:var(--r-l);background:var(--bg-soft);padding:2px}
.spacer{height:10px}

.missing-image{margin:1.1em auto;display:grid;place-items:center;min-height:110px;
  border:1px dashed var(--line-strong);border-radius:var(--r-l);background:var(--bg-soft)}
.missing-badge{color:var(--fg-faint);font-size:.84rem;font-style:italic;padding:1em;text-align:center}
.missing-icon{display:inline-block;width:1.05em;height:1.05em;vertical-align:sub;border-radius:var(--r-s);
  border:1px dashed var(--line-strong);background:var(--bg-sink)}
/* cross-references to components without an authored spec page: plain text
   rather than a dead anchor (Rewriter converts them); hotspot markers for such
   components stay informational (name tooltip) but are not links. */
.doc-dead{color:var(--fg-soft)}
.hotspot-item.hotspot-muted{cursor:default}

/* content cross-links: the prose is dense with them, so they read as plain
   text and only light up (by kind: orange term, topic, spec) on mouseover */
.doc-link{color:inherit;text-decoration:none;border-radius:var(--r-s);padding:0 1px}
.doc-link:hover{text-decoration:underline}
.term-link:hover{color:var(--term)}.topic-link:hover{color:var(--topic)}.spec-link:hover{color:var(--spec)}
.doc-link:not(.term-link):not(.topic-link):not(.spec-link):hover{color:var(--accent)}
/* no pointer, no hover: on phones and tablets the links have to show themselves */
@media(hover:none){.doc-link{color:var(--accent)}}

/* tables: hairlines, no boxes; digits line up */
table{width:100%;border-collapse:collapse;margin:1em 0;font-size:.9rem;font-variant-numeric:tabular-nums}
th,td{padding:.3em .6em;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}
th{font-weight:600;color:var(--fg-soft);border-bottom:1px solid var(--line-strong)}
.content table{display:block;overflow-x:auto}

/* internals / externals */
.internals,.externals{margin-top:1em;font-variant:small-caps;color:var(--fg-faint);font-size:.88rem}
.internals p,.externals p{display:inline;margin-right:12px}
.internals a,.externals a{color:var(--fg-soft)}

/* advanced frame */
.advanced-frame{margin:1.2em 0;border:1px solid var(--line-strong);border-radius:var(--r-l);overflow:hidden}
.advanced-check{display:none}
.advanced-header{display:block;padding:8px 12px;background:var(--bg-soft);cursor:pointer;
  font-size:.86rem;font-weight:600;color:var(--fg-soft);text-align:center;user-select:none}
.advanced-header:hover{background:var(--bg-sink)}
.advanced-header::before{content:"▸ ";color:var(--fg-faint)}
.advanced-check:checked ~ .advanced-header::before{content:"▾ "}
.advanced-content{display:none;padding:6px 14px;background:color-mix(in srgb,var(--bg-soft) 50%,transparent)}
.advanced-check:checked ~ .advanced-content{display:block}

/* example previews (rarely present without Grasshopper) */
.hotspot-container{position:relative;display:inline-block;width:100%}
.example-image{width:100%;display:block}
.image-container{position:relative;border:1px solid var(--line-strong);border-radius:var(--r-m);
  overflow:hidden;text-align:center}
/* per-object hot spots: invisible markers that fade in a numbered, spec-linked
   badge on hover, mirroring the in-app GH2 docs webview. The platform emits each
   .hotspot-item with inline left/top/width/height percentages and an empty
   .hot-link <a> to the spec, so this needs no JavaScript. */
.hotspot-item{position:absolute;display:flex;justify-content:center;align-items:center;
  cursor:help;border:0;border-radius:var(--r-s);font-family:var(--display);font-weight:900;
  font-size:1.15rem;color:var(--spec);background:var(--spec-soft);
  opacity:0;transition:opacity .2s ease}
.hotspot-item:hover{opacity:1}
.hot-link{position:absolute;inset:0;z-index:1}
/* Example files are interactive only inside Grasshopper 2 (drag onto the
   canvas). On the website they are inert pictures, so we overlay a badge that
   points readers to the richer in-app documentation. The wrapper adds no height
   so the hotspot overlay above stays aligned. */
.example-wrap{position:relative;display:block}
.example-badge{position:absolute;top:8px;right:8px;z-index:2;cursor:help;
  font-size:.7rem;font-weight:600;letter-spacing:.02em;padding:2px 7px;border-radius:var(--r-s);
  background:var(--accent-soft);color:var(--accent);border:1px solid var(--accent);opacity:.94}
.example-missing{margin:1.1em auto;display:grid;place-items:center;min-height:110px;
  padding:1em 1.3em;text-align:center;font-style:italic;color:var(--fg-soft);
  border:1px dashed var(--accent);border-radius:var(--r-l);background:var(--accent-soft)}
/* Dragging a preview away does nothing on the website; in Grasshopper 2's own
   documentation it drops the example or the component onto the canvas. The
   browser's image drag is cancelled in script (dragstart), which spares the
   reader the no-drop cursor, and a card says where dragging does work. The
   preview nudges once so that the cancelled drag reads as "heard you". */
.example-image,.preview-wrap img,.shrink-preview img,.hot-link{-webkit-user-drag:none;user-select:none}
.drag-hint b{display:block;margin-bottom:.25em}
@keyframes g2-nudge{0%,100%{transform:none}30%{transform:translateX(-4px)}70%{transform:translateX(4px)}}
.nudge{animation:g2-nudge .3s ease}

/* component preview at the top of a spec page: displayed at its declared 3x
   density (see Rewriter), so it is small and sharp rather than full-pixel-size */
.shrink-preview img{margin:.6em auto 1.1em}
/* parameter capsules in that preview: invisible targets that tint on hover and
   raise a card naming the parameter, its type and what it is for; a click goes
   to the glossary page of the type. Percent geometry from the Rewriter; the card
   is one fixed element the script places, as the in-app viewer does it. */
.preview-wrap{position:relative;display:block;width:fit-content;margin:.6em auto 1.1em}
.preview-wrap img{margin:0}
.param-spot{position:absolute;display:block;color:inherit;cursor:help}
.param-spot:hover,.param-spot:focus-visible{background:color-mix(in srgb,var(--accent) 18%,transparent);
  outline:1px solid var(--accent);text-decoration:none}
.param-tip{display:none}
/* the one floating card: glossary extracts over term links, parameter facts over
   the capsules of a preview; placed by site.js as the in-app viewer places its */
.doc-popup{position:fixed;z-index:10;width:max-content;max-width:min(28rem,calc(100vw - 16px));
  padding:7px 10px;text-align:left;cursor:auto;
  background:var(--bg);color:var(--fg);border:1px solid var(--line-strong);border-radius:var(--r-s);
  box-shadow:var(--shadow);font-size:.84rem;line-height:1.45;font-weight:400;white-space:normal}
.doc-popup>p{margin:0 0 .4em;text-indent:0}
.doc-popup>p:last-child{margin-bottom:0}
.doc-popup b{font-family:var(--display);font-weight:700}
.doc-popup i{color:var(--fg-faint);font-style:normal;margin-left:6px}
.param-facts{display:block;color:var(--fg-soft);font-variant-numeric:tabular-nums}
.param-info{display:block;margin-top:3px}

/* term page */
.word{font-family:var(--display);font-weight:900;font-size:1.7rem;letter-spacing:-.012em;display:inline}
/* word class ("n.", "v.", "adj.") that the term body appends to the word:
   set apart so "Curve" + "n." does not read as "Curven." */
.word-classes{font-family:var(--sans);font-weight:400;font-style:italic;font-size:1rem;color:var(--fg-faint);margin-left:10px;vertical-align:baseline;letter-spacing:0}
.word-pronunciation{color:var(--fg-faint);margin-left:12px;font-size:1rem}
.word-pronunciation:not(:empty)::before{content:"/"}
.word-pronunciation:not(:empty)::after{content:"/"}
.word-meaning{margin-top:.6em;font-size:1rem}

/* spec / topic titles */
.spec-title,.topic-title{font-family:var(--display);font-weight:900;font-size:1.7rem;letter-spacing:-.012em;margin-bottom:.1em}
.spec-id{color:var(--fg-faint);font-family:var(--mono);font-size:.74rem;margin-bottom:1.2em;
  word-break:break-all}
.content-advanced{margin-top:1em}

/* ---- landing + index pages ---------------------------------------------- */
.hero{padding:8px 0 2px}
.hero h1{font-size:1.9rem;font-weight:900}
.lede{font-size:1rem;color:var(--fg-soft);max-width:var(--prose)}
.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(200px,1fr));gap:10px;margin:6px auto 22px}
.card{display:block;padding:12px 14px;border:1px solid var(--line);border-radius:var(--r-m);
  background:var(--bg-soft);color:var(--fg);transition:border-color .12s ease}
.card:hover{text-decoration:none;border-color:var(--accent)}
.card-body h3{margin:0;font-size:1.05rem}
.card-meta{color:var(--fg-faint);font-size:.78rem;margin:.1em 0 .4em;font-variant-numeric:tabular-nums}
.card-body p{margin:0;color:var(--fg-soft);font-size:.88rem}
.note{margin-top:4px;padding-top:12px;border-top:1px solid var(--line)}
.note h2{margin-top:0;font-size:1.05rem}
.note p{color:var(--fg-soft)}

.alpha-bar{display:flex;flex-wrap:wrap;gap:2px;margin:.8em 0 1.2em;
  padding-bottom:.6em;border-bottom:1px solid var(--line)}
.alpha-bar a{display:grid;place-items:center;min-width:22px;height:24px;padding:0 4px;border-radius:var(--r-s);
  color:var(--fg-soft);font-weight:600;font-size:.8rem}
.alpha-bar a:hover{background:var(--accent-soft);color:var(--accent);text-decoration:none}
.alpha-head{border-bottom:1px solid var(--line);padding-bottom:.15em;color:var(--accent)}
.link-list{list-style:none;padding:0;margin:.4em 0 1em;line-height:1.45}
.link-list li{padding:0;margin:0}
.link-list.columns{columns:3 190px;column-gap:24px}
.link-list.columns li{break-inside:avoid}

/* ---- footer: which Rhino / which commits rendered this site --------------- */
.site-foot{max-width:var(--measure);margin:48px auto 0;padding-top:10px;border-top:1px solid var(--line);
  display:flex;flex-wrap:wrap;gap:4px 16px;color:var(--fg-faint);
  font-size:.78rem;line-height:1.6;font-variant-numeric:tabular-nums}
.site-foot a{color:var(--fg-soft)}
.site-foot code{background:none;padding:0}

/* ---- responsive ---------------------------------------------------------- */
@media(max-width:920px){
  :root{--side-w:212px}
  .sidebar{position:fixed;top:var(--topbar-h);left:0;z-index:35;background:var(--bg);
    transform:translateX(-100%);transition:transform .2s ease;box-shadow:var(--shadow)}
  body.nav-open .sidebar{transform:translateX(0)}
  body.nav-open .scrim{display:block;position:fixed;inset:var(--topbar-h) 0 0 0;z-index:30;
    background:rgba(0,0,0,.4)}
  .hamburger{display:block}
  .link-list.columns{columns:2 160px}
}
@media(max-width:600px){
  body{font-size:15px}
  .hero h1{font-size:1.8rem}
  .link-list.columns{columns:1}
}
@media(prefers-reduced-motion:reduce){
  .nudge{animation:none}
  html{scroll-behavior:auto}
  .hotspot-item,.card,.sidebar{transition:none}
}
""";

    /// <summary>
    /// Alpha compositing turns each mask pixel into alpha with luminance weights. A mid-gray pixel
    /// (128,128,128) gives 128*1000/1000 = 128, half opaque. dataset.done marks an image as already
    /// composited, and a canvas error leaves the opaque colour image in place. The popup is first
    /// measured while hidden at 0,0. It is then centred under its target, kept 8px from the
    /// viewport edges and moved above the target when it would overflow below. Search fetches
    /// assets/search.json once and treats a failed fetch as an empty index. It ranks exact, prefix,
    /// title and snippet matches 0 to 3, breaks ties in favour of the shorter title and keeps the
    /// first 25.
    /// </summary>
    public const string Js = """
// alpha compositing ---------------------------------------------------------
// Images shipped as colour.jpg + colour.alpha.jpg (grayscale mask, white =
// opaque). Composite them into a transparent image at runtime so they sit over
// the theme background, no build-time image library needed.
(function(){
  function composite(img){
    if(img.dataset.done) return;
    var maskSrc=img.getAttribute('data-alpha'); if(!maskSrc) return;
    var w=img.naturalWidth, h=img.naturalHeight; if(!w||!h) return;
    var mask=new Image();
    mask.onload=function(){
      try{
        var cc=document.createElement('canvas');cc.width=w;cc.height=h;
        var cx=cc.getContext('2d');cx.drawImage(img,0,0,w,h);
        var cd=cx.getImageData(0,0,w,h);
        var mc=document.createElement('canvas');mc.width=w;mc.height=h;
        var mx=mc.getContext('2d');mx.drawImage(mask,0,0,w,h);
        var md=mx.getImageData(0,0,w,h).data,d=cd.data;
        for(var i=0;i<d.length;i+=4){ d[i+3]=(md[i]*299+md[i+1]*587+md[i+2]*114)/1000|0; }
        cx.putImageData(cd,0,0);
        img.dataset.done='1';
        img.src=cc.toDataURL('image/png');
      }catch(e){/* leave the opaque colour image in place */}
    };
    mask.src=maskSrc;
  }
  function run(){
    document.querySelectorAll('img.alpha-img').forEach(function(img){
      if(img.complete && img.naturalWidth) composite(img);
      else img.addEventListener('load',function(){composite(img);},{once:true});
    });
  }
  if(document.readyState!=='loading') run(); else document.addEventListener('DOMContentLoaded',run);
})();

// popups ---------------------------------------------------------------------
// One floating card, as the in-app viewer has it: a glossary extract over a term
// link, the parameter facts over a capsule of a component preview. Placed below
// its target, above it when the page has run out of room, and clamped so that a
// target near an edge cannot push the card off-screen. Extracts travel with the
// page in a data island keyed by the link's own href; a parameter target carries
// its content in its own hidden markup. Unlike the in-app viewer, the website
// shows a card the moment the pointer arrives: a browser reader expects that.
(function(){
  var data={},popup=null,shown=null,showTimer=0,hideTimer=0,margin=8,sticky=false;
  function cancel(){clearTimeout(showTimer);clearTimeout(hideTimer);showTimer=0;hideTimer=0;}
  function hide(){cancel();shown=null;sticky=false;if(popup)popup.style.display='none';}
  function leave(){if(!sticky)hide();}
  function place(el){
    popup.style.visibility='hidden';popup.style.display='block';
    popup.style.left='0px';popup.style.top='0px';
    var box=el.getBoundingClientRect(),card=popup.getBoundingClientRect();
    var left=box.left+(box.width-card.width)/2;
    left=Math.max(margin,Math.min(left,window.innerWidth-card.width-margin));
    var top=box.bottom+margin;
    if(top+card.height>window.innerHeight-margin){
      var above=box.top-card.height-margin;
      top=above>=margin?above:Math.max(margin,window.innerHeight-card.height-margin);
    }
    popup.style.left=left+'px';popup.style.top=top+'px';
    popup.style.visibility='visible';
  }
  function show(el,html){if(!html)return;shown=el;popup.innerHTML=html;place(el);}
  function attach(el,content,dwell){
    el.addEventListener('mouseenter',function(){cancel();if(shown===el)return;showTimer=setTimeout(function(){show(el,content());},dwell);});
    el.addEventListener('mouseleave',function(){cancel();hideTimer=setTimeout(hide,200);});
  }
  function run(){
    var links=document.querySelectorAll('a.term-link'),spots=document.querySelectorAll('.param-spot');
    var drags=document.querySelectorAll('.example-wrap,.preview-wrap,.shrink-preview');
    if(!links.length&&!spots.length&&!drags.length) return;
    var island=document.getElementById('term-popups');
    try{data=JSON.parse(island&&island.textContent?island.textContent:'{}');}catch(e){data={};}
    popup=document.createElement('div');popup.className='doc-popup';
    popup.style.display='none';popup.addEventListener('mouseenter',leave);
    document.body.appendChild(popup);
    window.addEventListener('scroll',hide,true);
    document.addEventListener('keydown',function(e){if(e.key==='Escape')hide();});
    document.addEventListener('pointerdown',function(e){if(sticky&&!popup.contains(e.target))hide();});
    links.forEach(function(link){attach(link,function(){return data[link.getAttribute('href')];},0);});
    spots.forEach(function(spot){
      var content=function(){var tip=spot.querySelector('.param-tip');return tip?'<p class="param-card">'+tip.innerHTML+'</p>':null;};
      attach(spot,content,0);
      spot.addEventListener('focus',function(){cancel();show(spot,content());});
      spot.addEventListener('blur',hide);
    });
    // A drag attempt on a preview: no browser drag (so no no-drop cursor), a nudge,
    // and the card at the pointer saying where dragging does work. The badge on an
    // example raises the same card on a click.
    var EXAMPLE='<p class="drag-hint"><b>Dragging works inside Grasshopper 2.</b>'+
      'Open this page in the documentation built into Grasshopper 2 and drag the example onto the canvas: '+
      'it loads and runs there. On the website it is a picture.</p>';
    var COMPONENT='<p class="drag-hint"><b>Dragging works inside Grasshopper 2.</b>'+
      'Open this page in the documentation built into Grasshopper 2 and drag the component onto the canvas: '+
      'it is placed there, ready to wire up. On the website it is a picture.</p>';
    function hint(wrap,x,y){
      cancel();
      var at={getBoundingClientRect:function(){return {left:x-6,right:x+6,top:y-6,bottom:y+6,width:12,height:12};}};
      show(at,wrap.classList.contains('example-wrap')?EXAMPLE:COMPONENT);
      sticky=true;hideTimer=setTimeout(hide,8000);
      var target=wrap.querySelector('img')||wrap;
      target.classList.remove('nudge');void target.offsetWidth;target.classList.add('nudge');
    }
    drags.forEach(function(wrap){
      wrap.addEventListener('dragstart',function(e){e.preventDefault();hint(wrap,e.clientX,e.clientY);});
      var badge=wrap.querySelector('.example-badge');
      if(badge)badge.addEventListener('click',function(e){e.preventDefault();hint(wrap,e.clientX,e.clientY);});
    });
  }
  if(document.readyState!=='loading') run(); else document.addEventListener('DOMContentLoaded',run);
})();

// theme toggle -------------------------------------------------------------
function g2ToggleTheme(){
  var root=document.documentElement;
  var cur=root.dataset.theme;
  if(!cur){
    cur=window.matchMedia&&window.matchMedia('(prefers-color-scheme:dark)').matches?'dark':'light';
  }
  var next=cur==='dark'?'light':'dark';
  root.dataset.theme=next;
  try{localStorage.setItem('g2theme',next);}catch(e){}
}

// client-side search --------------------------------------------------------
(function(){
  var input=document.getElementById('search-input');
  var panel=document.getElementById('search-results');
  if(!input||!panel) return;
  var index=null, sel=-1, current=[];

  var ROOT=(window.__DOCROOT||'');
  function load(cb){
    if(index){cb();return;}
    fetch(ROOT+'assets/search.json').then(function(r){return r.json();}).then(function(d){
      index=d; cb();
    }).catch(function(){ index=[]; cb(); });
  }
  var BADGE={term:'Glossary',topic:'Topic',spec:'Component'};
  var CLS={term:'kind-glossary',topic:'kind-topics',spec:'kind-components'};

  function score(e,q){
    var t=e.t.toLowerCase();
    if(t===q) return 0;
    if(t.indexOf(q)===0) return 1;
    if(t.indexOf(q)>-1) return 2;
    if((e.x||'').toLowerCase().indexOf(q)>-1) return 3;
    return 99;
  }
  function render(list){
    current=list;
    if(!list.length){panel.innerHTML='<div class="search-empty">No matches.</div>';panel.hidden=false;return;}
    var h='';
    for(var i=0;i<list.length;i++){
      var e=list[i];
      h+='<a href="'+ROOT+e.u+'" data-i="'+i+'">'+
         '<span class="kind-badge '+(CLS[e.k]||'')+'">'+(BADGE[e.k]||e.k)+'</span>'+
         '<span class="r-title">'+esc(e.t)+'</span>'+
         '<span class="r-snip">'+esc((e.x||'').slice(0,80))+'</span></a>';
    }
    panel.innerHTML=h;panel.hidden=false;sel=-1;
  }
  function esc(s){return (s||'').replace(/[&<>"]/g,function(c){return{'&':'&amp;','<':'&lt;','>':'&gt;','"':'&quot;'}[c];});}

  function run(){
    var q=input.value.trim().toLowerCase();
    if(q.length<1){panel.hidden=true;return;}
    load(function(){
      var res=index.map(function(e){return{e:e,s:score(e,q)};})
                   .filter(function(o){return o.s<99;})
                   .sort(function(a,b){return a.s-b.s||a.e.t.length-b.e.t.length;})
                   .slice(0,25).map(function(o){return o.e;});
      render(res);
    });
  }
  input.addEventListener('input',run);
  input.addEventListener('focus',function(){if(input.value.trim())run();});
  input.addEventListener('keydown',function(ev){
    if(panel.hidden) return;
    var items=panel.querySelectorAll('a');
    if(ev.key==='ArrowDown'){ev.preventDefault();sel=Math.min(sel+1,items.length-1);}
    else if(ev.key==='ArrowUp'){ev.preventDefault();sel=Math.max(sel-1,0);}
    else if(ev.key==='Enter'){
      if(sel>=0&&items[sel]){location.href=items[sel].getAttribute('href');}
      else if(current[0]){location.href=ROOT+current[0].u;}
      return;
    }
    else if(ev.key==='Escape'){panel.hidden=true;input.blur();return;}
    else return;
    items.forEach(function(a){a.classList.remove('sel');});
    if(items[sel]){items[sel].classList.add('sel');items[sel].scrollIntoView({block:'nearest'});}
  });
  document.addEventListener('click',function(ev){
    if(!panel.contains(ev.target)&&ev.target!==input) panel.hidden=true;
  });
})();
""";
}
