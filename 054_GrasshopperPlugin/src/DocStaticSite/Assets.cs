/*
 * Supplies the static documentation site's stylesheet and browser script as two raw string
 * constants, so both can be written out as plain text. The two halves share conventions: the
 * script toggles the data-theme attribute on the root element, which the stylesheet's dark-palette
 * selectors key on, and it builds search hits with the kind-badge and kind-* classes styled here.
 * It marks the highlighted hit with the sel class and shows or hides the results panel through its
 * hidden property. Relative URLs in the stylesheet (fonts/roboto-*.woff2, g2-mark.svg) resolve
 * against wherever the stylesheet is served from.
 */
namespace DocStaticSite;

/// <summary>
/// Embedded CSS and JS for the static site.
/// </summary>
static class Assets
{
    /// <summary>
    /// Light palette tokens sit on :root. The dark palette applies when the root carries
    /// data-theme="dark", or when the system prefers dark and the root is not marked
    /// data-theme="light", so an explicit choice overrides the system setting either way. Below
    /// 920px the sidebar becomes a fixed drawer moved off-screen, and it slides back in with a
    /// dimming scrim when body has the nav-open class. Advanced sections open without script: a
    /// hidden .advanced-check checkbox drives the arrow of the .advanced-header after it and the
    /// .advanced-content after it through sibling selectors, so both must follow the checkbox under
    /// the same parent.
    /// </summary>
    public const string Css = """
/* ---- Roboto (self-hosted, same face as docs.example) ---------------------- */
@font-face{font-family:'Roboto';font-style:normal;font-weight:400;font-display:swap;src:url("fonts/roboto-400.woff2") format("woff2")}
@font-face{font-family:'Roboto';font-style:normal;font-weight:500;font-display:swap;src:url("fonts/roboto-500.woff2") format("woff2")}
@font-face{font-family:'Roboto';font-style:normal;font-weight:700;font-display:swap;src:url("fonts/roboto-700.woff2") format("woff2")}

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
  --shadow:0 1px 2px rgba(20,30,40,.06),0 4px 16px rgba(20,30,40,.06);
  --topbar-h:56px; --side-w:250px; --measure:56rem;
  --mono:ui-monospace,"SFMono-Regular",Menlo,Consolas,monospace;
  --sans:'Roboto',system-ui,-apple-system,"Segoe UI",Helvetica,Arial,sans-serif;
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
  --shadow:0 1px 2px rgba(0,0,0,.4),0 6px 20px rgba(0,0,0,.35);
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
    --shadow:0 1px 2px rgba(0,0,0,.4),0 6px 20px rgba(0,0,0,.35);
  }
}

/* ---- base ---------------------------------------------------------------- */
*{box-sizing:border-box}
html{scroll-behavior:smooth}
body{margin:0;background:var(--bg);color:var(--fg);font-family:var(--sans);
  font-size:16px;line-height:1.65;-webkit-font-smoothing:antialiased}
a{color:var(--accent);text-decoration:none}
a:hover{text-decoration:underline}
h1,h2,h3,h4{line-height:1.25;font-weight:650;margin:1.6em 0 .5em}
h1{font-size:1.9rem;margin-top:.2em}
h2{font-size:1.4rem}h3{font-size:1.15rem}h4{font-size:1rem}
p{margin:.7em 0}
hr{border:0;border-top:1px dashed var(--line-strong);margin:2em 0}
code{font-family:var(--mono);font-size:.88em;background:var(--code-bg);
  color:var(--code-fg);padding:.1em .35em;border-radius:5px}
sub{line-height:0;font-size:.7em;vertical-align:-.2em}
sup{line-height:0;font-size:.7em;vertical-align:.3em}

/* ---- topbar -------------------------------------------------------------- */
.topbar{position:sticky;top:0;z-index:40;height:var(--topbar-h);display:flex;
  align-items:center;gap:12px;padding:0 16px;background:color-mix(in srgb,var(--bg) 88%,transparent);
  backdrop-filter:saturate(1.4) blur(8px);border-bottom:1px solid var(--line)}
.hamburger{display:none;border:0;background:none;color:var(--fg);font-size:1.3rem;
  cursor:pointer;padding:4px 8px;border-radius:8px}
.hamburger:hover{background:var(--bg-sink)}
.brand{display:flex;align-items:center;gap:11px;color:var(--fg);font-weight:700}
.brand:hover{text-decoration:none}
.brand-mark{display:inline-block;width:46px;height:27px;background:var(--fg);flex:0 0 auto;
  -webkit-mask:url("g2-mark.svg") center/contain no-repeat;mask:url("g2-mark.svg") center/contain no-repeat}
.wordmark{font-size:1.18rem;font-weight:700;letter-spacing:-.02em;line-height:1}
.wordmark i{font-style:normal}
.wordmark .y{color:var(--term)}.wordmark .c{color:var(--accent)}.wordmark .p{color:var(--topic)}
.wordmark sub{color:var(--fg-faint);font-size:.6em;font-weight:700;vertical-align:sub;margin-left:1px}
@media(max-width:560px){.wordmark{font-size:1.02rem}}
.search{position:relative;flex:1;max-width:560px;margin:0 auto}
#search-input{width:100%;height:38px;padding:0 14px;border-radius:10px;
  border:1px solid var(--line-strong);background:var(--bg-soft);color:var(--fg);
  font-size:.95rem;outline:none}
#search-input:focus{border-color:var(--accent);box-shadow:0 0 0 3px var(--accent-soft)}
.theme-toggle{border:0;background:none;color:var(--fg-soft);font-size:1.2rem;cursor:pointer;
  padding:6px 8px;border-radius:8px}
.theme-toggle:hover{background:var(--bg-sink);color:var(--fg)}

.search-results{position:absolute;top:46px;left:0;right:0;background:var(--bg);
  border:1px solid var(--line-strong);border-radius:12px;box-shadow:var(--shadow);
  overflow:hidden;max-height:70vh;overflow-y:auto}
.search-results a{display:flex;align-items:baseline;gap:10px;padding:9px 14px;color:var(--fg)}
.search-results a:hover,.search-results a.sel{background:var(--bg-soft);text-decoration:none}
.search-results .r-title{font-weight:550}
.search-results .r-snip{color:var(--fg-faint);font-size:.82rem;margin-left:auto;
  max-width:45%;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.search-empty{padding:14px;color:var(--fg-faint);font-size:.9rem}

/* ---- layout -------------------------------------------------------------- */
.layout{display:flex;align-items:flex-start}
.sidebar{position:sticky;top:var(--topbar-h);align-self:flex-start;flex:0 0 var(--side-w);
  width:var(--side-w);height:calc(100vh - var(--topbar-h));padding:22px 14px;
  border-right:1px solid var(--line);display:flex;flex-direction:column;gap:20px;overflow-y:auto}
.sidebar nav{display:flex;flex-direction:column;gap:2px}
.sidebar nav a{display:flex;align-items:center;gap:11px;padding:9px 12px;border-radius:9px;
  color:var(--fg-soft);font-weight:500}
.sidebar nav a:hover{background:var(--bg-soft);color:var(--fg);text-decoration:none}
.sidebar nav a.active{background:var(--accent-soft);color:var(--accent);font-weight:600}
.nav-ico{display:inline-grid;place-items:center;width:22px;height:22px;border-radius:6px;
  background:var(--bg-sink);font-size:.8rem;font-weight:700}
.sidebar nav a.active .nav-ico{background:var(--accent);color:#fff}
.sidebar-foot{margin-top:auto;color:var(--fg-faint);font-size:.78rem;line-height:1.5}
.scrim{display:none}

.main{flex:1;min-width:0;padding:26px clamp(16px,4vw,56px) 96px;width:100%}
.content,.index-page,.hero,.cards,.note{max-width:var(--measure);margin-inline:auto}

/* ---- breadcrumb / badges ------------------------------------------------- */
.crumbs{max-width:var(--measure);margin:0 auto 14px;display:flex;align-items:center;gap:10px}
.kind-badge{font-size:.7rem;font-weight:700;text-transform:uppercase;letter-spacing:.06em;
  padding:3px 9px;border-radius:999px;background:var(--bg-sink);color:var(--fg-soft)}
.kind-glossary{background:var(--term-soft);color:var(--term)}
.kind-topics{background:var(--topic-soft);color:var(--topic)}
.kind-components{background:var(--spec-soft);color:var(--spec)}
.crumb-sub{color:var(--fg-faint);font-size:.85rem}

/* ---- content ------------------------------------------------------------- */
.content{font-size:1.02rem}
.content img{display:block;margin:1.2em auto;max-width:100%;height:auto;max-height:76vh;
  border-radius:10px}
.content p img,.content li img,.content td img{display:inline-block;margin:0;height:1.15em;
  width:auto;vertical-align:sub;border-radius:3px}
.image-caption{text-align:center;font-style:italic;color:var(--fg-soft);font-size:.9rem;
  margin:-.4em 0 1.6em;padding:0 1em}
.slab{border:1px solid var(--line-strong);border-radius:12px;background:var(--bg-soft);padding:2px}
.spacer{height:12px}

.missing-image{margin:1.2em auto;display:grid;place-items:center;min-height:120px;
  border:1px dashed var(--line-strong);border-radius:12px;background:var(--bg-soft)}
.missing-badge{color:var(--fg-faint);font-size:.85rem;font-style:italic;padding:1em;text-align:center}
.missing-icon{display:inline-block;width:1.05em;height:1.05em;vertical-align:sub;border-radius:3px;
  border:1px dashed var(--line-strong);background:var(--bg-sink)}
a[data-missing]{color:var(--fg-soft);cursor:default;text-decoration:none;
  border-bottom:1px dotted var(--line-strong)}
a[data-missing]:hover{text-decoration:none}

/* content cross-links */
.doc-link{color:var(--accent);border-radius:4px;padding:0 1px}
.term-link{color:var(--term)}.topic-link{color:var(--topic)}.spec-link{color:var(--spec)}

/* tables */
table{width:100%;border-collapse:collapse;margin:1.4em 0;font-size:.95rem}
th,td{padding:.5em .8em;border-bottom:1px solid var(--line);text-align:left;vertical-align:top}
th{font-weight:600;color:var(--fg-soft);background:var(--bg-soft);border-bottom:1px solid var(--line-strong)}
tr:nth-child(even) td{background:color-mix(in srgb,var(--bg-soft) 55%,transparent)}
.content table{display:block;overflow-x:auto}

/* internals / externals */
.internals,.externals{margin-top:1.4em;font-variant:small-caps;color:var(--fg-faint);font-size:.9rem}
.internals p,.externals p{display:inline;margin-right:12px}
.internals a,.externals a{color:var(--fg-soft)}

/* advanced frame */
.advanced-frame{margin:1.4em 0;border:1px solid var(--line-strong);border-radius:12px;overflow:hidden}
.advanced-check{display:none}
.advanced-header{display:block;padding:10px 14px;background:var(--bg-soft);cursor:pointer;
  font-size:.88rem;font-weight:600;color:var(--fg-soft);text-align:center;user-select:none}
.advanced-header:hover{background:var(--bg-sink)}
.advanced-header::before{content:"▸ ";color:var(--fg-faint)}
.advanced-check:checked ~ .advanced-header::before{content:"▾ "}
.advanced-content{display:none;padding:6px 16px;background:color-mix(in srgb,var(--bg-soft) 50%,transparent)}
.advanced-check:checked ~ .advanced-content{display:block}

/* example previews (rarely present without Grasshopper) */
.hotspot-container{position:relative;display:inline-block;width:100%}
.example-image{width:100%;display:block}
.image-container{position:relative;border:1px solid var(--line-strong);border-radius:10px;
  overflow:hidden;text-align:center}

/* term page */
.word{font-weight:800;font-size:1.9rem;display:inline}
.word-pronunciation{color:var(--fg-faint);margin-left:12px;font-size:1rem}
.word-pronunciation:not(:empty)::before{content:"/"}
.word-pronunciation:not(:empty)::after{content:"/"}
.word-meaning{margin-top:1em;font-size:1.05rem}

/* spec / topic titles */
.spec-title,.topic-title{font-weight:750;font-size:1.9rem;margin-bottom:.1em}
.spec-id{color:var(--fg-faint);font-family:var(--mono);font-size:.78rem;margin-bottom:1.4em;
  word-break:break-all}
.content-advanced{margin-top:1em}

/* ---- landing + index pages ---------------------------------------------- */
.hero{padding:16px 0 8px}
.hero h1{font-size:2.4rem}
.lede{font-size:1.15rem;color:var(--fg-soft);max-width:44rem}
.cards{display:grid;grid-template-columns:repeat(auto-fit,minmax(240px,1fr));gap:16px;margin:8px auto 32px}
.card{display:flex;gap:14px;padding:18px;border:1px solid var(--line);border-radius:14px;
  background:var(--bg-soft);color:var(--fg)}
.card:hover{text-decoration:none;border-color:var(--accent);box-shadow:var(--shadow);transform:translateY(-1px)}
.card{transition:transform .12s ease,box-shadow .12s ease,border-color .12s ease}
.card-ico{flex:0 0 auto;width:42px;height:42px;border-radius:11px;display:grid;place-items:center;
  background:var(--accent);color:#fff;font-size:1.2rem;font-weight:800}
.card-body h3{margin:.1em 0 .1em}
.card-meta{color:var(--fg-faint);font-size:.82rem;margin-bottom:.4em}
.card-body p{margin:0;color:var(--fg-soft);font-size:.92rem}
.note{margin-top:8px;padding:20px 22px;border:1px solid var(--line);border-radius:14px;background:var(--bg-soft)}
.note h2{margin-top:0}
.note p{color:var(--fg-soft)}

.alpha-bar{display:flex;flex-wrap:wrap;gap:6px;margin:1.2em 0 1.8em;
  padding-bottom:1em;border-bottom:1px solid var(--line)}
.alpha-bar a{display:grid;place-items:center;min-width:30px;height:30px;padding:0 6px;border-radius:8px;
  background:var(--bg-soft);color:var(--fg-soft);font-weight:600;font-size:.85rem}
.alpha-bar a:hover{background:var(--accent);color:#fff;text-decoration:none}
.alpha-head{border-bottom:1px solid var(--line);padding-bottom:.2em;color:var(--accent)}
.link-list{list-style:none;padding:0;margin:.6em 0 1.4em}
.link-list li{padding:2px 0}
.link-list.columns{columns:3 200px;column-gap:26px}
.link-list.columns li{break-inside:avoid}

/* ---- responsive ---------------------------------------------------------- */
@media(max-width:920px){
  :root{--side-w:240px}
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
  .hero h1{font-size:1.9rem}
  .link-list.columns{columns:1}
}
""";

    /// <summary>
    /// Images with class alpha-img and a data-alpha mask URL are redrawn once loaded, with each
    /// pixel's alpha set to the mask's luminance, (299R+587G+114B)/1000 truncated. White gives 255
    /// and grey (128,128,128) gives 128. dataset.done is set before the src swap so a later call
    /// skips the image, and a canvas error keeps the opaque image. g2ToggleTheme flips data-theme,
    /// falling back to the system preference when it is unset, and saves the result under g2theme.
    /// Search fetches assets/search.json on the first query, and a failed fetch gives an empty
    /// index. It ranks an exact title match 0, a prefix 1, a substring 2 and a snippet match 3,
    /// breaks ties by shorter title and keeps 25.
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
