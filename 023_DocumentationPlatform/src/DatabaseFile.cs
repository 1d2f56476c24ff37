using System;
using System.IO;
using System.Threading;

namespace DocumentationPlatform
{
	/// <summary>
	/// A single file in a database
	/// </summary>
	internal sealed class DatabaseFile
	{
		/// <summary>
		/// Optional hook that receives the path and exception when a load throws. While it is null,
		/// errors are dropped silently.
		/// </summary>
		internal static Action<string, Exception> LoadErrorObserver;

        private Content _content;
        /// <summary>
        /// Counts reads of Content. Only the read that takes it to 1 resolves spec fields.
        /// </summary>
        private int _contentAccess;
        /// <summary>
        /// Not a hash of the bytes but a text signature of creation time, write time and size.
        /// </summary>
        private string _contentHash;

		private DatabaseFile(string path, string name, string extension, Content content, string hash) {
            Path = path;
            Name = name;
            Extension = extension;
            //
            _content = content;
            _contentAccess = 0;
            _contentHash = hash;
		}

        /// <summary>
        /// Attempts to load the specified file as a content object.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>The loaded file (or null, if the file does not exist or is not valid).</returns>
        public static DatabaseFile LoadFromFile(string path)
        {
            // Any exception, including one from path parsing, becomes a null result.
            try
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(path);
                string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();

                // Load the file
                LoadContentFromFile(path, out Content content, out string hash);
                if (content is null)
                    return null;

                return new DatabaseFile(path, name, extension, content, hash);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Updates the backing file (if it has changed) unloading the content.
        /// </summary>
        /// <param name="record">The message record that will report changes.</param>
        /// <returns>True if it changed, else false.</returns>
        public bool Update(UpdateRecord record)
        {
            string oldHash = _contentHash;
            string newHash = GetFileHash(Path);
            
            // Quick out for no change, or for a resource (resources are never hashed)
            if (oldHash == newHash || _content is Resource)
                return false;

            // Load and update
            if (LoadContentFromFile(Path, out Content content, out newHash))
            {
                // Updates all three fields together under the lock. Resetting the counter makes
                // the next Content read resolve the new spec.
                lock (this)
                {
                    // Reset
                    _content = content;
                    _contentHash = newHash;
                    _contentAccess = 0;
                }
                record.UpdateFile(content);
            }
            else
            {
                string failedHash = GetFileHash(Path);
                lock (this)
                {
                    _contentHash = failedHash;
                }
                record.RemoveFile(_content);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a .term, .spec or .topic file loads to non-null content. Other
        /// extensions get a Resource object but return false with a null hash.
        /// </summary>
        private static bool LoadContentFromFile(string path, out Content content, out string hash)
        {
            content = null;
            hash = null;

            try
            {
                // Load the content in the appropriate way and check for failure
                switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".term":
                        content = Term.LoadFromFile(path);
                        break;
                    case ".spec":
                        content = Spec.LoadFromFile(path);
                        break;
                    case ".topic":
                        content = Topic.LoadFromFile(path);
                        break;
                    default:
                        // Resource file - don't load the file
                        content = new Resource(path);
                        return false; // No hash is returned for resources
                }
            }
            catch (Exception ex)
            {
                // Swallowed after notifying the observer; content stays null.
                LoadErrorObserver?.Invoke(path, ex);
                return false; // Load failed - can't continue to hash
            }

            // Get an identifier for the version of the file read (change time code)
            hash = GetFileHash(path);
            
            return content is object;
        }
        
        /// <summary>
        /// Gives "{created}, {written}, {size} bytes", with dates in the current culture's format.
        /// Any change to creation time, write time or size changes the string.
        /// </summary>
        private static string GetFileHash(string path)
        {
            try
            {
                var info = new FileInfo(path);

                // Change in creation time, write time, or file size means an edit
                var created = info.CreationTime;
                var updated = info.LastWriteTime;
                long size = info.Length;

                return string.Format("{0}, {1}, {2} bytes", created, updated, size);
            }
            catch(Exception ex)
            {
                // Catch-all for "Could not find a part of the path" and others.
                return ex.Message + " " + Guid.NewGuid().ToString();
            }
        }

        public string Path { get; }
        
        public string Name { get; }
        
        public string Extension { get; }

        public Content Content
        {
            get
            {
                Content result = _content;

                // Spec resolution - Needs to happen before anyone ever reads it
                if (Interlocked.Increment(ref _contentAccess) == 1)
                {
                    if (result is Spec spec)
                    {
                        Database.ResolveSpecFields(spec);
                    }
                }

                return result;
            }
        }
    }
}
