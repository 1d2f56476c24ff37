using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor
{
    /// <summary>
    /// Bindings holds the registrations made through the IBinderBindings overloads.
    /// </summary>
    public interface IBinder : INotifier, IBinderBindings, IDisposable
    {
        BinderBindings Bindings { get; }
    }

    public interface IBinderBindings : IDisposable
    {
        //- bind the trigger on a specific property that's changed
        IBinding Bind(Action trigger, INotifier notifier, string name);

        //- bind the trigger on each named property that's changed
        IBinding Bind(Action trigger, INotifier notifier, params string[] names);

        //- bind the setter on a specific property that's changed
        IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, string name);

        //- bind the setter on each named property that's changed
        IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, params string[] names);

        /// <summary>
        /// The expression names the watched property, keeping the name in step with refactoring
        /// instead of a string.
        /// </summary>
        IBinding Bind<T>(Action trigger, T notifier,
            Expression<Func<T, object>> expr) where T : INotifier;
        IBinding Bind<T, TValue>(Action<TValue> setter, T notifier,
            Expression<Func<T, TValue>> expr) where T : INotifier;

        /// <summary>
        /// Removes every binding made through this object.
        /// </summary>
        void Unbind();
    }

    public interface IBinding
    {
        /// <summary>
        /// A disabled binding stays registered but does not fire.
        /// </summary>
        bool Enabled { get; set; }
        bool IsBound { get; }

        void Unbind();
        /// <summary>
        /// Joining ties another binding to this one.
        /// </summary>
        void Join(IBinding other);
    }
}
