/*
 * Declares a recent-codes list updated by touching a code, with read, replace and clear
 * operations.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Models;

public interface IRecentCodesAspect : IListAspect<RecentCode>
{
  void Touched(ICode code);

  IEnumerable<RecentCode> GetExisting();

  void SetExisting(IEnumerable<RecentCode> codes);

  void Clear();
}
