/*
 * Declares a test browser over a stored tests library that runs tests with progress reporting,
 * cancels and clears them, and tracks overall status and whether any or failed results exist.
 * TryFindTest maps a code to its stored test, TryGetResult returns a test's timed result, and
 * GetAddTemplates offers script templates for a language. Commands cover reload, running all,
 * selected or many selected, cancelling, filtering and clearing.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code;

public interface ITestsAspect : ISiteAspect,
                                IDeferredAsync,
                                ILibraryAspect<ITestItem>
{
  /// <summary>
  /// Redeclares Library with the tests library type; callers holding an ISiteAspect reference reach
  /// the base property instead.
  /// </summary>
  IStoredTestsLibrary Library { get; }

  ITestsFiltersAspect FiltersAspect { get; }

  ILanguagesAspect Languages { get; set; }

  TestingState Status { get; }

  bool HasResults { get; }

  bool HasFailedResults { get; }

  Task<bool> Open(IStoredTestsLibrary library);

  IEnumerable<IScriptTemplate> GetAddTemplates(LanguageIdentity identity);

  bool TryFindTest(Code code, out StoredTest test);

  bool TryGetResult(StoredTest test, out TimedRunResult result);

  Task Run(ProgressReporter reporter);

  Task Run(ProgressReporter reporter, CancellationToken token);

  Task Cancel();

  Task Clear();

  ICommand ReloadCommand { get; set; }

  ICommand RunOrCancelCommand { get; set; }

  IToggleCommand ToggleFilterFailedCommand { get; set; }

  ICommand FilterResultsCommand { get; set; }

  ICommand RunCommand { get; set; }

  ICommand RunSelectedCommand { get; set; }

  ICommand RunManySelectedCommand { get; set; }

  ICommand CancelRunCommand { get; set; }


  ICommand ClearResultsCommand { get; set; }
}
