/*
 * Keeps a text-change handler attached to every code in the editor's current codes list, so
 * subclasses can react to edits by overriding OnCodeTextChanged. Binding watches the Codes
 * aspect's CodesList. For each new list, the handler is removed from the old list and from all
 * hooked codes, then attached to the new list and its items. Collection change events keep the
 * hooked set in step, and m_hooked records which codes carry the handler so it can be removed
 * later.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class EditorTextCommand<TEditor> : EditorCommand<TEditor>
        where TEditor:IEditor
    {
        protected ICodesList m_codes;
        /// <summary>
        /// Codes currently carrying the handler; this lets the handler be removed even after a code
        /// has left the list.
        /// </summary>
        private readonly List<Code> m_hooked = new List<Code>();

        protected EditorTextCommand()
        {}

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);

            Bind<ICodesList>(c =>
            {
                OnCodesListChanged(c);
            },
            editor.Codes, nameof(ICodesAspect.CodesList));
        }

        protected virtual void OnCodeTextChanged(Code code,
            Code.TextChangedArgs args)
        {}

        protected void OnCodesListChanged(ICodesList c)
        {
            // Same list again: return early so that handlers are not attached a second time.
            if (m_codes == c) return;
            if (m_codes != null)
                ((INotifyCollectionChanged)m_codes).CollectionChanged -= OnCodesChanged;
            // A ToList snapshot is needed because RemoveCodes removes from m_hooked while
            // iterating its argument.
            RemoveCodes(m_hooked.ToList());
            m_codes = c;
            if (m_codes != null)
            {
                AddCodes(m_codes.GetItems());
                ((INotifyCollectionChanged)m_codes).CollectionChanged += OnCodesChanged;
            }
        }

        protected void OnCodesChanged(
            object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move is not handled, since it leaves the same codes in the list.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddCodes(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveCodes(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveCodes(e.OldItems);
                    AddCodes(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no old items, so everything hooked is dropped and the list's
                    // current contents are hooked again.
                    RemoveCodes(m_hooked.ToList());
                    if (m_codes != null)
                        AddCodes(m_codes.GetItems());
                    break;
            }
        }

        protected void AddCodes(IEnumerable items)
        {
            if (items == null) return;
            // OfType skips items that are not Code, including nulls.
            foreach (var code in items.OfType<Code>())
            {
                code.Text.Changed += OnCodeTextChanged;
                m_hooked.Add(code);
            }
        }

        protected void RemoveCodes(IEnumerable items)
        {
            if (items == null) return;
            foreach (var code in items.OfType<Code>())
            {
                code.Text.Changed -= OnCodeTextChanged;
                m_hooked.Remove(code);
            }
        }

        #endregion
    }
}
