/*
 * Holds one tree together with its serialised bytes, so that an autosave writer can attach a
 * pre-built node instead of serialising the persistent data again. PersistentDataWarmer fills the
 * cache in the background. TryWrite only uses it on a thread whose Active flag is set, and it
 * waits for a matching in-flight warm before filling the cache itself. Trees containing file paths
 * are recorded without bytes, so they are always written the normal way.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using System;
using System.Diagnostics;
using System.Threading;

namespace Grasshopper2.Doc
{
  internal sealed class PersistentDataCache
  {
    /// <summary>
    /// ThreadStatic gives each thread its own flag, which defaults to false on every thread.
    /// </summary>
    [ThreadStatic]
    private static bool _active; // Only the directly called write task within wherever will ever set this to true!
    public static bool Active { get => _active; set => _active = value; }

    public static readonly Name NodeName = new Name("PersistentData");

    /// <summary>
    /// Searches depth first through items and child nodes, returning at the first FilePath item.
    /// </summary>
    private static bool ContainsFilePaths(GrasshopperIO.DataBase.Node node)
    {
      foreach (var item in node.Items)
      {
        if (item.Type == GrasshopperIO.DataBase.DataType.FilePath)
          return true;
      }

      foreach (var child in node.Nodes)
      {
        if (ContainsFilePaths(child))
          return true;
      }

      return false;
    }

    private sealed class Entry
    {
      public Entry(ITree tree, byte[] bytes)
      {
        Tree = tree;
        Bytes = bytes;
      }

      public ITree Tree { get; }
      public byte[] Bytes { get; }
    }

    /// <summary>
    /// The entry is replaced whole via Volatile, so a single read always yields a matching Tree and
    /// Bytes pair.
    /// </summary>
    private Entry _entry;

    public bool Holds(ITree tree)
    {
      var entry = Volatile.Read(ref _entry);
      return entry != null && entry.Tree == tree;
    }

    public void Forget()
    {
      Volatile.Write(ref _entry, null);
    }

    /// <summary>
    /// Returns the serialised length, or 0 when the tree is already held or contains file paths. A
    /// null-bytes entry is still stored so that Holds succeeds and the same tree is not serialised
    /// repeatedly.
    /// </summary>
    public int Fill(ITree tree)
    {
      if (Holds(tree))
        return 0;

      var node = GrasshopperIO.DataBase.Node.Create(NodeName);
      Garden.WriteITree(node, tree);

      byte[] bytes;
      if (ContainsFilePaths(node))
      {
        bytes = null; // Never cache file paths!
      }
      else
      {
        bytes = GrasshopperIO.IO.WriteNodeToByteArray(node, null);
      }

      Volatile.Write(ref _entry, new Entry(tree, bytes));
      return bytes?.Length ?? 0;
    }

    /// <summary>
    /// A false result means the caller must serialise the tree itself.
    /// </summary>
    public bool TryWrite(IWriter writer, ITree tree, AbstractParameter owner)
    {
      if (!Active || writer is not GrasshopperIO.DataBase.Node node)
        return false; // Only the directly called write task method can benefit!

      if (!Holds(tree))
      {
        Stopwatch stopwatch = Stopwatch.StartNew();
        // If the warmer is currently filling this cache with this tree, it blocks until that job
        // ends instead of serialising the tree twice.
        if (PersistentDataWarmer.WaitForJob(this, tree))
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Autosave waited {stopwatch.Elapsed.TotalMilliseconds:0} ms for '{owner?.DisplayName}' to finish warming.");
        }
        stopwatch.Restart();

        int incrementalLength = Fill(tree);
        if (incrementalLength > 0)
        {
          Diagnostics.Logger.Add(Diagnostics.Level.Info, $"Autosave serialised '{owner?.DisplayName}' itself: {tree.ItemCount} items, {incrementalLength / 1024.0:0} KB in {stopwatch.Elapsed.TotalMilliseconds:0} ms.");
        }
      }

      // The entry is read again because another thread may have replaced or forgotten it since
      // Fill.
      Entry entry = Volatile.Read(ref _entry);
      if (entry == null || entry.Tree != tree || entry.Bytes == null)
        return false;

      node.AddSerialisedNode(entry.Bytes);
      return true;
    }
  }
}
