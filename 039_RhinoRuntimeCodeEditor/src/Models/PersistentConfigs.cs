/*
 * Reads and writes a serializable settings object through file-backed storage, with a schema
 * identified by a string id. Loading and storing both first make sure the file exists, then create
 * one FileStorage and reuse it; subclasses turn storage state into the instance in LoadConfigs and
 * write it in StoreConfigs. Failures are logged and reported as false instead of thrown.
 * BeginStorageChanged and EndStorageChanged bracket storage creation, each store and disposal,
 * giving subclasses a place to attach and detach around them.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class PersistentConfigsSchema : IEquatable<PersistentConfigsSchema>, ISerializable
    {
        public static PersistentConfigsSchema Empty { get; } = new PersistentConfigsSchema();

        protected string m_id = string.Empty;

        [DataConstructor]
        protected PersistentConfigsSchema() { }
        public PersistentConfigsSchema(string id)
        {
            // Null or empty ids are rejected, so only Empty, the data constructor or Read can give
            // a schema an empty id.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            m_id = id;
        }

        public static bool operator !=(PersistentConfigsSchema left, PersistentConfigsSchema right)
        {
            return !(left == right);
        }

        public static bool operator ==(PersistentConfigsSchema left, PersistentConfigsSchema right)
        {
            if (left is null)
            {
                if (right is null) return true;
                return false;
            }
            return left.Equals(right);
        }

        public bool Equals(PersistentConfigsSchema other)
        {
            if (other is null) return false;
            // Ids compare with string equality, which is ordinal and case-sensitive.
            return m_id == other.m_id;
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any non-schema object into null, which Equals treats as unequal.
            return Equals(obj as PersistentConfigsSchema);
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        public override string ToString()
        {
            return m_id;
        }

        public virtual void Read(IReader reader)
        {
            // The schema is serialized as one string primitive holding its id; Read replaces the
            // id without the constructor's empty check.
            using (var primReader = reader.ToPrimitive<string>())
                m_id = primReader.Read();
        }

        public virtual void Write(IWriter writer)
        {
            using (var primWriter = writer.ToPrimitive<string>())
                primWriter.Write(m_id);
        }
    }

    public abstract class PersistentConfigs<TSerializable> : IDisposable
    where TSerializable : ISerializable
    {
        public event PersistentConfigsChangedHandler Changed;

        protected readonly string m_file;
        protected readonly PersistentConfigsSchema m_schema;
        /// <summary>
        /// A null value for either storage option leaves the FileStorage default in place.
        /// </summary>
        protected readonly bool? m_storageEvents;
        protected readonly StorageEventFilter? m_storageEventFilter;

        protected FileStorage m_storage;
        protected bool m_hasStorage;

        public PersistentConfigs(string settingsFile, PersistentConfigsSchema schema, bool? storageEvents = null, StorageEventFilter? storageEventFilter = null)
        {
            m_file = settingsFile;
            m_schema = schema;
            m_storageEvents = storageEvents;
            m_storageEvents = storageEvents;
            m_storageEventFilter = storageEventFilter;
        }

        /// <summary>
        /// Both async methods do the synchronous work on the calling thread and wrap the result in
        /// a finished task.
        /// </summary>
        public virtual Task<bool> TryLoadAsync(TSerializable instance)
        {
            return Task.FromResult(TryLoad(instance));
        }

        public virtual Task<bool> TryStoreAsync(TSerializable instance)
        {
            return Task.FromResult(TryStore(instance));
        }

        public virtual bool TryLoad(TSerializable instance)
        {
            // A failure to create the file, create the storage or load ends in false, and every
            // such failure is logged.
            if (TryCreateFile(m_file))
            {
                if (TryCreateStorage(m_file))
                {
                    try
                    {
                        var state = m_storage.Load();
                        // Success here means Load and LoadConfigs finished without throwing.
                        var possible = LoadConfigs(state, instance);
                        return true;
                    }
                    catch (Exception loadError)
                    {
                        RhinoCode.Logger.Error($"Error loading settings \"{m_file}\" | {loadError}");
                    }
                }
            }

            return false;
        }

        public virtual bool TryStore(TSerializable instance)
        {
            if (TryCreateFile(m_file))
            {
                if (TryCreateStorage(m_file))
                {
                    try
                    {
                        // End and Begin bracket the write, and the finally runs
                        // BeginStorageChanged after success or failure alike, so the hooks are
                        // restored even when StoreConfigs throws.
                        EndStorageChanged(m_storage);

                        // StoreConfigs receives the schema fixed at construction.
                        StoreConfigs(m_schema, instance);
                        return true;
                    }
                    catch (Exception storeError)
                    {
                        RhinoCode.Logger.Error($"Error storing settings \"{m_file}\" | {storeError}");
                    }
                    finally {
                        BeginStorageChanged(m_storage);
                    }
                }
            }

            return false;
        }

        protected virtual void OnConfigsChanged()
        {
            // Raising with no subscribers does nothing.
            Changed?.Invoke();
        }

        protected abstract PersistentConfigsSchema LoadConfigs(StorageState state, TSerializable instance);
        protected abstract void StoreConfigs(PersistentConfigsSchema schema, TSerializable instance);

        protected virtual void BeginStorageChanged(FileStorage storage) { }
        protected virtual void EndStorageChanged(FileStorage storage) { }

        protected bool TryCreateStorage(string filePath)
        {
            // Storage is built at most once; after a failure m_hasStorage stays false and the next
            // call tries again.
            if (m_hasStorage) return true;

            try
            {
                m_storage = new FileStorage(filePath);

                if (m_storageEventFilter.HasValue)
                    m_storage.EventsFilter = m_storageEventFilter.Value;

                if (m_storageEvents.HasValue)
                    m_storage.Events = m_storageEvents.Value;

                m_hasStorage = true;

                // BeginStorageChanged runs once when the storage is first created, paired with the
                // EndStorageChanged call in Dispose.
                BeginStorageChanged(m_storage);

                return true;
            }
            catch (Exception loadError)
            {
                RhinoCode.Logger.Error($"Error loading settings \"{filePath}\" | {loadError}");
            }

            return false;
        }

        protected static bool TryCreateFile(string filePath)
        {
            // An existing file is used as is; otherwise EnsureFile creates it, and any exception
            // is logged and turned into false.
            if (File.Exists(filePath)) return true;

            try
            {
                filePath.EnsureFile();
                return true;
            }
            catch (Exception createError)
            {
                RhinoCode.Logger.Error($"Error creating settings \"{filePath}\" | {createError}");
            }

            return false;
        }

        /// <summary>
        /// Builds a separate FileStorage with events on for a one-off read; it is not kept in
        /// m_storage and does not call the hooks.
        /// </summary>
        protected static bool TryLoadFile(string filePath, out StorageState state)
        {
            state = null;

            try
            {
                var storage = new FileStorage(filePath) { Events = true };
                state = storage.Load();
                return true;
            }
            catch (Exception loadError)
            {
                RhinoCode.Logger.Error($"Error loading settings file \"{filePath}\" | {loadError}");
            }

            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Tears down only storage that was created: it runs EndStorageChanged, turns events
            // off and drops the reference.
            if (disposing && m_hasStorage)
            {
                EndStorageChanged(m_storage);
                m_storage.Events = false;
                m_storage = null;
            }
        }
    }
}
