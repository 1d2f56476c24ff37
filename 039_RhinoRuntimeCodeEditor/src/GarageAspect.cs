/*
 * Keeps a script set and an editor script set as selection slots 0 and 1. Assigning either
 * property raises its change notice and then selects that slot, and the index overrides map
 * between slots and fields, passing other indexes to the base list.
 */
using System.Text.Json;
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor
{
    public abstract class GarageAspect : SelectListAspect<ICodesAspect>
    {
        /// <summary>
        /// Fixed slot numbers shared by both setters, GetSelectedIndex and SetSelected.
        /// </summary>
        private enum SelectionIndex
        {
            Code = 0,
            Editor = 1,
        }

        protected ICodesAspect m_scripts;
        protected ICodesAspect m_editorScripts;

        public ICodesAspect Scripts { get => this.m_scripts; set
        {
            // Assigning the same instance again returns early, so the current selection is left
            // unchanged.
            if (this.m_scripts == value) { return; }
            this.m_scripts = value;
            this.OnPropertyChanged(nameof(Scripts));

            this.SetSelected((int)SelectionIndex.Code);
        }}
        public ICodesAspect EditorScripts { get => this.m_editorScripts; set
        {
            if (this.m_editorScripts == value) { return; }
            this.m_editorScripts = value;
            this.OnPropertyChanged(nameof(EditorScripts));

            this.SetSelected((int)SelectionIndex.Editor);
        }}

        protected GarageAspect() : base(0, EqualityComparer<ICodesAspect>.Default) { }

        protected override int GetSelectedIndex()
        {
            // The script slot is checked first, so if both fields hold the same instance, index 0
            // is returned.
            if(this.m_selected == this.m_scripts) { return (int)SelectionIndex.Code; }
            if(this.m_selected == this.m_editorScripts) { return (int)SelectionIndex.Editor; }
            return base.GetSelectedIndex();
        }
        protected override void SetSelected(int index)
        {
            if (SelectionIndex.Code == (SelectionIndex)index) { this.Selected = this.m_scripts; return; }
            if (SelectionIndex.Editor == (SelectionIndex)index) { this.Selected = this.m_editorScripts; return; }
            base.SetSelected(index);
        }
    }
}
