/*
 * Narrows a library aspect to concrete shelf, path and code types. The sealed overrides that take
 * any ILibraryPath or ICode check the runtime type and forward to the typed abstract CreateItem
 * overloads that subclasses implement. The nested LibraryItem passes its constructor arguments to
 * the base item and gives typed views of the path or code it holds.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public abstract class LibraryAspect<TLibrary, TItem, TItemOut, TShelf, TPath, TCode> :
                          LibraryAspect<TLibrary, TItem, TItemOut>

        where TLibrary : ILibrary<TShelf, TPath, TCode>
        where TItem : LibraryAspect<TLibrary, TItem, TItemOut, TShelf, TPath, TCode>.LibraryItem,TItemOut
        where TItemOut : ILibraryItem
        where TShelf : class, ILibraryShelf<TPath, TCode> 
        where TPath : class, ILibraryPath
        where TCode : class, ICode
    {
        protected abstract TItem CreateItem(TPath path);

        protected abstract TItem CreateItem(TCode code);

        /// <summary>
        /// Takes any ILibraryPath from the base class; a path of another type throws
        /// ArgumentTypeException naming the parameter and TPath instead of returning null.
        /// </summary>
        protected sealed override TItem CreateItem(ILibraryPath path)
        {
            if (path is TPath path2)
            {
                return CreateItem(path2);
            }              
            throw new ArgumentTypeException(nameof(path), typeof(TPath));
        }

        protected sealed override TItem CreateItem(ICode code)
        {
            if (code is TCode code2)
            {
                return CreateItem(code2);
            }           
            throw new ArgumentTypeException(nameof(code), typeof(TCode));
        }
        
        public abstract class LibraryItem : LibraryAspect<TLibrary, TItem, TItemOut>.LibraryItem
        {
            protected LibraryItem(LibraryAspect<TLibrary, TItem, TItemOut, TShelf, TPath, TCode> model)
                : base(model)
            {

            }

            protected LibraryItem(LibraryAspect<TLibrary, TItem, TItemOut, TShelf, TPath, TCode> model, TPath path)
                : base(model, path)
            {
                
            }

            protected LibraryItem(LibraryAspect<TLibrary, TItem, TItemOut, TShelf, TPath, TCode> model, TCode code)
                : base(model, code)
            {
                
            }
            
            /// <summary>
            /// Uses an as-cast, so this returns false without throwing when m_path is null or holds
            /// a path that is not a TPath.
            /// </summary>
            public bool TryGetPath(out TPath path)
            {
                path = m_path as TPath;
                return path != null;
            }

            /// <summary>
            /// Same pattern as TryGetPath: false when m_code is null or is not a TCode.
            /// </summary>
            public bool TryGetCode(out TCode code)
            {
                code = m_code as TCode;
                return code != null;
            }
        }
    }
}
