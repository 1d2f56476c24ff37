/*
 * Serialises a node tree to a versioned binary layout and to an element-based text form, and reads
 * the binary layout back. Each node writes a version byte, its name label and index, a
 * shared-storage flag, item and child counts, its items, then each child in turn, so reading
 * recurses in the same order. A node still holding raw serialised bytes writes them unchanged.
 * Reading dispatches on the version byte; version 1 lacks the shared-storage flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace GrasshopperIO.DataBase
{
  [DebuggerDisplay("{" + nameof(Topology) + "}")]
  public sealed partial class Node : IBinary, ISml, IWriter, IReader, IEquatable<Node>
  {
    #region binary serialisation

    public static readonly DateTime IoVersionSpec = new DateTime(2023, 12, 18);

    public const byte IoVersionNumber = 2;

    void IBinary.Write(BinaryWriter writer, WriteContext context)
    {
      // Just write out the serialised bytes if we have them.
      if (_serialised != null)
      {
        writer.Write(_serialised);
        return;
      }

      writer.Write(IoVersionNumber);
      writer.Write(Name.Label);
      writer.Write(Name.Index);

      // The shared-storage flag is always written as false, so readers go straight to the counts.
      writer.Write(false);

      writer.Write(ItemCount);
      writer.Write(NodeCount);

      if (ItemCount > 0)
      {
        foreach (var src in Items)
        {
          var item = src;

          // Fix relative path values if necessary.
          if (item.Type == DataType.FilePath)
          {
            // A file path without a relative form gains one computed against the context
            // directory. This is done on a copy of the item, so the stored item is unchanged;
            // without a context path the item is written as is.
            if (item.Value.GetFilePath.Relative == null)
            {
              var cd = context?.Path;
              if (!string.IsNullOrEmpty(cd))
              {
                var workdir = new FileSystemPath(cd);
                var updated = item.Value.GetFilePath.WithRelative(workdir);
                item = new Item(item.Name, updated);
              }
            }
          }

          Item.Write(writer, item);
        }
      }

      if (NodeCount > 0)
      {
        foreach (var node in Nodes)
          ((IBinary)node).Write(writer, context);
      }
    }
    void IBinary.Read(BinaryReader reader, ReadContext context)
    {
      var spec = ReadSpec(reader);

      switch (spec)
      {
        case 1:
          ReadVersion1(reader, context);
          break;
        case 2:
          ReadVersion2(reader, context);
          break;
        default:
          throw new Exception(string.Format("Unsupported IO version number: {0}", spec));
      }
    }
    void ReadVersion1(BinaryReader reader, ReadContext context)
    {
      Name = new Name(reader.ReadString(), reader.ReadInt32());

      var item_count = ReadCount(reader);
      var node_count = ReadCount(reader);

      SafeItems = null;
      if (item_count > 0)
      {
        var list = new List<Item>();
        for (var i = 0; i < item_count; i++)
        {
          Item.Read(reader, out var item);
          if (item != null)
            list.Add(item);
        }

        EnsureItemCollection();
        SafeItems.AddRange(list);
      }

      SafeNodes = null;
      if (node_count > 0)
      {
        var list = new List<Node>();
        for (var i = 0; i < node_count; i++)
        {
          var node = new Node(this, Name.Empty);
          ((IBinary)node).Read(reader, context);

          list.Add(node);
          node._wipeHash = WipeHash;
        }

        EnsureNodeCollection();
        SafeNodes.AddRange(list);
      }

      WipeHash();
    }
    void ReadVersion2(BinaryReader reader, ReadContext context)
    {
      Name = new Name(reader.ReadString(), reader.ReadInt32());
      // An equal name is replaced by the shared Name.Empty instance.
      if (Name == Name.Empty)
        Name = Name.Empty;

      var shared = reader.ReadBoolean();

      // When the flag is set, an Int32 follows. Any value other than -1 means a shared storage
      // block follows, which is read to move past it and then dropped.
      if (shared && reader.ReadInt32() != -1)
      {
        var storage = new SharedStorage();
        ((IBinary)storage).Read(reader, context);
      }

      var item_count = ReadCount(reader);
      var node_count = ReadCount(reader);

      // Existing items and children are discarded first, so reading into a populated node replaces
      // its content rather than merging with it.
      SafeItems = null;
      if (item_count > 0)
      {
        var list = new List<Item>();
        for (var i = 0; i < item_count; i++)
        {
          Item.Read(reader, out var item);
          // Items that Item.Read returns as null are skipped, so the final count can be below the
          // stored count.
          if (item != null)
            list.Add(item);
        }

        EnsureItemCollection();
        SafeItems.AddRange(list);
      }

      SafeNodes = null;
      if (node_count > 0)
      {
        var list = new List<Node>();
        for (var i = 0; i < node_count; i++)
        {
          // Each child reads its own subtree from the same stream, then is linked so that its
          // later edits clear this node's cached hash.
          var node = new Node(this, Name.Empty);
          ((IBinary)node).Read(reader, context);

          list.Add(node);
          node._wipeHash = WipeHash;
        }

        EnsureNodeCollection();
        SafeNodes.AddRange(list);
      }

      WipeHash();
    }
    static byte ReadSpec(BinaryReader reader)
    {
      var spec = reader.ReadByte();
      // Version byte 0 is rejected, as is anything above IoVersionNumber (2).
      if (spec == 0)
        throw new Exception(string.Format("Invalid specification version: '{0}'. Data cannot be deserialised.", spec));
      if (spec > IoVersionNumber)
        throw new Exception(string.Format("Incompatible specification version: '{0}'. Only data compliant with version '{1}' or lower can be deserialised.", spec, IoVersionNumber));

      return spec;
    }
    static int ReadCount(BinaryReader reader)
    {
      var count = reader.ReadInt32();
      if (count < 0)
        throw new Exception(string.Format("Invalid element count: '{0}'. Data cannot be deserialised.", count));

      return count;
    }
    #endregion

    #region xml serialisation

    /// <summary>
    /// The text form writes items and children inside one element named after the node; file paths
    /// are not rewritten here as they are in the binary form.
    /// </summary>
    void ISml.Write(SmlWriter writer, WriteContext context)
    {
      using (writer.BeginElement(Name))
      {
        if (ItemCount > 0)
        {
          foreach (var src in Items)
          {
            var item = src;

            Item.Write(writer, item);
          }
        }
        if (NodeCount > 0)
        {
          foreach (var node in Nodes)
            ((ISml)node).Write(writer, context);
        }
      }
    }

    #endregion
  }
}
