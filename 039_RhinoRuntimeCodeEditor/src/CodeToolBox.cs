/*
 * Presents the items of a codes aspect as a list of script tools and runs a selected tool by
 * restoring and running its code. The list is built once in the constructor and rebuilt from
 * scratch on every CollectionChanged event of the codes aspect, until Dispose removes that
 * handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using System.Collections.Specialized;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor
{
    public class CodeToolBox : GarageToolBox
    {
        protected CodeToolBox(GarageToolBoxKind kind, ICodesAspect codes, Uri baseUri, string title, string description) : base(kind, baseUri, codes, title, description)
        {
            // The protected constructor accepts any kind except Site, which is rejected here.
            if(GarageToolBoxKind.Site == kind) {
                throw new ArgumentException("kind can not be GarageToolBoxKind.Site");
            }
            // The list is filled once before subscribing, so the toolbox already shows existing
            // codes when the constructor returns.
            OnCodesChanged();
            m_codes.CollectionChanged += OnCodesChanged;
        }

        public CodeToolBox(ICodesAspect codes, Uri baseUri, string title, string description) : base(GarageToolBoxKind.Codes, baseUri, codes, title, description) {
            OnCodesChanged();
            m_codes.CollectionChanged += OnCodesChanged;
        }

        public override Task<bool> Operate(IGarageTool tool)
        {
            return m_codes.RestoreAndRun(tool.Code);
        }

        public override Task<bool> Operate(IGarageTool tool, IProgress<ProgressReport> reporter)
        {
            return m_codes.RestoreAndRun(tool.Code, reporter);
        }

        protected virtual void OnCodesChanged()
        {
            // Each code item becomes a fresh GarageScript, so rebuilt tools start with Matched set
            // to true whatever SearchTerm currently holds.
            var tools = m_codes.GetItems().Select(i => new GarageScript(i.Code));
            m_items.Reset(tools);
        }

        protected void OnCodesChanged(object _1, NotifyCollectionChangedEventArgs _2)
        {
            OnCodesChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing) {
                // Removing the handler stops the codes aspect from calling back into this toolbox
                // and from keeping it reachable through the event.
                m_codes.CollectionChanged -= OnCodesChanged;
            }
            base.Dispose(disposing);
        }
    }
}
