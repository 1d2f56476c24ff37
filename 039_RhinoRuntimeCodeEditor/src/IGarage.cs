/*
 * Declares a garage of toolboxes, each listing tools that hold code in a given language. The
 * garage is a selectable list of toolboxes that callers grow by appending an editor, a library or
 * a storage site and shrink by dropping them. Each append reports the new toolbox through an out
 * parameter. A toolbox filters its tools by a search term and runs a chosen tool through Operate,
 * optionally reporting progress.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using System;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor
{
    public enum GarageToolBoxKind
    {
        Codes,
        Recents,
        Library,
        Site,
    }

    public enum GarageToolKind
    {
        Bundle,
        Script,
    }

    public interface IGarage : ISelectListAspect<IGarageToolBox>, IAspectWithPrefs
    {
        bool IsBusy { get; }

        IGarageRecents Recents { get; }

        bool TryAppendEditor(IEditor editor, string title, string description,
            out IGarageToolBox box);

        bool TryAppendLib<T>(T library, string title, string description,
            out IGarageToolBox box) where T : ILibrary;


        bool TryAppendSite(IStorageSite site, Uri uri,  string title,
            string description, out IGarageToolBox box);

        //- helps to find site by its base uri?..
        bool TryAppendSite<TParent>(TParent parent, string title,
            string description, out IGarageToolBox box);
        //- outsiders can not add toolboxes of Library and Recent Kind
        //- of course this is automatically managed by the aspect.

        //-----------

        bool TryDropEditor(IEditor editor);

        //- given the library is owned by editor?.. whatever
        bool TryDropLib(ILibrary library);

        /// <summary>
        /// Sites are dropped by their uri, unlike editors and libraries, which are dropped by
        /// instance.
        /// </summary>
        bool TryDropSite(Uri uri);

        /// <summary>
        /// Try forms report success, beside the void forms inherited from IAspectWithPrefs.
        /// </summary>
        bool TryStorePrefs(IAspectPrefs prefs);
        bool TryLoadPrefs(IAspectPrefs prefs);

        MessageStack Messages { get; }
    }

    public interface IGarageTool
    {
        GarageToolKind Kind { get; }

        string Title { get; }
        string Description { get; }

        LanguageSpec LanguageSpec { get; }

        ICode Code { get; }

        bool Matched { get; }

        void Match(string term);
    }

    public interface IGarageToolBox : IListAspect<IGarageTool>
    {
        Uri Base { get; }

        GarageToolBoxKind Kind { get; }

        ICodesAspect Codes { get; }

        string Title { get; }
        string Description { get; }

        bool IsBusy { get; }

        bool HasSearchTerm { get; }
        string SearchTerm { get; set; }

        /// <summary>
        /// Both overloads return a task with a success flag; the second also takes a progress
        /// reporter.
        /// </summary>
        Task<bool> Operate(IGarageTool tool);
        Task<bool> Operate(IGarageTool tool, IProgress<ProgressReport> reporter);
    }
}
