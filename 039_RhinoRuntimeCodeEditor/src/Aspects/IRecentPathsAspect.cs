/*
 * Declares a recent-paths list updated by touching a URI on a storage site, with read, replace and
 * clear operations.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;
using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

public interface IRecentPathsAspect : IListAspect<RecentPath>
{
  void Touched(IStorageSite site, Uri uri);

  IEnumerable<RecentPath> GetExisting();

  void SetExisting(IEnumerable<RecentPath> codes);

  void Clear();
}
