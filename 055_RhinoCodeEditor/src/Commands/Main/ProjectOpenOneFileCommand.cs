/*
 * Opens one specific project from a known uri and lets a list of such commands be filtered by
 * text. The title and uri string are lowercased once in the constructor, so Passes can test them
 * without converting them again on each call.
 */
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code;
using System;
using Rhino.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main
{
    [CommandIdentity("editor.projectOpenOne", CommandExposure.Public)]
    public class ProjectOpenOneFileCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProjectOpenOneCommand<TEditor>, IUriItemCommand where TEditor : IMainEditor
    {
        /// <summary>
        /// Title converted to lower case.
        /// </summary>
        protected string m_filterTitleStr;

        /// <summary>
        /// Uri string converted to lower case.
        /// </summary>
        protected string m_filterUriStr;

        // IUriItemCommand
        public Uri Uri => m_uri;
        public string UriString { get; }

        /// <summary>
        /// Both title and uriString are lowercased here, so either being null throws.
        /// </summary>
        public ProjectOpenOneFileCommand(TEditor editor, string title, Uri uri, string uriString) : base(editor, uri)
        {
            m_filterTitleStr = title.ToLower();
            m_filterUriStr = uriString.ToLower();
            this.Title = title;
            UriString = uriString;
            this.Description = string.Format(Localization.LocalizeString("Open project from {0}", 1131), uri);
        }

        public override bool Passes(string filter)
        {
            // An empty or whitespace filter passes everything; otherwise the filter must occur in
            // one of the lowercased strings. For example, the title MyProj with the filter proj
            // passes because myproj contains proj.
            return string.IsNullOrWhiteSpace(filter)
                || m_filterTitleStr.Contains(filter)
                || m_filterUriStr.Contains(filter);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Opening Project", 1132);
        }
    }
}
