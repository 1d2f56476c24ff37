/*
 * Builds the editor help tree for Python's built-in module, whose scope comes from CreateScope.
 * Expanding the library root lists built-in functions directly under the root. It also sorts
 * built-in classes into two doc-link groups, exceptions and other types, by checking whether
 * BaseException appears in each class's __mro__. Expanding one of those groups rebuilds its
 * entries from the same scope, and Reduce clears an expanded root or group. When m_runtime is
 * null, both Expand and Reduce return at once without touching any path.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using IronPython.Runtime;
using IronPython.Runtime.Operations;
using IronPython.Runtime.Types;
using IronPython.Hosting;

using Microsoft.Scripting.Hosting;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.IronPython2.EditorLibs
{
    public class IronPythonHelp : IronPythonEditorLibrary
    {
        #region python mod identifiers
        /// <summary>
        /// Used both as the library name and as the last segment of the base URI, which becomes
        /// "&lt;python&gt;/" under RhinoCode.Base.
        /// </summary>
        protected const string BUILTIN_NAME = "<python>";
        protected const string MRO_ATTR = "__mro__";
        protected const string BASE_EXPT_NAME = "BaseException";

        /// <summary>
        /// Relative URIs for the two groups; entry URIs are formed by appending a class name, e.g.
        /// "builtintypes/" plus "int" gives "builtintypes/int".
        /// </summary>
        protected static readonly Uri s_builtinTUri = new Uri("builtintypes/", UriKind.Relative);
        protected static readonly Uri s_builtinEUri = new Uri("builtinexpts/", UriKind.Relative);
        /// <summary>
        /// Dunder names skipped in both listings.
        /// </summary>
        protected static readonly string[] s_skip = new string[] { "__doc__", "__class__", "__name__" };
        #endregion

        #region python exceptions
        protected readonly object m_baseEx;
        #endregion

        /// <summary>
        /// Builds an instance with no runtime, which backs the shared None property.
        /// </summary>
        private IronPythonHelp( ) : base(StorageExtensions.EmptyUri, BUILTIN_NAME)
        {
            Version = new Version(2, 7, 12);
        }

        public IronPythonHelp(IronPythonRuntime runtime) : base(runtime, new Uri(RhinoCode.Base, BUILTIN_NAME + "/"), BUILTIN_NAME)
        {
            // Looks up the BaseException class object in the engine's built-in module.
            m_baseEx = Python.GetBuiltinModule(m_runtime.ScriptEngine).GetVariable(BASE_EXPT_NAME);
            Version = new Version(2, 7, 12);
        }

        public static IronPythonHelp None { get; } = new IronPythonHelp();

        public override Task Expand(EditorLibraryPath path, CancellationToken token)
        {
            return Expand(path, EditorLibraryFilter.Any, token);
        }

        public override Task Expand(EditorLibraryPath path, EditorLibraryFilter filter, CancellationToken token)
        {
            if (m_runtime == null)
                return Task.CompletedTask;

            switch (path.Kind)
            {
                case EditorLibraryKind.LibraryRoot:
                    ExpandRoot(filter);
                    break;
                case EditorLibraryKind.DocLink:
                    // The exceptions-only listing is chosen only when the path URI equals the
                    // exceptions group URI exactly; any other doc link lists every type.
                    ExpandPath(path, filter, path.Uri.Equals(s_builtinEUri));
                    break;
            }

            return Task.CompletedTask;
        }

        public override Task Reduce(EditorLibraryPath path)
        {
            if (m_runtime == null)
                return Task.CompletedTask;

            switch (path.Kind)
            {
                case EditorLibraryKind.LibraryRoot:
                case EditorLibraryKind.DocLink:
                    path.Reset();
                    break;
            }

            return Task.CompletedTask;
        }

        protected override ScriptScope CreateScope(IronPythonRuntime runtime)
        {
            return Python.GetBuiltinModule(runtime.ScriptEngine);
        }

        /// <summary>
        /// Rebuilds the root from scratch: clears it, then sorts every scope item by key so the
        /// listing order is alphabetical. Names that are skipped or fail the filter are dropped,
        /// and values that are neither built-in functions nor Python types are ignored.
        /// </summary>
        private void ExpandRoot(EditorLibraryFilter filter)
        {
            m_root.Reset();
            var typesPath = new EditorLibraryPath(EditorLibraryKind.DocLink, s_builtinTUri, "Built-in Types", EditorLibraryCard.Empty);
            var expsPath = new EditorLibraryPath(EditorLibraryKind.DocLink, s_builtinEUri, "Built-in Exceptions", EditorLibraryCard.Empty);

            foreach (var item in GetScope().GetItems().OrderBy(p => p.Key))
            {
                string name = item.Key;
                if (s_skip.Contains(name))
                    continue;
                if (!filter.Matches(name))
                    continue;
                object value = item.Value;

                if (value is BuiltinFunction builtinFunction)
                {
                    var card = new EditorLibraryCard(name, builtinFunction.__doc__);
                    var entry = new EditorLibraryEntry(EditorLibraryKind.Function, new Uri(Base, name), name, card);
                    m_root.Add(entry);
                    continue;
                }

                if (!(value is PythonType pType))
                    continue;
                var tcard = new EditorLibraryCard(name, m_ops.GetDocumentation(pType));
#pragma warning disable CS8603 // Possible null reference return.
                // A class counts as an exception when any class in its method resolution order is
                // named BaseException, e.g. ValueError's order ends with BaseException and object,
                // while int's holds only int and object.
                bool isExp = ((IList<object>)m_ops.GetMember(pType, MRO_ATTR)).Cast<dynamic>().Any(t => (string)m_ops.GetMember(t, NAME_ATTR) == BASE_EXPT_NAME);
#pragma warning restore CS8603 // Possible null reference return.
                if (isExp)
                {
                    var iuri = new Uri(s_builtinEUri + name, UriKind.Relative);
                    var expEntry = new EditorLibraryEntry(EditorLibraryKind.DocLink, iuri, name, tcard);
                    expsPath.Add(expEntry);
                }
                else
                {
                    var iuri = new Uri(s_builtinTUri + name, UriKind.Relative);
                    var typEntry = new EditorLibraryEntry(EditorLibraryKind.DocLink, iuri, name, tcard);
                    typesPath.Add(typEntry);
                }
            }
            // A group is attached only when it received entries, so a filter that matches no
            // exception leaves out the exceptions group.
            if (typesPath.Entries.Count > 0)
                m_root.Add(typesPath);
            if (expsPath.Entries.Count > 0)
                m_root.Add(expsPath);
        }

        /// <summary>
        /// Repopulates one group. Unlike the root, it ignores built-in functions and keeps only
        /// Python types. When exceptionsOnly is false, exception classes are listed as well as
        /// plain types.
        /// </summary>
        private void ExpandPath(EditorLibraryPath path, EditorLibraryFilter filter,  bool exceptionsOnly)
        {
            path.Reset();
            foreach (var item in GetScope().GetItems().OrderBy(p => p.Key))
            {
                if (item.Value is not PythonType valueT)
                    continue;
                string name = item.Key;
                if (s_skip.Contains(name))
                    continue;
                if (!filter.Matches(name))
                    continue;
                var card = new EditorLibraryCard(name, m_ops.GetDocumentation(valueT));
                bool isExp = ((IList<object>)m_ops.GetMember(valueT, MRO_ATTR)).Cast<dynamic>().Any(t => (string)m_ops.GetMember(t, NAME_ATTR) == BASE_EXPT_NAME);
                if (exceptionsOnly && isExp || !exceptionsOnly)
                {
                    // The entry URI extends the group's own URI, e.g. "builtinexpts/" plus
                    // "KeyError".
                    var iuri = new Uri(path.Uri + name, UriKind.Relative);
                    var docEntry = new EditorLibraryEntry(EditorLibraryKind.DocLink, iuri, name, card);
                    path.Add(docEntry);
                }
            }
        }
    }
}
