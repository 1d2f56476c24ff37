/*
 * Declares an asynchronous library of test items that opens a directory, optionally on a given
 * storage site, runs with a progress reporter, and exposes status and results.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface ITestingAspect : ILibraryAspect<ITestItem>
  {
    TestingState Status { get; }

    bool HasResults { get; }

    IStorageSite Site { get; }
    
    Task Open(Uri directory);

    Task Open(IStorageSite site, Uri directory);

    Task Close();

    Task Run(ContextProgressReporter reporter);

    Task Cancel();

    Task Clear();
  }
}
