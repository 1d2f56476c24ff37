/*
 * Callback signatures for shared storages, items and nodes; each receives a parent token, and
 * storage and node callbacks also output a child token and return bool.
 */
using System;


namespace GrasshopperIO.DataBase {
    public delegate void SharedItemMethod(System.Guid key, Item item, 
        Object parentToken);

    internal delegate bool SharedMethod(SharedStorage storage, Object parentToken, 
        out Object childToken);

    public delegate bool SharedNodeMethod(System.Guid key, Node node, 
        Object parentToken, out Object childToken);
}
