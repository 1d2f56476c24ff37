using System;
using System.Collections.Generic;
using System.IO;

namespace DocumentationPlatform
{
    /// <summary>
    /// An object representing the entire database (topics, terms, specs) in one directory tree (.TOPIC files, etc).
    /// </summary>
    internal sealed class DatabaseDirectory
    {
        /// <summary>
        /// Serialises harvesting so two threads never walk the tree at the same time.
        /// </summary>
        private readonly object _lock = new object();
        private DatabaseFile[] _files;
        //
        public DatabaseDirectory(string folder, params string[] extensions)
        {
            Directory = folder;
            //
            var filter = new HashSet<string>() {".term", ".topic", ".spec", ".ghz", ".png", ".jpg", ".gif" };

            // A null extensions array is allowed and leaves only the built-in extensions.
            if (extensions != null)
            {
                foreach (string extension in extensions)
                {
                    // Added lowercased because every lookup lowercases the file's extension before
                    // testing the set.
                    filter.Add(extension.ToLowerInvariant());
                }
            }

            FileFilter = filter;
        }

        private HashSet<string> FileFilter { get; }

        private string Directory { get; }

        public int FileCount => Files.Length;

        public DatabaseFile[] Files
        {
            get
            {
                // Reads the field once, so the null test and the returned value refer to the same
                // array even if Update swaps _files meanwhile.
                DatabaseFile[] results = _files;

                if (results is object)
                    return results;

                // Only one thread harvests the files at a time
                lock (_lock)
                {
                    results = HarvestAllFiles();
                    _files = results;
                }

                return results;
            }
        }

        /// <summary>
        /// Walks every directory that has no skip marker and loads each top-level file whose
        /// lowercased extension is in the filter. Files that fail to load are left out, and the
        /// order follows the directory walk.
        /// </summary>
        private DatabaseFile[] HarvestAllFiles()
        {
            // Build the list by harvesting all files
            // An initial capacity helps reduce GC churn because initial tier to tier+1 is more allocations
            var list = new List<DatabaseFile>(capacity: 1000);

            foreach (string directory in AllDirectories)
            {
                foreach (string file in TopLevelFiles(directory))
                {
                    // Lowercased so that ".PNG" and ".png" both match the filter.
                    string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
                    
                    if (FileFilter.Contains(extension))
                    {
                        DatabaseFile databaseFile = DatabaseFile.LoadFromFile(file);
                        // Ignore failed loads
                        if (databaseFile != null)
                        {
                            list.Add(databaseFile);
                        }
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Any error yields an empty list, so one unreadable directory is treated as empty and the
        /// rest of the walk carries on.
        /// </summary>
        private static string[] TopLevelFiles(string directory)
        {
            try
            {
                return System.IO.Directory.GetFiles(directory, "*.*", SearchOption.TopDirectoryOnly);
            }
            catch
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Any error yields no subdirectories, so the walk skips that branch instead of throwing.
        /// </summary>
        private static string[] TopLevelDirectories(string directory)
        {
            try
            {
                return System.IO.Directory.GetDirectories(directory, "*", SearchOption.TopDirectoryOnly);
            }
            catch
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Updates changed files in the database and brings new files online, removing deleted files.
        /// </summary>
        /// <param name="record">The message record that should take note of all changes.</param>
        /// <returns>The number of changed files, or zero if no changes were detected.</returns>
        public int Update(UpdateRecord record)
        {
            // Reading Files harvests the tree first if nothing has been loaded yet.
            DatabaseFile[] existingFiles = Files;

            // Early out when there are no files
            if (existingFiles is null)
                return 0;

            var list = new List<DatabaseFile>(existingFiles);
            // Full paths of every matching file now on disk. Matching against loaded paths is an
            // exact, case-sensitive string comparison.
            var pathsOnDisk = new HashSet<string>();
            int count = 0;

            // Get a list of applicable files that have not been loaded, and purge removed files
            foreach (string directory in AllDirectories)
            {
                foreach (string fullPath in TopLevelFiles(directory))
                {
                    if (FileFilter.Contains(System.IO.Path.GetExtension(fullPath).ToLowerInvariant()))
                    {
                        pathsOnDisk.Add(fullPath);
                    }
                }
            }

            // Go through all loaded files and persist unchanged, update modified, and remove vanished
            // Iterate backwards so we can remove as we go
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // A loaded path no longer on disk counts as a removal and is reported to the
                // record.
                if (!pathsOnDisk.Contains(list[i].Path))
                {
                    // File disappeared - remove it
                    record.RemoveFile(list[i].Content);
                    list.RemoveAt(i);
                    count++;
                }
                else
                {
                    // It stuck around - we don't need to load it, but if it changed exists as unloaded file - update it
                    pathsOnDisk.Remove(list[i].Path);
                    // Counts only when the file's time and size signature differs from the one
                    // stored at load time.
                    if (list[i].Update(record))
                    {
                        count++;
                    }
                }
            }

            // What's left in the list are new files. Create them
            foreach (string fullPath in pathsOnDisk)
            {
                // A new file that fails to load is neither added, reported nor counted.
                DatabaseFile newFile = DatabaseFile.LoadFromFile(fullPath);

                // If file created new content then track it - if file load failed then don't worry about it
                if (newFile is object)
                {
                    list.Add(newFile);
                    record.AddFile(newFile.Content);
                    count++;
                }
            }

            // Replaces the whole array, so readers already holding the old array keep a consistent
            // snapshot.
            _files = list.ToArray();
            return count;
        }

        /// <summary>
        /// Depth-first walk with an explicit stack, yielded lazily so each folder is listed only as
        /// the caller enumerates. Subfolders are pushed before the skip check, so a marker hides
        /// only that folder's own files and its subfolders are still visited.
        /// </summary>
        private IEnumerable<string> AllDirectories
        {
            get
            {
                var pending = new Stack<string>();
                pending.Push(Directory);

                while (pending.Count > 0)
                {
                    string current = pending.Pop();
                    
                    // Check subdirectories
                    foreach (string subDir in TopLevelDirectories(current))
                    {
                        pending.Push(subDir);
                    }
                    
                    // Return the current directory (if it's not skipped)
                    if (!File.Exists(current + Path.DirectorySeparatorChar + "_skip.txt"))
                    {
                        yield return current;
                    }
                }
            }
        }

        /// <summary>
        /// Chosen by extension alone, which is stored lowercased.
        /// </summary>
        private IEnumerable<string> ImageFilePaths
        {
            get
            {
                foreach (var item in Files)
                {
                    switch (item.Extension)
                    {
                        case ".png":
                        case ".jpg":
                        case ".jpeg":
                        case ".gif":
                        case ".svg":
                            yield return item.Path;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public IEnumerable<Term> Terms
        {
            get
            {
                foreach (var item in Files)
                {
                    if (item.Content is Term term)
                        yield return term;
                }
            }
        }

        public IEnumerable<Spec> Specs
        {
            get
            {
                foreach (var item in Files)
                {
                    if (item.Content is Spec spec)
                        yield return spec;
                }
            }
        }

        public IEnumerable<Topic> Topics
        {
            get
            {
                foreach (var item in Files)
                {
                    if (item.Content is Topic topic)
                        yield return topic;
                }
            }
        }

        /// <summary>
        /// Matches on file name including extension, ignoring case. When several folders hold the
        /// same name, the first in Files order wins. Returns null when nothing matches. Enumerating
        /// Files may trigger a harvest.
        /// </summary>
        public string ResolveImagePath(string name)
        {
            foreach (string fullName in ImageFilePaths)
            {
                if (string.Equals(name, Path.GetFileName(fullName), StringComparison.OrdinalIgnoreCase))
                    return fullName;
            }
            return null;
        }
    }
}
