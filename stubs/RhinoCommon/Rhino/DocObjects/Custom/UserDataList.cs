// Stand-in for the host SDK: Rhino.DocObjects.Custom.UserDataList, the user data attached to one owner.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.DocObjects.Custom
{
  public class UserDataList : IEnumerable<UserData>
  {
    readonly List<UserData> m_items = new List<UserData>();

    internal UserDataList() { }

    public int Count => m_items.Count;

    public bool Add(UserData userdata)
    {
      if (userdata == null || m_items.Exists(u => u.GetType() == userdata.GetType()))
        return false;
      m_items.Add(userdata);
      return true;
    }

    public UserData Find(Type userdataType) => m_items.Find(u => u.GetType() == userdataType);

    public bool Remove(UserData userdata) => m_items.Remove(userdata);

    internal void CopyTo(UserDataList target)
    {
      foreach (var u in m_items)
        target.m_items.Add(u.DuplicateForCopy());
    }

    public IEnumerator<UserData> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }
}
