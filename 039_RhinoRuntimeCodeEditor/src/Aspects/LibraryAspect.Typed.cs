/*
 * Narrows the untyped library aspect to concrete shelf, path and code types. The base's CreateItem
 * overloads taking ILibraryPath or ICode are sealed here and forward to typed abstract overloads
 * after a runtime type check, so subclasses implement only the typed ones. The nested LibraryItem
 * hands its model and source to the base item and adds typed TryGet accessors over the stored path
 * or code.
 */
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  using JetBrains.Annotations;
  using Languages;
  using Models;
  
  public abstract class LibraryAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode>
    : LibraryAspect <TLibrary, TFilters, TItem, TItemOut>
    where TLibrary : ILibrary<TShelf, TPath, TCode>
    where TFilters : ILibraryFiltersAspect
    where TItem : LibraryAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode>.LibraryItem, TItemOut
    where TItemOut : ILibraryItem
    where TShelf : class, ILibraryShelf<TPath, TCode>
    where TPath : class, ILibraryPath
    where TCode : class, ICode
  {
    #region Constructor
    
    protected LibraryAspect() { }
    
    #endregion
    #region Methods : Items

    protected abstract TItem CreateItem([NotNull] TPath path);
    protected abstract TItem CreateItem([NotNull] TCode code);

    #endregion
    #region Implementation

    /// <summary>
    /// Throws ArgumentTypeException when the path is not a TPath, for instance a path of another
    /// library's path type, rather than returning no item.
    /// </summary>
    protected sealed override TItem CreateItem([NotNull] ILibraryPath path)
    {
      if (path is TPath tPath)
        return CreateItem(tPath);

      throw new ArgumentTypeException(nameof(path), typeof(TPath));
    }
    /// <summary>
    /// Same check as the path overload: code of any type other than TCode raises
    /// ArgumentTypeException.
    /// </summary>
    protected sealed override TItem CreateItem([NotNull] ICode code)
    {
      if (code is TCode tCode)
        return CreateItem(tCode);

      throw new ArgumentTypeException(nameof(code), typeof(TCode));
    }

    #endregion
    #region LibraryItem
    
    public abstract class LibraryItem : LibraryAspect<TLibrary, TFilters, TItem, TItemOut>.LibraryItem
    {
      #region Constructors

      protected LibraryItem([NotNull] LibraryAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode> model) : base(model) { }
      protected LibraryItem([NotNull] LibraryAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode> model, [NotNull] TPath path) : base(model, path) { }
      protected LibraryItem([NotNull] LibraryAspect<TLibrary, TFilters, TItem, TItemOut, TShelf, TPath, TCode> model, [NotNull] TCode code) : base(model, code) { }
      protected LibraryItem([NotNull] Uri uri) : base(uri) { }

      #endregion

      /// <summary>
      /// Returns false both when the item holds no path and when its path is of a different type
      /// than TPath.
      /// </summary>
      public bool TryGet([CanBeNull] out TPath path)
      {
        path = m_path as TPath;

        return !(path is null);
      }
      public bool TryGet([CanBeNull] out TCode code)
      {
        code = m_code as TCode;

        return !(code is null);
      }
    }

    #endregion
  }
}
