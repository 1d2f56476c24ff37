using System.Runtime.CompilerServices;

namespace Grasshopper2.Geometry.Clipper;

//This list is like PooledList omitting list lengths
internal class OutRecPoolList : PooledList<OutRec> {
  /// <summary>
  /// Sentinel path marking a slot that Clear has already reset; Clear stops at the first such slot.
  /// </summary>
  static readonly PathDiscrete tombStone = new();

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public OutRec Add() {
    TryGrow();
    // A slot past _size may still hold a record from an earlier round, which is reset here instead
    // of being reallocated.
    var item = _items[_size];
    if (item == null) {
      item = new OutRec();
      _items[_size] = item;
    } else {
      item.idx = 0;
      item.outPtCount = 0;
      item.owner = null;
      item.frontEdge = null;
      item.backEdge = null;
      item.pts = null;
      item.bounds = default;
      // A fresh path, so the shared tombstone instance is never handed out or written to.
      item.path = new PathDiscrete();
      item.polypath = null;
      item.isOpen = default;
      item.splits?.Clear();
      item.recursiveSplit = null;
    }
    _size++;
    return item;
  }

  public override void Clear() {
    //note list lengths aren't cleared
    base.Clear();
    for (int i = 0; i < _items.Length; i++) {
      var item = _items[i];
      // Slots after the first empty or tombstoned one were never used or were cleared by an
      // earlier Clear, so the scan can stop there.
      if (item == null || item.path == tombStone) {
        break;
      }
      item.path = tombStone; //to signify cleared
      // clean up bounded objects so tombstone OutRec objects
      // don't unwittingly hang on to in use objects
      item.owner = null;
      item.frontEdge = null;
      item.backEdge = null;
      item.pts = null;
      item.polypath = null;
      item.recursiveSplit = null;
    }
  }
}
