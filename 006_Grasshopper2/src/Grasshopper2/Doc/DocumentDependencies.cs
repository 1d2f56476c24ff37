using System;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Rhino;
using Rhino.FileIO;
using Rhino.UI;
using Rhino.DocObjects;

using Eto.Forms;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Components.Standard;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.Doc
{
    /// <summary>
    /// Manages all dependencies a document may have.
    /// </summary>
    public sealed class DocumentDependencies
    {
        readonly Object _lock = new object();
        readonly FileMap<Harvest> _harvests = new FileMap<Harvest>();
        readonly FileMap<IDisposable> _watchers = new FileMap<IDisposable>();

        private event EventHandler<DependencyEventArgs> LoadDependency;

        private event EventHandler<DependencyEventArgs> LoopDependency;

        /// <summary>
        /// The document that owns these dependencies.
        /// </summary>
        public Document Document
        {
            get;
        }

        internal DocumentDependencies(Document owner)
        {
            // owner must not be null. New instances create watchers unless a harvesting document
            // turns this off.
            Document = owner ?? throw new ArgumentNullException();
            CreateWatchers = true;
        }

        internal void Clear()
        {
            lock (_lock)
            {
                // Watchers are disposed inside the lock, so a file event handler cannot reach a
                // watcher that is being torn down.
                foreach (var watcher in _watchers.Values)
                    watcher.Dispose();

                _harvests.Clear();
                _watchers.Clear();
            }
        }

        /// <summary>
        /// True if there are any <see cref="Listen"/> objects with dependencies.
        /// </summary>
        public Boolean HasDependencies
        {
            get
            {
                var objects = Document.Objects.ActiveObjects;
                foreach (var obj in objects)
                {
                    // Only active Listen objects with a resolved dependency count.
                    if (obj is Listen listen && listen.CurrentDependency != null)
                        return true;
                }

                return false;
            }
        }

        // Documents that are only opened to harvest their data do not create file system watchers.
        internal Boolean CreateWatchers
        {
            get;
            set;
        }

        /// <summary>
        /// Presents a UI to the user and waits for a reponse.
        /// </summary>
        /// <param name="title">File dialog title</param>
        /// <param name="parent">Optional parent to center the dialog on.</param>
        /// <param name="initialFolder">Optional directory to initialize the dialog on.</param>
        /// <returns>Either the file path string or null if cancelled.</returns>
        public static string PickDataFile(string title = null, Window parent = null, string initialFolder = null)
        {
            if (String.IsNullOrWhiteSpace(title))
                title = "Pick a file to harvest data from.";

            var dialog = new global::Eto.Forms.OpenFileDialog
            {
                Title = title
            };

            dialog.Filters.Add(new FileFilter("All Supported Files", ".ghz", ".ghdata", ".3dm", ".txt", ".csv"));
            dialog.Filters.Add(new FileFilter("Grasshopper 2 Files", ".ghz"));
            dialog.Filters.Add(new FileFilter("Grasshopper 1 Data", ".ghdata"));
            dialog.Filters.Add(new FileFilter("Rhino 3D Models", ".3dm"));
            dialog.Filters.Add(new FileFilter("Textual Data", ".txt", ".csv"));

            // The start folder is used only if it exists; otherwise the dialog keeps its default.
            if (!String.IsNullOrWhiteSpace(initialFolder) && Directory.Exists(initialFolder))
                dialog.Directory = new Uri(initialFolder);

            if (dialog.Show(parent) != DialogResult.Ok)
                return null;

            return dialog.FileName;
        }

        /// <summary>
        /// For multi-source supporting file formats (like <c>.ghz</c>)
        /// this presents a UI to the user and waits for a reponse.
        /// </summary>
        /// <param name="file">Path to source file.</param>
        /// <returns>Chosen source or <c>---</c> if no named sources are supported in this file format.</returns>
        public static string PickSourceFilter(string file)
        {
            // A null result means the format is unsupported or reading failed. Both fall through
            // to "---", like a file with no named sources.
            var sources = DataFileSources(file);
            if (!sources.IsNullOrEmpty())
            {
                // A single source is returned without showing a dialog.
                if (sources.Length == 1)
                    return sources[0];

                var pick = Dialogs.ShowListBox("Data Name", "Select one of the available named data sources in the specified file.", sources);
                if (pick == null)
                    return null;

                return pick.ToString();
            }

            return "---";
        }

        /// <summary>
        /// Reads a file and shows the list of available supported sources inside.
        /// </summary>
        /// <param name="file">File path to look through.</param>
        /// <returns>Sources, or null if none are available, the format is unsupported or there was an error.</returns>
        public static string[] DataFileSources(string file)
        {
            try
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                switch (ext)
                {
                    // For Grasshopper 2 files the data will be in the shouts.
                    case ".ghz":
                        {
                            var io = new DocumentIO();
                            io.Open(file);

                            var parsed = new List<string>();
                            // Opening the .ghz file only lists its shouts by user name; the file
                            // is not solved here.
                            foreach (var obj in io.Document.Objects.ActiveObjects)
                            {
                                if (obj is Shout shout)
                                    parsed.Add(shout.UserName);
                            }

                            io.Document.Close();
                            return parsed.ToArray();
                        }

                    // For GH1 files the data will be where we left it.
                    case ".ghdata":
                        {
                            var data = DataFromFile.TryParseDataFile(File.ReadAllBytes(file));

                            var parsed = new List<string>();
                            foreach (var (name, _) in data)
                                parsed.Add(name);

                            return parsed.ToArray();
                        }

                    // Pass the sources through from the 3dm file.
                    case ".3dm":
                        {
                            var model = File3dm.Read(file);

                            // The set drops duplicate names that differ only by object, and
                            // sorting gives a stable list to pick from.
                            var parsed = new HashSet<string>();
                            foreach (var obj in model.Objects)
                            {
                                if (obj.HasName)
                                    parsed.Add(obj.Name);
                            }

                            var sort = parsed.ToArray();
                            Array.Sort(sort);
                            return sort;
                        }

                    case ".txt":
                    case ".csv":
                        // Text files expose one wildcard source covering every line.
                        return new string[] { "*" };
                }
            }
            catch
            {
            }

            return null;
        }

        private Harvest HarvestThenCacheDependencies(String file, Solution solution)
        {
            if (!File.Exists(file))
            {
                if (CreateWatchers)
                {
                    // Watch for file creation!
                    _watchers.GetOrAdd(file, s => Folders.WatchFile(file, FSHandler, FSHandler, FSHandler, FSHandler));
                }

                return null;    // Failed to load missing file
            }

            var harvest = HarvestDependencies(file, solution);
            if (harvest == null)
                return null;    // Failed to load file

            lock (_lock)
            {
                // A later harvest of the same file replaces the cached one outright; the update
                // delegate ignores the old value.
                _harvests.AddOrUpdate(file, harvest, (s, h) => harvest);

                // Always create watchers for all dependencies.
                if (CreateWatchers)
                {
                    // Files holds the harvested file plus every file it drew from, so an edit to
                    // any of them invalidates this harvest.
                    var files = harvest.Files;
                    foreach (var f in files)
                        _watchers.GetOrAdd(f, s => Folders.WatchFile(f, FSHandler, FSHandler, FSHandler, FSHandler));
                }
            }

            return harvest;
        }

        private Harvest HarvestDependencies(string file, Solution solution)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            switch (ext)
            {
                case ".ghz":        return HarvestGrasshopper2Dependencies(file, solution);
                case ".ghdata":     return HarvestGrasshopperDataDependencies(file, solution);
                case ".3dm":        return HarvestRhinoModelDependencies(file, solution);
                case ".txt":
                case ".csv":        return HarvestTextDependencies(file, solution);
            }

            // Unknown extensions throw here, unlike DataFileSources, which returns null.
            throw new ArgumentException("File type '" + ext + "' is not supported for dependency harvests.");
        }

        private Harvest HarvestGrasshopper2Dependencies(string file, Solution solution)
        {
            // Check if the file being harvest is the same as ourselves.
            if (String.Equals(Document.File.Path, file, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("A dependency must be to another file, not the same file.");

            // Open the other file (with this document attached).
            var io = new DocumentIO();
            io.Open(file, new[] { Document });

            // Do not create file watchers for 2nd gen dependencies.
            // Just the direct one this document uses.
            io.Document.Dependencies.CreateWatchers = false;

            #region Grab the shouts

            var shouts = new List<Shout>();
            foreach (var obj in io.Document.Objects.ActiveObjects)
            {
                if (obj is Shout shout)
                    shouts.Add(shout);
            }

            // No shouts, data will be empty but we need to report back the object that had the dependency!.
            if (shouts.Count == 0)
                return new Harvest(new string[] { file }, new DependencyData[0]);

            #endregion

            var causality = new HashSet<string>();
            Exception exception = null;
            void e_LoopDependency(object sender, DependencyEventArgs e)
            {
                // Cancelling the event tells the raising document to stop loading. The exception
                // is captured here and turned into a failed harvest once the wait returns.
                e.Cancel = true;
                exception = new CyclicalDependencyException(e.Provider, e.Recipient);
                // The loop is forwarded to the parent so an outer harvest in a longer chain also
                // cancels. The solution is cancelled only when a parent is listening.
                LoopDependency?.Invoke(sender, e);
                if (LoopDependency != null)
                {
                    // If we are cancelling everything, might as well shut down execution faster.
                    solution.Cancel();
                }
            }
            // Each provider loaded while the other document solves is recorded, so the harvest
            // also depends on those files and an edit to them expires it.
            void e_LoadDependency(object sender, DependencyEventArgs e)
            {
                causality.Add(e.Provider);

                // Forward the event, either to our parent event or to us directly.
                LoadDependency?.Invoke(sender, e);

                // If this creates a cycle, cancel evaluation.
                if (String.Equals(e.Provider, Document.File.Path, StringComparison.OrdinalIgnoreCase))
                    e_LoopDependency(sender, e);
            }

            string[] GetCausality()
            {
                var islands = new string[causality.Count + 1];
                // Slot zero is left empty here so the harvested file can be written there last,
                // keeping it at index zero as the primary dependency.
                causality.ToArrayUnsafe().CopyTo(islands, 1);

                // Remove the file itself, in case it's in there (owning doc could be listening itself).
                if (causality.Contains(file))
                    islands = islands.RemoveAll(a => String.Equals(a, file, StringComparison.OrdinalIgnoreCase));

                islands[0] = file;
                return islands;
            }

            #region Inform listeners about the harvest triggering a dependency load

            // This asks whoever opened this document whether loading the file would close a cycle,
            // before spending time on a full solution.
            if (LoadDependency != null)
            {
                var e = new DependencyEventArgs(file, Document.File.Path);
                LoadDependency?.Invoke(this, e);

                // If they had a cyclic dependency, attempt to not evaluate that.
                if (e.Cancel)
                {
                    // Return a failed harvest to the file, and let's back our way out.
                    // Always include this file itself, at the start.
                    var failed = new CyclicalDependencyException(e.Provider, e.Recipient);
                    // A failed harvest still lists the file so it is cached and watched; a later
                    // edit clears it and allows a retry.
                    return new Harvest(new string[] { file }, failed);
                }
            }

            #endregion

            // The handlers are attached only for the span of the wait so that events from the
            // opened document are routed through this one. They are detached again before closing
            // so the closed document keeps no reference to these closures.
            io.Document.Dependencies.LoadDependency += e_LoadDependency;
            io.Document.Dependencies.LoopDependency += e_LoopDependency;

            // Evaluate that file, and wait for it to finish.
            var sp = io.Document.Solution.StartWait();

            io.Document.Dependencies.LoopDependency -= e_LoopDependency;
            io.Document.Dependencies.LoadDependency -= e_LoadDependency;

            // Did it raise any cyclic dependency events?
            if (exception != null)
            {
                io.Document.Close();
                return new Harvest(GetCausality(), exception);
            }

            // Only a completed solution yields data; every other phase throws, and the opened
            // document is not closed on those paths.
            switch (sp.Phase)
            {
                // If we cancelled, it is probably because a harvest loop was detected:
                // For now let's just report this back and hope the calling UI is smart
                // enough to realize something bad happened.
                case SolutionPhase.Cancelled:
                    throw new MessageException("Solution Cancelled", "Solution for '" + file + "' was cancelled.");
                case SolutionPhase.Faulted:
                    throw new MessageException("Solution Faulted", "Solution for '" + file + "' faulted.");
                default:
                    throw new MessageException("Solution Aborted", "Solution for '" + file + "' did not successfully complete.");

                case SolutionPhase.Completed:
                    {
                        // Succesfully completed, let's read our results out of those shouts!

                        var data = new DependencyData[shouts.Count];

                        for (int i = 0; i < shouts.Count; i++)
                        {
                            // A shout with no data gives a null tree rather than being skipped, so
                            // data indices stay aligned with shouts.
                            var tree = shouts[i].State.Data?.Tree();
                            data[i] = new DependencyData(file, shouts[i].DisplayName, shouts[i].InstanceId, tree);
                        }

                        io.Document.Close();
                        return new Harvest(GetCausality(), data);
                    }
            }
        }

        private Harvest HarvestGrasshopperDataDependencies(string file, Solution solution)
        {
            var snapshots = DataFromFile.TryParseDataFile(File.ReadAllBytes(file));

            var data = new DependencyData[snapshots.Length];
            for (int i = 0; i < snapshots.Length; i++)
                data[i] = new DependencyData(file, snapshots[i].Item1, Guid.Empty, snapshots[i].Item2);

            return new Harvest(new string[] { file }, data);
        }

        private Harvest HarvestRhinoModelDependencies(string file, Solution solution)
        {
            var model = File3dm.Read(file);

            var sources = new HashSet<string>();
            foreach (var obj in model.Objects)
            {
                if (obj.HasName)
                    sources.Add(obj.Name);
            }

            // The model is disposed at once, because the deferred readers below open the file
            // again themselves.
            model.Dispose();

            var data = new DependencyData[sources.Count];

            var index = 0;
            foreach (var name in sources)
            {
                // Only the names are read now; geometry is read again from disk when the data is
                // requested. Geometry is duplicated so it outlives the disposed model.
                data[index++] = new DependencyData(file, name, Guid.Empty, () =>
                {
                    var source = File3dm.Read(file);
                    var geo = new List<Rhino.Geometry.GeometryBase>();

                    foreach (var obj in source.Objects)
                    {
                        // Names are matched case-insensitively here, but the HashSet built above
                        // is case-sensitive, so names differing only in case each get their own
                        // entry holding the same geometry.
                        if (obj.HasName && String.Equals(obj.Name, name, StringComparison.OrdinalIgnoreCase))
                            geo.Add(obj.Geometry.Duplicate());
                    }

                    source.Dispose();

                    return Garden.TreeFromList(geo);
                });
            }

            return new Harvest(new string[] { file }, data);
        }

        private Harvest HarvestTextDependencies(string file, Solution solution)
        {
            var lines = File.ReadAllLines(file);
            var data = new DependencyData[lines.Length];

            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // Each line becomes a source named after its own text, holding just that line.
                // Duplicate lines give duplicate names, which the exact-match lookup later merges.
                data[i] = new DependencyData(file, line, Guid.Empty, () =>
                {
                    return Garden.TreeFromList(new string[] { line });
                });
            }

            return new Harvest(new string[] { file }, data);
        }

        /// <summary>
        /// Creates a dependency graph for this document and any documents that might have
        /// dependencies with this document.
        /// </summary>
        public DependencyGraph CreateGraph(System.Threading.CancellationToken token)
        {
            var graph = new DependencyGraph();
            AppendToGraph(graph, Document, new HashSet<string>(FilePathComparer.Instance), token);
            return graph;
        }

        private void AppendToGraph(DependencyGraph graph, Document doc, HashSet<string> filter, System.Threading.CancellationToken token)
        {
            // Unsaved documents share one placeholder key, so two unsaved documents show up as the
            // same node.
            var docpath = doc.File.Path ?? "unsaved file";
            // The filter is shared through the recursion, so each document is expanded once and
            // cycles in the graph do not recurse forever.
            filter.Add(docpath);    // We use this filter to skip anything we've gone over.

            var dependents = new HashSet<string>(FilePathComparer.Instance);
            foreach (var obj in doc.Objects.ActiveObjects)
            {
                if (obj is Listen listen && listen.CurrentDependency != null)
                {
                    graph.Connect(listen.CurrentDependencyPath, docpath);
                    dependents.Add(listen.CurrentDependencyPath);
                }
            }

            token.ThrowIfCancellationRequested();

            foreach (var dependent in dependents)
            {
                if (!filter.Contains(dependent))
                {
                    token.ThrowIfCancellationRequested();

                    // Grasshopper 2 file dependencies will have additional dependencies beyond this one.
                    // We can't evaluate a whole .ghz file to figure out those dependencies, which would be expensive!
                    // So let's just parse them.
                    if (DependencyGraph.Node.DetermineType(dependent) == DependencyGraph.NodeFileType.Grasshopper2)
                    {
                        var io = new DocumentIO();
                        io.Open(dependent);

                        if (io.Document != null)
                        {
                            AppendToGraph(graph, io.Document, filter, token);
                            io.Document.Close();
                        }
                    }
                }
            }
        }

        private void FSHandler(string file)
        {
            lock (_lock)
            {
                // This will prompt the system to dispose the current watcher.
                if (_watchers.TryRemove(file, out var watcher))
                    watcher.Dispose();

                // Form the set of all connections to remove.
                var causalities = new HashSet<Guid>();
                FSHandler(file, causalities);

                // Those shouts should be expired now, uh, causing all future parameters to expire as well?
                var objects = Document.Objects;
                // Objects gets the Guids of every object that resolved against a removed harvest.
                // Ids that no longer exist in the document are skipped by the null check.
                foreach (var id in causalities)
                {
                    var obj = objects.Find(id);
                    obj?.Expire();
                }

                // Start a solution to re-evaluate all changed contents!
                if (causalities.Count > 0)
                    Document.Solution.Start(SolutionMode.Regular);
            }
        }

        private void FSHandler(string file, HashSet<Guid> causalConnections)
        {
            var nulled = new List<String>();

            // Remove all harvests that contain the path in question.
            foreach (var kvp in _harvests)
            {
                // Both primary and secondary files count, so a change deep in a chain of .ghz
                // files expires every harvest built on it.
                if (kvp.Value.IsDependentOn(file))
                    nulled.Add(kvp.Key);
            }

            // Remove all the nulled files.
            foreach (var key in nulled)
            {
                if (_harvests.TryRemove(key, out var harvest))
                    causalConnections.UnionWith(harvest.Objects);
            }
        }

        /// <summary>
        /// Resolves a dependency by looking it up in our <see cref="_harvests"/>. If it isn't there, triggers a data harvest.
        /// This can throw <see cref="MessageException"/> or <see cref="DependencyNotFoundException"/> exceptions.
        /// </summary>
        /// <param name="file">The full path to the dependency file.</param>
        /// <param name="name">The name or guid to search for in the specified file.</param>
        /// <returns>The requested named or guid dependency.</returns>
        public DependencyData ResolveDependency(IDocumentObject origin, Solution solution, String file, string name)
        {
            // See if we have a harvest for this, if not compute it now.
            if (!_harvests.TryGetValue(file, out var harvest))
                harvest = HarvestThenCacheDependencies(file, solution);

            if (harvest == null)
                throw new MessageException("Invalid Dependency", "The file '" + file + "' could not be loaded as a dependency.");

            // Connecting before the exception check means objects that hit a failed harvest are
            // still expired when its files change, so they get re-evaluated.
            harvest.Connect(origin.InstanceId);

            // If the harvest had an exception, raise that here since we will be rebuilding the context anyway.
            if (harvest.Exception != null)
                throw harvest.Exception;

            // Id search takes priority:
            if (Guid.TryParse(name, out var id) && id != Guid.Empty)
            {
                foreach (var data in harvest.Data)
                {
                    if (id == data.Guid)
                        return data;
                }
            }

            // Start with exact matches.
            var matches = new List<DependencyData>();
            foreach (var data in harvest.Data)
            {
                if (String.Equals(data.Name, name, StringComparison.Ordinal))
                    matches.Add(data);
            }

            // Return an agregate of all matches.
            if (matches.Count > 0)
                return DependencyData.Merge(matches.ToArray());

            // Then try case insensitive exact matches.
            foreach (var data in harvest.Data)
            {
                if (String.Equals(data.Name, name, StringComparison.OrdinalIgnoreCase))
                    matches.Add(data);
            }

            // Return an agregate of all matches.
            if (matches.Count > 0)
                return DependencyData.Merge(matches.ToArray());

            // Then try wildcard matches.
            foreach (var data in harvest.Data)
            {
                // Wildcards are used last, so a name like "*" picks up every source, which is what
                // text files offer from DataFileSources.
                if (data.Name.WildcardMatch(name, StringComparison.OrdinalIgnoreCase))
                    matches.Add(data);
            }

            // Return an agregate of all matches.
            if (matches.Count > 0)
                return DependencyData.Merge(matches.ToArray());

            // Looks like nothing will satisfy this dependency.
            throw new DependencyNotFoundException(file, name);
        }

        #region Internal stuffs

        internal sealed class FileMap<T> : ConcurrentDictionary<String, T>
        {
            public FileMap() : base(FilePathComparer.Instance)
            {

            }
        }

        internal sealed class FilePathComparer : IEqualityComparer<String>
        {
            /// <summary>
            /// A new comparer is created on each access. This is harmless because it holds no
            /// state, but reference comparisons between instances never match.
            /// </summary>
            public static FilePathComparer Instance => new FilePathComparer();

            private FilePathComparer() { }

            public Boolean Equals(String x, String y)
            {
                return String.Equals(x, y, StringComparison.OrdinalIgnoreCase);
            }

            public Int32 GetHashCode(String obj)
            {
                if (String.IsNullOrEmpty(obj))
                    return 0;

                // Hashing the upper-invariant form keeps hashes equal for strings that
                // OrdinalIgnoreCase treats as equal, as the dictionary contract requires.
                return obj.ToUpperInvariant().GetHashCode();
            }
        }

        /// <summary>
        /// Intermediate representation of a depdendency harvest. It may contain multiple pieces
        /// of <see cref="DependencyData"/> resulting from its harvest.
        /// </summary>
        private sealed class Harvest
        {
            public Harvest(string[] files, DependencyData[] data)
              : this(files, data ?? new DependencyData[0], null)
            {

            }

            public Harvest(string[] files, Exception exception)
              : this(files, null, exception)
            {

            }

            private Harvest(string[] files, DependencyData[] data, Exception exception)
            {
                // Files must have at least one entry, because index zero is read as the primary
                // dependency.
                if (files.IsNullOrEmpty())
                    throw new ArgumentException("The 'files' argument must have at least one element.");

                // Exactly one of data or exception must be set. The public data constructor turns
                // null into an empty array, so it never trips this check.
                if (data == null && exception == null)
                    throw new ArgumentException("The 'data' and 'exception' arguments may not both be null.");

                if (data != null && exception != null)
                    throw new ArgumentException("The 'data' and 'exception' arguments may not both be set.");

                Data = data;
                Files = files;
                Exception = exception;
            }

            // Note that index zero must always be the owning file
            // of the data added to this harvest. Internally we use
            // that as a marker for the 'primary dependency'.
            public String[] Files
            {
                get;
            }

            public DependencyData[] Data
            {
                get;
            }

            // If a harvest has an exception, it means that the file
            // doing the harvest failed to load for whatever reason.
            // Data should not be read from this harvest. Instead the
            // exception should be thrown (as this is a cyclic load conflict).
            public Exception Exception
            {
                get;
            }

            public Guid[] Objects
            {
                get;
                private set;
            }

            public void Connect(Guid instanceId)
            {
                // Files is locked because it is fixed per harvest, which gives a per-harvest lock
                // while Objects is swapped out for a new array.
                lock (Files)
                {
                    // A harvest starts with no Objects, which may be null until the first Connect.
                    if (Objects.IsNullOrEmpty())
                    {
                        Objects = new[] { instanceId };
                        return;
                    }

                    for (int i = 0; i < Objects.Length; i++)
                    {
                        if (Objects[i] == instanceId)
                            return;
                    }

                    // Objects is replaced rather than changed in place, so readers such as the
                    // file handler see a complete array.
                    Objects = Objects.Append(instanceId);
                }
            }

            public Boolean IsDependentOn(String file)
            {
                for (int i = 0; i < Files.Length; i++)
                {
                    if (String.Equals(file, Files[i], StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }

            public Boolean IsPrimaryDependency(String file)
            {
                return String.Equals(file, Files[0], StringComparison.OrdinalIgnoreCase);
            }

            public Boolean IsSecondaryDependency(String file)
            {
                // Starting at one skips the primary file.
                for (int i = 1; i < Files.Length; i++)
                {
                    if (String.Equals(file, Files[i], StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }
        }

        #endregion
    }

}
