/*
 * Gathers the reflection and serialisation helpers for IStorable values in one static class. Types
 * are checked for an instance constructor that takes a single IReader, and the verdict is cached
 * together with a failure reason. Types map to persistent Guid identifiers through an attribute or
 * ICustomIoId, and Guids map back to types through explicit registration or the LinkType event.
 * The binary read and write helpers pass every payload through a Node: a storable is stored under
 * a fixed key and read back from that same key. Duplicate round-trips an instance through a Node
 * and its reader constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GrasshopperIO.DataBase;

namespace GrasshopperIO
{
  /// <summary>
  /// GrasshopperIO two-way IO serialisation functionality. Also contains all the reflection 
  /// logic necessary to create duplicates of <see cref="IStorable"/> types.
  /// </summary>
  public static class IO
  {
    #region IStorable reflection
    /// <summary>
    /// Guards _valid, _invalid and _restorableTypes. The two id caches below use _typeIdCache as
    /// their lock instead.
    /// </summary>
    private static readonly object _lock = new object();
    /// <summary>
    /// Keeps the rejection reason for each type, so later calls return it without repeating
    /// reflection.
    /// </summary>
    private static readonly Dictionary<Type, string> _invalid = new Dictionary<Type, string>();
    private static readonly Dictionary<Type, ConstructorInfo> _valid = new Dictionary<Type, ConstructorInfo>();
    private static readonly Type _typeIReader = typeof(IReader);
    private static readonly Type _typeIStorable = typeof(IStorable);

    /// <summary>
    /// Stores the instance into a fresh node and passes that node to the cached reader constructor.
    /// The copy therefore holds exactly what Store writes and that constructor reads.
    /// </summary>
    public static IStorable Duplicate(IStorable instance)
    {
      if (instance == null) throw new ArgumentNullException("instance");

      //This can fail.
      if (!ValidateIStorable(instance.GetType(), out ConstructorInfo constructor, out string reason))
        throw new IOException("Data is not a valid IStorable type: " + reason);

      var ns = Node.Create();
      instance.Store(ns);

      //This should not fail.
      return (IStorable)constructor.Invoke(new[] { ns });
    }

    public static T Duplicate<T>(T instance) where T : IStorable
    {
      return (T)Duplicate((IStorable)instance);
    }

    public static bool ValidateIStorable(Type type, out string reason)
    {
      return ValidateIStorable(type, out var _, out reason);
    }

    /// <summary>
    /// Interface, abstract and open generic types are rejected before taking the lock and are never
    /// cached. Every other verdict is cached under _lock for all later calls.
    /// </summary>
    public static bool ValidateIStorable(Type type, out ConstructorInfo constructor, out string reason)
    {
      if (type.IsInterface)
      {
        constructor = null;
        reason = "Interfaces cannot be deserialised and thus cannot be valid IStorable types.";
        return false;
      }

      if (type.IsAbstract)
      {
        constructor = null;
        reason = "Abstract classes cannot be deserialised and thus cannot be valid IStorable types.";
        return false;
      }

      if (type.ContainsGenericParameters)
      {
        constructor = null;
        reason = "A generic type cannot be deserialised and thus cannot be a valid IStorable type.";
        return false;
      }

      reason = null;
      lock (_lock)
      {
        if (_valid.TryGetValue(type, out constructor))
          return true;

        if (_invalid.TryGetValue(type, out reason))
          return false;

        if (!_typeIStorable.IsAssignableFrom(type))
        {
          reason = "Type does not implement GrasshopperIO.IStorable.";
          _invalid.Add(type, reason);
          return false;
        }

        if (!GetIStorableConstructor(type, out constructor))
        {
          reason = "No accessible constructor with a single IReader argument.";
          _invalid.Add(type, reason);
          return false;
        }

        _valid.Add(type, constructor);
        return true;
      }
    }

    /// <summary>
    /// Takes the first instance constructor, public or not, whose only parameter can hold an
    /// IReader. A parameter typed as a base of IReader, such as object, also matches. The result is
    /// not cached here.
    /// </summary>
    public static bool GetIStorableConstructor(Type type, out ConstructorInfo constructor)
    {
      var ctors = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

      foreach (ConstructorInfo ctor in ctors)
      {
        var ctorParams = ctor.GetParameters();
        if (ctorParams.Length != 1)
          continue;

        if (!ctorParams[0].ParameterType.IsAssignableFrom(_typeIReader))
          continue;

        constructor = ctor;
        return true;
      }

      constructor = null;
      return false;
    }
    #endregion

    #region Type linkage
    private static readonly Dictionary<Type, Guid> _typeIdCache = new Dictionary<Type, Guid>();
    /// <summary>
    /// This cache is kept apart from the one above because inherited lookup can see a base class's
    /// attribute that the non-inherited lookup misses.
    /// </summary>
    private static readonly Dictionary<Type, Guid> _typeIdCacheInherit = new Dictionary<Type, Guid>();
    private static readonly Dictionary<Guid, Type> _restorableTypes = new Dictionary<Guid, Type>();

    /// <summary>
    /// Gets the IO persistent unique identifier associated with a given type.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="inherit">Whether to also look at base classes.</param>
    public static Guid GetIoId(this Type type, bool inherit = false)
    {
      if (!TryGetIoId(type, out Guid id, inherit))
        throw new Exception("Type is not associated with an identifier.");
      return id;
    }

    public static bool TryGetIoId(this Type type, out Guid id, bool inherit = false)
    {
      var cache = inherit ? _typeIdCacheInherit : _typeIdCache;
      // Both caches are guarded by the same monitor, whichever one is selected.
      lock (_typeIdCache)
      {
        if (cache.TryGetValue(type, out id))
          return id != Guid.Empty;

        var att = type.GetCustomAttribute<IoIdAttribute>(inherit);
        if (att != null)
        {
          id = att.Id;
          cache.Add(type, id);
          return true;
        }

        // Needs a parameterless constructor. Any exception or null instance caches Guid.Empty, so
        // the type is not retried.
        if (typeof(ICustomIoId).IsAssignableFrom(type))
        {
          try
          {
            var instance = Activator.CreateInstance(type) as ICustomIoId;
            if (instance != null) id = instance.CustomIoId;
            else id = Guid.Empty;
          }
          catch
          {
            id = Guid.Empty;
          }

          cache.Add(type, id);
          return id != Guid.Empty;
        }

        cache.Add(type, Guid.Empty);
      }

      id = Guid.Empty;
      return false;
    }

    public static bool IsObsolete(this Type type, out string workAround)
    {
      // Only attributes declared on the type itself are inspected, and the first
      // ObsoleteAttribute's message is returned.
      foreach (object atr in type.GetCustomAttributes(false))
      {
        if (atr is ObsoleteAttribute obsolete)
        {
          workAround = obsolete.Message;
          return true;
        }
      }

      workAround = null;
      return false;
    }

    /// <summary>
    /// Use this event handler to associate a <see cref="Type"/> instance for a <see cref="LinkTypeEventArgs.Identifier"/>.
    /// The event will only fire if a type Identifier is requested and it does not already exist,
    /// if this is not the case then the listed types <see cref="IoIdAttribute"/> value will be used.
    /// Be sure not to return any types without valid IO Identifiers because deserialisation will most definitely fail.
    /// </summary>
    public static event EventHandler<LinkTypeEventArgs> LinkType;

    /// <summary>
    /// Tries to look up a <see cref="Type"/> given a <see cref="Guid"/>.
    /// </summary>
    public static Type ResolveType(Guid identifier)
    {
      // LinkType handlers run while _lock is held, and any exception they throw is swallowed. Only
      // a non-null answer is cached, so an unknown id raises the event again on the next request.
      lock (_lock)
      {
        if (_restorableTypes.TryGetValue(identifier, out Type type)) return type;
        var args = new LinkTypeEventArgs(identifier);
        try { LinkType?.Invoke(null, args); } catch { }
        if (args.Type == null) return null;
        _restorableTypes.Add(identifier, args.Type);
        return args.Type;
      }
    }

    /// <returns>True if the <paramref name="id"/> has been associated with <paramref name="type"/>, false if the identifier is 
    /// already associated with a type.</returns>
    public static bool RegisterRestorableType(Type type, Guid id)
    {
      if (type == null) throw new ArgumentNullException("type");
      if (id == Guid.Empty) throw new ArgumentException("'Guid.Empty' is not a valid IoId for type: " + type.FullName);

      lock (_lock)
      {
        // The first registration for an id wins, and later types for it are refused.
        if (_restorableTypes.ContainsKey(id))
          return false;

        _restorableTypes.Add(id, type);
        return true;
      }
    }

    /// <summary>
    /// Registers a restorable type, attempts to use the IO identifier extracted from the type.
    /// </summary>
    /// <returns>True on success, false otherwise.</returns>
    public static bool RegisterRestorableType(Type type)
    {
      // Uses the non-inherited identifier, so a type without its own IoIdAttribute or ICustomIoId
      // is not registered.
      if (TryGetIoId(type, out Guid id))
        return RegisterRestorableType(type, id);

      return false;
    }
    #endregion

    #region IWriter / IReader support
    public static byte[] WriteNodeToByteArray(IWriter node, string pathHint = null)
    {
      using (var ms = new MemoryStream())
      {
        WriteNodeToStream(node, ms, new WriteContext(pathHint));
        return ms.ToArray();
      }
    }

    public static void WriteNodeToFile(IWriter node, string path)
    {
      using (FileStream fs = File.Create(path))
        WriteNodeToStream(node, fs, new WriteContext(path));
    }

    public static void WriteNodeToStream(IWriter node, Stream stream, WriteContext context)
    {
      // The writer is flushed but not disposed, so the stream stays open for the caller.
      var writer = new BinaryWriter(stream, Encoding.UTF8, false);
      WriteNodeToStream(node, writer, context);
      writer.Flush();
    }

    /// <summary>
    /// The node must also implement IBinary, otherwise the cast throws. A null context becomes one
    /// without a path.
    /// </summary>
    public static void WriteNodeToStream(IWriter node, BinaryWriter writer, WriteContext context)
    {
      ((IBinary)node).Write(writer, context ?? new WriteContext(null));
    }

    public static void WriteStorableToFile(IStorable storable, string path)
    {
      using (FileStream fs = File.Create(path))
        WriteStorableToStream(storable, fs, new WriteContext(path));
    }

    public static void WriteStorableToStream(IStorable storable, Stream stream, WriteContext context)
    {
      var writer = new BinaryWriter(stream);
      WriteStorableToStream(storable, writer, context);
    }

    public static void WriteStorableToStream(IStorable storable, BinaryWriter writer, WriteContext context)
    {
      var ns = Node.Create();
      // The key "Value" must match the one read back in ReadStorableFromStream.
      ns.Storable("Value", storable);
      WriteNodeToStream(ns, writer, context);
    }

    public static IReader ReadNodeFromByteArray(byte[] array, string pathHint = null)
    {
      // An empty array is refused with the same exception as a null one.
      if (array == null || array.Length == 0)
        throw new ArgumentNullException("array");

      using (var ms = new MemoryStream(array))
        return ReadNodeFromStream(ms, new ReadContext(pathHint));
    }

    public static IReader ReadNodeFromFile(string path)
    {
      using (FileStream fs = File.OpenRead(path))
        return ReadNodeFromStream(fs, new ReadContext(path));
    }

    public static IReader ReadNodeFromStream(Stream stream, ReadContext context)
    {
      // Disposing the reader also closes the stream. The node is fully read before that happens.
      using (var reader = new BinaryReader(stream, Encoding.UTF8, false))
        return ReadNodeFromStream(reader, context);
    }

    public static IReader ReadNodeFromStream(BinaryReader reader, ReadContext context)
    {
      var node = Node.Create();
      ((IBinary)node).Read(reader, context ?? new ReadContext(null));
      return node;
    }

    public static IStorable ReadStorableFromFile(string path)
    {
      using (FileStream fs = File.OpenRead(path))
        return ReadStorableFromStream(fs, new ReadContext(path));
    }

    public static IStorable ReadStorableFromStream(Stream stream, ReadContext context)
    {
      using (var reader = new BinaryReader(stream))
        return ReadStorableFromStream(reader, context);
    }

    public static IStorable ReadStorableFromStream(BinaryReader reader, ReadContext context)
    {
      return ReadNodeFromStream(reader, context).Storable("Value");
    }

    public static T ReadStorableFromFile<T>(string path) where T:IStorable
    {
      using (FileStream fs = File.OpenRead(path))
        return ReadStorableFromStream<T>(fs, new ReadContext(path));
    }

    public static T ReadStorableFromStream<T>(Stream stream, ReadContext context) where T : IStorable
    {
      using (var reader = new BinaryReader(stream))
        return ReadStorableFromStream<T>(reader, context);
    }

    public static T ReadStorableFromStream<T>(BinaryReader reader, ReadContext context) where T : IStorable
    {
      return ReadNodeFromStream(reader, context).Storable<T>("Value");
    }

    public static byte[] WriteStorableToByteArray(IStorable value, Name name = null)
    {
      var ns = Node.Create();
      // The byte-array pair defaults to the key "X", so the writer and the reader must agree on
      // the name.
      ns.Storable(name ?? "X", value);
      return WriteNodeToByteArray(ns, null);
    }

    public static T ReadStorableFromByteArray<T>(byte[] bytes, Name name = null) where T:IStorable
    {
      var ns = ReadNodeFromByteArray(bytes, null);
      return ns.Storable<T>(name ?? "X");
    }
    #endregion
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
  public sealed class IoIdAttribute : Attribute
  {
    public IoIdAttribute(string id)
    {
      // Guid.Parse throws on a malformed string, and that error surfaces whenever the attribute is
      // fetched, for example inside TryGetIoId.
      Id = Guid.Parse(id);
    }

    public Guid Id { get; }
  }

  public sealed class LinkTypeEventArgs : EventArgs
  {
    public LinkTypeEventArgs(Guid id)
    {
      Identifier = id;
    }

    public Guid Identifier { get; }

    public Type Type { get; private set; }

    /// <summary>
    /// The first accepted type sticks. A type whose inherited identifier differs from Identifier is
    /// silently ignored, which leaves Type null for ResolveType.
    /// </summary>
    public void AssociateType(Type type)
    {
      if (type == null)
        return;

      if (Type != null)
        return; //No reverse associations, please.

      if (type.TryGetIoId(out Guid id, true) && id == Identifier)
        Type = type;
    }
  }
}
