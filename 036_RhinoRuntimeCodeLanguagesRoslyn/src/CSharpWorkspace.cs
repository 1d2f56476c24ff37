/*
 * Keeps a one-document Roslyn C# project so editor services can work over script text. The
 * constructor collects runtime and platform reference paths for the code's target framework and
 * builds a ProjectInfo. The AdhocWorkspace that holds this project is created lazily on the first
 * UpdateText, with one empty document whose text each update replaces. Every change to the
 * reference set rebuilds the ProjectInfo and disposes the workspace, so the next UpdateText
 * rebuilds it with the new references. After construction, every change to the project, workspace,
 * document id and reference set happens under m_lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Completion;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using Rhino.Runtime.Code.Execution;
using System.IO;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
    public class CSharpWorkspace : ICSharpWorkspace, IDisposable
    {
        protected readonly CSharpCode m_code;
        /// <summary>
        /// Default reference paths from the runtime and platform; fixed after construction, and
        /// NewProject places them ahead of m_references.
        /// </summary>
        protected readonly HashSet<string> m_assemblies;
        /// <summary>
        /// Namespaces passed to the compilation options through WithUsings; fixed to
        /// GetDefaultUsings after construction.
        /// </summary>
        protected readonly HashSet<string> m_usings;
        /// <summary>
        /// User reference paths, changed only by the Set, Add and Remove methods, which rebuild
        /// m_proj only when the set actually changes.
        /// </summary>
        protected readonly HashSet<string> m_references;

        /// <summary>
        /// MEF host shared by every AdhocWorkspace this instance creates.
        /// </summary>
        protected MefHostServices m_host;
        /// <summary>
        /// Current project description; it is replaced whole, never edited, whenever the references
        /// change.
        /// </summary>
        protected ProjectInfo m_proj;
        /// <summary>
        /// Null until EnsureAdhoc runs, and null again after ResetAdhoc.
        /// </summary>
        protected AdhocWorkspace m_adhoc;
        /// <summary>
        /// Id of the single script document inside m_adhoc; it is cleared together with the
        /// workspace.
        /// </summary>
        protected DocumentId m_docId;

        /// <summary>
        /// Guards m_references, m_proj, m_adhoc and m_docId against concurrent calls.
        /// </summary>
        protected readonly object m_lock = new object();


        public static IEnumerable<Assembly> GetDefaultAssemblies()
        {
            yield break;
        }

        public static IEnumerable<string> GetDefaultUsings()
        {
            yield return "System";
            yield return "System.Collections";
            yield return "System.Collections.Generic";
            yield return "System.Linq";
        }

        public CSharpWorkspace(CSharpCode code)
        {
            m_code = code;

            var assemblies = new List<string>();
            assemblies.AddRange(GetDefaultAssemblies().Select(r => r.Location).Where(p => File.Exists(p)));

            // The target framework selects which runtime and platform reference sets are gathered.
            var tfm = code.GetTargetFramework();

            assemblies.AddRange(code.Language.Runtime.GetReferences(tfm).Select(ra => ra.Path));
            assemblies.AddRange(RhinoCode.Platforms.GetReferences(tfm).Select(ra => ra.Path));

            // The HashSet drops paths that appear in both the runtime and the platform lists.
            m_assemblies = new HashSet<string>(assemblies);
            m_usings = new HashSet<string>(GetDefaultUsings());
            m_references = new HashSet<string>();

            // The host must exist before EnsureAdhoc uses it; a failed MEF composition is logged
            // and replaced by the default host.
            m_host ??= InitMFCHost();

            m_proj = NewProject();
        }

        /// <summary>
        /// Replaces the script document's text and returns the live workspace. If the workspace
        /// rejects the change, it is thrown away and rebuilt from m_proj, and the text is applied
        /// to the fresh empty document.
        /// </summary>
        public AdhocWorkspace UpdateText(string text, out Document document)
        {
            lock (m_lock)
            {
                EnsureAdhoc();
                var sourceText = SourceText.From(text);
                var solution = m_adhoc.CurrentSolution.WithDocumentText(m_docId, sourceText);

                if (!m_adhoc.TryApplyChanges(solution))
                {
                    ResetAdhoc();
                    EnsureAdhoc();
                    solution = m_adhoc.CurrentSolution.WithDocumentText(m_docId, sourceText);
                    m_adhoc.TryApplyChanges(solution);
                }

                // Read back from CurrentSolution so the returned document reflects what was
                // actually applied.
                document = m_adhoc.CurrentSolution.GetDocument(m_docId);

                return m_adhoc;
            }
        }

        /// <summary>
        /// Builds a compilation with the project's metadata references but no syntax trees, so
        /// callers add their own trees.
        /// </summary>
        public CSharpCompilation NewCompilation()
        {
            return CSharpCompilation
                   .Create("ScriptPadCompilation")
                   .AddReferences(m_proj.MetadataReferences);
        }

        /// <summary>
        /// Replaces the whole user reference set. If building the new project throws, the previous
        /// set is restored before the exception is rethrown, so m_references keeps matching m_proj.
        /// </summary>
        public void SetReferences(IEnumerable<string> paths)
        {
            lock (m_lock)
            {
                var previous = m_references.ToArray();
                m_references.Clear();
                m_references.UnionWith(paths);
                try
                {
                    m_proj = NewProject();
                }
                catch
                {
                    m_references.Clear();
                    m_references.UnionWith(previous);
                    throw;
                }
                // Dropped so the next UpdateText builds a workspace from the new project.
                ResetAdhoc();
            }
        }

        public void AddReferences(IEnumerable<string> paths)
        {
            lock (m_lock)
            {
                // HashSet.Add returns false for paths already present, so only new paths are kept,
                // and ToArray performs the adds now. With {a} present and paths [a, b, b], added
                // is [b].
                var added = paths.Where(m_references.Add).ToArray();

                // Nothing was new, so the project rebuild and the workspace reset are skipped.
                if (added.Length > 0)
                {
                    try
                    {
                        m_proj = NewProject();
                    }
                    catch
                    {
                        // Undoes only the paths this call added.
                        m_references.ExceptWith(added);
                        throw;
                    }
                    ResetAdhoc();
                }
            }
        }

        public void AddReference(string name)
        {
            lock (m_lock)
            {
                // A name that is already present changes nothing and skips the rebuild.
                if (m_references.Add(name))
                {
                    try
                    {
                        m_proj = NewProject();
                    }
                    catch
                    {
                        m_references.Remove(name);
                        throw;
                    }
                    ResetAdhoc();
                }
            }
        }

        public void RemoveReference(IEnumerable<string> paths)
        {
            lock (m_lock)
            {
                var edited = false;

                // The |= keeps edited true once any removal succeeds; removing [x, a] when only a
                // is present still sets edited.
                foreach (var path in paths)
                    edited |= m_references.Remove(path);

                if (edited)
                {
                    m_proj = NewProject();
                    ResetAdhoc();
                }
            }
        }

        public void RemoveReference(string name)
        {
            lock (m_lock)
            {
                if (m_references.Remove(name))
                {
                    m_proj = NewProject();
                    ResetAdhoc();
                }
            }
        }

        /// <summary>
        /// Builds a fresh project with a new id from the default references, the user references
        /// and the usings. Each reference gets a documentation provider from
        /// GetDocumentationProvider.
        /// </summary>
        protected ProjectInfo NewProject()
        {
            var compOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)
                              .WithUsings(m_usings);

            var references = m_assemblies.Concat(m_references).Select(a =>
                MetadataReference.CreateFromFile(a, documentation: GetDocumentationProvider(a))
            );

            var project = ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), "Script", "Script", LanguageNames.CSharp, null, null, compOptions)
                          .WithMetadataReferences(references)
                          .WithCompilationOptions(compOptions);

            return project;
        }

        /// <summary>
        /// Creates the workspace on demand from m_proj, with one empty document named Script; it
        /// does nothing if the workspace already exists.
        /// </summary>
        private void EnsureAdhoc()
        {
            if (m_adhoc != null)
                return;

            m_adhoc = new AdhocWorkspace(m_host);
            m_adhoc.AddProject(m_proj);

            var docInfo = DocumentInfo.Create(DocumentId.CreateNewId(m_proj.Id),
                "Script",
                loader: TextLoader.From(TextAndVersion.Create(SourceText.From(string.Empty), VersionStamp.Create())),
                filePath: null, isGenerated: false);

            var doc = m_adhoc.AddDocument(docInfo);
            m_docId = doc.Id;
        }

        /// <summary>
        /// Disposing the workspace and nulling it makes the next EnsureAdhoc rebuild it from the
        /// current m_proj.
        /// </summary>
        private void ResetAdhoc()
        {
            if (m_adhoc == null)
                return;

            m_adhoc.Dispose();
            m_adhoc = null;
            m_docId = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Takes the lock so disposal cannot interleave with an UpdateText on another thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (m_lock)
                    ResetAdhoc();
            }
        }

        /// <summary>
        /// Looks for an XML documentation file beside the assembly, so libs/Foo.dll maps to
        /// libs/Foo.xml; if there is none, it asks the runtime documentation for a provider. A null
        /// path is turned into an empty string before the extension is changed.
        /// </summary>
        private static DocumentationProvider GetDocumentationProvider(string assemblyPath)
        {
            const string ext = "xml";

            var docPath = Path.ChangeExtension(assemblyPath ?? "", ext);

            if (File.Exists(docPath))
                return XmlDocumentationProvider.CreateFromFile(docPath);
            else
                return Core.RuntimeDocumentation.GetProvider(assemblyPath);
        }

        /// <summary>
        /// Composes a MEF host from Roslyn's default assemblies. On any exception it logs the error
        /// and returns the default host, so the workspace can still be built.
        /// </summary>
        private static MefHostServices InitMFCHost()
        {
            try
            {
                var defaultAssemblies = MefHostServices.DefaultAssemblies;
                return MefHostServices.Create(defaultAssemblies);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error initializing C# completion provider | {ex}");
                return MefHostServices.DefaultHost;
            }
        }
    }
}
