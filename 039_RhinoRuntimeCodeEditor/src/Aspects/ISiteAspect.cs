/*
 * Declares a library browser over a storage site: Open works on the current directory, a given
 * directory, or a given site and directory, and Close closes it, each reporting success as a task
 * of bool. It exposes the site, its library and filters, languages for filtering and for adding
 * code, and typed try-get access to the library or its mutable form. Commands cover directory
 * changes, filtering, search clearing, opening and adding code.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

public interface ISiteAspect : ILibraryAspect,
                               IDeferredAsync
{
  IStorageSiteLibrary Library { get; }

  ISiteFiltersAspect FiltersAspect { get; }

  bool CanOrHasLibrary { get; }
  bool CanChangeDirectory { get; }
  bool IsMutable { get; }

  IStorageSite Site { get; }

  Task<bool> Open();

  Task<bool> Open(Uri directory);

  Task<bool> Open(IStorageSite site, Uri directory);

  Task<bool> Close();

  IEnumerable<LanguageRegistryEntry> GetFilterLanguages();

  IEnumerable<LanguageRegistryEntry> GetAddLanguages();
  
  bool TryGetLibrary<T>(out T siteLib) where T : IStorageSiteLibrary;

  bool TryGetMutable<T>(out T mutable) where T : IStorageSiteLibraryMutable;

  ICommand ChangeDirectoryCommand { get; set; }

  ICommand ClearDirectoryCommand { get; set; }

  ICommand OpenErrorsCommand { get; set; }

  ICommand OpenSelectedCommand { get; set; }

  ICommand AddCodeCommand { get; set; }

  IToggleCommand FilterCommand { get; set; }

  ICommand ClearSearchCommand { get; set; }

  ICommand ClearFilterCommand { get; set; }
}
