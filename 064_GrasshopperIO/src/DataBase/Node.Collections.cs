using System.IO;
using System.Linq;
using System.Text;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    NamedList<Item> SafeItems
    {
      get
      {
        // Before accessing the actual property, we verify that we are definitely
        // not using a compressed value. If we are, then we need to decompress prior
        // to returning the actual SafeItems object.
        Inflate();
        // Setting _serialised to null before reading makes re-entrant SafeItems and SafeNodes
        // access during the read skip inflation.
        return _items;
      }
      set => _items = value;
    }
    NamedList<Node> SafeNodes
    {
      get
      {
        // Before accessing the actual property, we verify that we are definitely
        // not using a compressed value. If we are, then we need to decompress prior
        // to returning the actual SafeNodes object.
        Inflate();
        return _nodes;
      }
      set => _nodes = value;
    }

    void Inflate()
    {
      // Maybe this node doesn't have a serialised value?
      var ser = _serialised;
      if (ser == null)
        return;

      // Set the serialised value to null so that it doesn't represent this node any more.
      _serialised = null;
      
      // Create a reader to recover the node from.
      using (var rd = new MemoryStream(ser))
      using (var rdr = new BinaryReader(rd, Encoding.UTF8, leaveOpen: false))
      {
        ((IBinary)this).Read(rdr, new ReadContext(null));
      }
    }

    void EnsureItemCollection()
    {
      // The getter runs Inflate first, so lazy bytes are unpacked before the decision to create an
      // empty list.
      if (SafeItems == null)
        SafeItems = new NamedList<Item>(e => e.Name);
    }
    void EnsureNodeCollection()
    {
      if (SafeNodes == null)
        SafeNodes = new NamedList<Node>(e => e.Name);
    }
  }
}
