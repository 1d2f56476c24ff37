/*
 * Builds the editor help tree for one named Python module. The module is imported by running an
 * "import" script whose scope is kept, and its module object is then read from that scope.
 * Expanding a module first lists the methods and properties of its class. It then walks the
 * module's dictionary in key order and adds submodules as expandable library paths and Python
 * functions as entries. Each listed submodule is stored in m_modules under its URI, so a later
 * Expand on that URI expands the submodule instead of the root. Names in sys.builtin_module_names
 * are never listed, and ListImportedModules and ListStrict narrow what the dictionary walk
 * includes.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;

using IronPython.Runtime;
using IronPython.Runtime.Types;
using IronPython.Hosting;

using Microsoft.Scripting.Hosting;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.IronPython2.EditorLibs
{
    public class IronPythonModuleHelp : IronPythonEditorLibrary
    {
        #region built-in python modules
        protected const string BUILDIN_MODULES_NAME = "builtin_module_names";
        /// <summary>
        /// Filled from sys.builtin_module_names when a runtime is given, and empty otherwise.
        /// </summary>
        protected readonly string[] m_builtin_module_names;

        public static IronPythonModuleHelp None(string moduleName) => new IronPythonModuleHelp(moduleName);
        #endregion

        /// <summary>
        /// Maps submodule path URIs to the module objects found while expanding. Entries are added
        /// or overwritten on each expansion and never removed.
        /// </summary>
        protected readonly Dictionary<Uri, PythonModule> m_modules = new Dictionary<Uri, PythonModule>();

        /// <summary>
        /// When false, submodules found in a module's dictionary are not listed at all.
        /// </summary>
        public bool ListImportedModules { get; set; } = true;

        /// <summary>
        /// When true, only submodules whose dotted name starts with the parent's name plus a dot
        /// are listed. Functions whose __module__ string differs from the parent's name are also
        /// skipped.
        /// </summary>
        public bool ListStrict { get; set; } = true;

        /// <summary>
        /// Constructor without a runtime, used by None; the built-in name list stays empty.
        /// </summary>
        public IronPythonModuleHelp(string moduleName) : base(new Uri(RhinoCode.Base, moduleName + "/"), moduleName)
        {
            m_builtin_module_names = Array.Empty<string>();
        }

        public IronPythonModuleHelp(IronPythonRuntime runtime, string moduleName) : base(runtime, new Uri(RhinoCode.Base, moduleName + "/"), moduleName)
        {
            var ctxSys = Python.GetSysModule(runtime.ScriptEngine);
            // Converts each tuple item to a string; an item that is not a string becomes null.
            m_builtin_module_names = (ctxSys.GetVariable(BUILDIN_MODULES_NAME) as PythonTuple)
                .Select(p => p as string).ToArray();
        }

        public override Task Expand(EditorLibraryPath path, CancellationToken token)
        {
            return Expand(path, EditorLibraryFilter.Any, token);
        }

        public override Task Expand(EditorLibraryPath path, EditorLibraryFilter filter, CancellationToken token)
        {
            if (m_runtime == null)
                return Task.CompletedTask;

            if (path.Kind == EditorLibraryKind.LibraryRoot)
            {
                // A URI recorded for a submodule during an earlier expansion is expanded as that
                // submodule. Any other root URI rebuilds the top module.
                if (m_modules.TryGetValue(path.Uri, out var module))
                {
                    ExpandModule(path, filter, module);
                }
                else
                {
                    ExpandRoot(filter);
                }
            }

            return Task.CompletedTask;
        }

        public override Task Reduce(EditorLibraryPath path)
        {
            if (m_runtime == null)
                return Task.CompletedTask;

            if (path.Kind == EditorLibraryKind.LibraryRoot)
            {
                path.Reset();
            }

            return Task.CompletedTask;
        }

        protected override ScriptScope CreateScope(IronPythonRuntime runtime)
        {
            var code = (IronPythonCode)runtime.Language.CreateCode("import " + Name);
            // The python.keepScope option is set so that the scope, which now holds the imported
            // module variable, can be returned below.
            code.Run(new RunContext(false, false)
            {
                Options = { ["python.keepScope"] =  true}
            });

            return code.GetScope();
        }

        protected void ExpandRoot(EditorLibraryFilter filter)
        {
            var scope = GetScope();
            // If the variable named after the module is absent or is not a module, the root is
            // left unchanged.
            var module = scope.GetVariable(Name) as PythonModule;
            if (module != null)
                ExpandModule(m_root, filter, module);
        }

        protected void ExpandModule(EditorLibraryPath path, EditorLibraryFilter filter, PythonModule module)
        {
            // Clears the path before the early return below, so a built-in module ends up with no
            // children.
            path.Reset();

            if (TryGetName(module, out string name))
            {
                if (m_builtin_module_names.Contains(name))
                    return;
            }

            // If the module has no name, name is null and the prefix becomes just ".". For a
            // module "pkg" the prefix is "pkg.", so under ListStrict "pkg.sub" is listed and
            // "other" is not.
            string prefix = name + ".";

            // Methods and properties are taken from the module object's class, not from its
            // dictionary.
            PythonType pyClass = ((dynamic)module).__class__;
            #pragma warning disable CS0612 // member is obsolete
            foreach (var i in m_ops.GetMemberNames(pyClass))
            {
                // Names starting with PRIVATE_ATTR are skipped; other member kinds are ignored.
                if (i.StartsWith(PRIVATE_ATTR, StringComparison.Ordinal))
                    continue;
                object item = m_ops.GetMember(pyClass, i);
                if (item is Method)
                {
                    string mdoc = m_ops.GetDocumentation(item);
                    AddMethod(path, filter, i, mdoc);
                    continue;
                }
                if (item is PythonProperty)
                {
                    string pdoc = m_ops.GetDocumentation(item);
                    AddProperty(path, filter, i, pdoc);
                    continue;
                }
            }
            #pragma warning restore CS0612 // member is obsolete

            #pragma warning disable CS0612 // member is obsolete
            foreach(var item in module.Get__dict__().OrderBy(p => p.Key))
            {
                if (item.Key.ToString().StartsWith(PRIVATE_ATTR, StringComparison.Ordinal))
                    continue;

                if (item.Value is PythonModule pyMod)
                {
                    if (!ListImportedModules || !TryGetName(pyMod, out string pyName))
                        continue;
                    if (m_builtin_module_names.Contains(pyName))
                        continue;
                    if (ListStrict && !pyName.StartsWith(prefix))
                        continue;

                    var muri = new Uri(path.Uri + pyName + "/", UriKind.Relative);
                    m_modules[muri] = pyMod;

                    var pyLib = new EditorLibraryPath(EditorLibraryKind.LibraryRoot, muri, pyName, EditorLibraryCard.Empty);
                    // With a narrowing filter, the submodule is expanded at once and kept only if
                    // something inside it matched. With the shared Any instance, compared by
                    // reference, it is added unexpanded and filled later through the m_modules
                    // lookup.
                    if (!ReferenceEquals(filter, EditorLibraryFilter.Any))
                    {
                        ExpandModule(pyLib, filter, pyMod);
                        if (pyLib.Paths.Count == 0 && pyLib.Entries.Count == 0)
                            continue;
                        path.Add(pyLib);
                        continue;
                    }
                    path.Add(pyLib);
                    continue;
                }

                if (item.Value is PythonFunction pyFunc)
                {
                    // A function whose __module__ is not a string is still listed.
                    if (ListStrict && pyFunc.__module__ is string mod && mod != name)
                        continue;
                    AddFunction(path, filter, pyFunc);
                    continue;
                }
            }
            #pragma warning restore CS0612 // member is obsolete
        }

        /// <summary>
        /// Adds one Python function, using its first call signature as both the display name and
        /// the card heading. The entry is dropped if the filter does not accept functions, the name
        /// equals a built-in module name, or the name fails the filter.
        /// </summary>
        protected void AddFunction(EditorLibraryPath path, EditorLibraryFilter filter, PythonFunction func)
        {
            if (!filter.MatchesKind(EditorLibraryKind.Function)) return;

            string fname = func.__name__;
            string fdoc = func.__doc__ as string;

            if (m_builtin_module_names.Contains(fname))
                return;

            if (!filter.Matches(fname))
                return;

            string signature = m_ops.GetCallSignatures(func).First();
            var furi = new Uri(path.Uri + fname, UriKind.Relative);
            var card = new EditorLibraryCard(signature, fdoc);
            var item = new EditorLibraryEntry(EditorLibraryKind.Function, furi, signature, card);
            path.Add(item);
        }

        protected static void AddMethod(EditorLibraryPath path, EditorLibraryFilter filter, string name, string doc)
        {
            if (!filter.MatchesKind(EditorLibraryKind.Function))
                return;

            if (!filter.Matches(name))
                return;

            var furi = new Uri(path.Uri + name, UriKind.Relative);
            var card = new EditorLibraryCard(name, doc);
            var item = new EditorLibraryEntry(EditorLibraryKind.Function, furi, name, card);
            path.Add(item);
        }

        protected static void AddProperty(EditorLibraryPath path, EditorLibraryFilter filter, string name, string doc)
        {
            // A property is listed only when the filter accepts both the Property and the Method
            // kinds.
            if (!filter.MatchesKind(EditorLibraryKind.Property) || !filter.MatchesKind(EditorLibraryKind.Method))
                return;

            if (!filter.Matches(name))
                return;

            var furi = new Uri(path.Uri + name, UriKind.Relative);
            var card = new EditorLibraryCard(name, doc);
            var item = new EditorLibraryEntry(EditorLibraryKind.Property, furi, name, card);
            path.Add(item);
        }

        /// <summary>
        /// Returns true whenever the module dictionary has a __name__ key, even if the value is not
        /// a string; in that case name is null.
        /// </summary>
        protected static bool TryGetName(PythonModule module, out string name)
        {
            name = null;
            if (module.Get__dict__().TryGetValue(NAME_ATTR, out var nameObj))
            {
                name = nameObj as string;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a signature such as "f(x, y)" from the first co_argcount names in co_varnames, so
        /// for varnames (x, y, tmp) with argcount 2 only x and y appear. With zero arguments the
        /// loop does not run and the result is "f()".
        /// </summary>
        protected static string GetFunctionSignature(PythonFunction func)
        {
            var sb = new StringBuilder(func.__name__);
            sb.Append('(');
            // Index of the last argument; a separator is written after every argument except that
            // one.
            int l = func.__code__.co_argcount - 1;
            for (int j = 0; j < func.__code__.co_argcount; j++)
            {
                string argName = func.__code__.co_varnames[j] as string;
                sb.Append(argName);
                if (j < l)
                {
                    sb.Append(',');
                    sb.Append(' ');
                }
            }
            sb.Append(')');
            return sb.ToString();
        }
    }
}
