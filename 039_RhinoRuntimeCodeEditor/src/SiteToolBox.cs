/*
 * Lists and runs tools from a library obtained from a storage site. Instances come only from the
 * FromSite factories, because the constructor is protected; the factories query the site for a
 * library at the given URI with no language filter. Load expands the first library path, then
 * turns each child path that holds code into a bundle tool and each code directly under it into a
 * script tool. The combined list is then sorted by title and replaces the items. Running a tool
 * adds its code to the codes aspect, looks the item up, and restores and runs it. Only the site id
 * and base URI are written out.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor
{
    public class SiteToolBox : GarageToolBox
    {
        public static SiteToolBox FromSite(ICodesAspect codes, StorageSiteIdentity siteId, Uri uri, string title, string description)
        {
            // Resolves the site identity through the global site registry, then delegates to the
            // overload that takes a site.
            return FromSite(codes, RhinoCode.StorageSites.OfIdentity(siteId), uri, title, description);
        }

        public static SiteToolBox FromSite(ICodesAspect codes, IStorageSite site, Uri uri, string title, string description)
        {
            var lib = site.QueryFast(uri, LanguageSpec.Any);
            return new SiteToolBox(codes, site, lib, title, description);
        }

        protected readonly IStorageSite m_site;
        protected readonly IStorageSiteFastLibrary m_lib;
        /// <summary>
        /// The kind passed to the base is Site, which CodeToolBox's constructor rejects, so this
        /// type is separate from that one.
        /// </summary>
        protected SiteToolBox(ICodesAspect codes, IStorageSite site, IStorageSiteFastLibrary library, string title, string description) : base(GarageToolBoxKind.Site, library.Base, codes, title, description)
        {
            m_site = site;
            m_lib = library;
        }

        /// <summary>
        /// Same short-circuiting add, find and run sequence as LibToolBox, so a failed add or
        /// lookup returns false without running anything.
        /// </summary>
        public override async Task<bool> Operate(IGarageTool tool)
        {
            return await m_codes.TryAdd(tool.Code) &&
                m_codes.TryFind(tool.Code, out ICodeItem code) &&
                   await m_codes.RestoreAndRun(code);
        }

        public override async Task<bool> Operate(IGarageTool tool, IProgress<ProgressReport> reporter)
        {
            return await m_codes.TryAdd(tool.Code) &&
                m_codes.TryFind(tool.Code, out ICodeItem code) &&
                   await m_codes.RestoreAndRun(code, reporter);
        }

        public async Task Load(CancellationToken token)
        {
            try
            {
                this.IsBusy = true;
                // First throws when the library reports no paths; the catch below logs it and the
                // item list stays as it was.
                var root = m_lib.GetPaths().First();
                await m_lib.Expand(root, token);
                // On cancellation the method returns before Reset, so the previous items are kept;
                // the finally block still clears IsBusy.
                if(token.IsCancellationRequested) return;
                var shelf = m_lib.Traverse(root);
                var tools = new List<GarageTool>();
                foreach(var bundle in shelf.GetPaths()) {
                    await m_lib.Expand(bundle, token);
                    if(token.IsCancellationRequested) return;
                    // Only the first code in a bundle path represents that bundle, and a path with
                    // no code is left out.
                    var c = m_lib.GetCodes(bundle).FirstOrDefault();
                    if(c is not null) tools.Add(new GarageBundle(bundle, c));
                }
                foreach(var c in shelf.GetCodes()) {
                    tools.Add(new GarageScript(c));
                }
                // Bundles and scripts are merged into one list sorted by title with the default
                // string comparer, so for example a script "Array" comes before a bundle "Mesh
                // Tools".
                m_items.Reset(tools.OrderBy(b => b.Title));
            }
            catch(Exception e) {
                RhinoCode.Logger.Error($"Error loading garage site toolbox | {e}");
            }
            finally { this.IsBusy = false; }
        }

        public override void Write(IWriter writer)
        {
            // The keys "site" and "uri" store the site id and the library base URI.
            writer.Write("site", m_site.Id);
            writer.WriteUri("uri", m_lib.Base);
        }
        /// <summary>
        /// Nothing is read back here, so a toolbox is restored only by building a new one through
        /// FromSite.
        /// </summary>
        public override void Read(IReader reader) { }
    }
}
