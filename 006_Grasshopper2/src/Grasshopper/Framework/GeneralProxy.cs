using System;
using System.ComponentModel;
using Grasshopper.Diagnostics;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Framework
{
    /// <summary>
    /// Represents a proxy class which can avoid loading whenever it is required to construct an initial,
    /// well-known instance of an object. This class is used to facilitate the search engine, which finds
    /// candidate proxies but does not completely initialise them simply as a performance optimisation.
    /// </summary>
    /// <typeparam name="T">The common interface or base class of the underlying instances.</typeparam>
    public abstract class GeneralProxy<T>
    {

        #region Life cycle

        /// <summary>
        /// Instantiates a new proxy object.
        /// </summary>
        /// <param name="instance">Any proxyable instance.</param>
        /// <param name="nomen">The instance's UIID.</param>
        /// <param name="plugin">The plugin which initiated the proxy.</param>
        public GeneralProxy(T instance, Nomen nomen, Plugin plugin)
        {
            // The instance itself is not null-checked, but GetType on the next lines throws if it
            // is null.
            Nomen = nomen ?? throw new ArgumentNullException("nomen");
            Plugin = plugin ?? throw new ArgumentNullException("plugin");

            Type = instance.GetType();
            Id = GrasshopperIO.IO.GetIdentifier(Type);

            CleanedInfo = Prose.RemoveFormators(Nomen.Info ?? string.Empty);

            // When a non-blank obsolescence reason exists, it is added to the info text.
            // CleanedInfo has already been computed above, so search never sees the reason.
            Obsolete = GrasshopperIO.IO.IsObsolete(Type, out var reason);
            if (!string.IsNullOrWhiteSpace(reason))
                Nomen = Nomen.WithInfo(Nomen.Info + Environment.NewLine + "Obsolete: " + reason);

            _icon = null;
            // The instance is kept only until the icon is first requested, and after that it is
            // released.
            _instanceWhileIconIsNotKnown = instance;
        }

        #endregion

        /// <summary>
        /// Gets the unique document ID of the underlying object. This Id will remain consistent,
        /// but unique across all invocations of an underlying plugin. This implies that as soon
        /// as this unique Id changes, the plugin should be considered conceptually outdated.
        /// </summary>
        public Guid Id { get; }
        /// <summary>
        /// Gets the type of the underlying object.
        /// </summary>
        public Type Type { get; }
        /// <summary>
        /// Gets the nomenclature used to stylise the object.
        /// </summary>
        public Nomen Nomen { get; }
        /// <summary>
        /// Gets the plugin which registered the proxied object.
        /// </summary>
        public Plugin Plugin { get; }
        /// <summary>
        /// True if this proxied object no longer should be used in new expressions,
        /// and usually indicates the object should be replaced with a new one.
        /// </summary>
        public bool Obsolete { get; }

        private IIcon _icon;
        private T _instanceWhileIconIsNotKnown;
        /// <summary>
        /// Gets the icon of the proxied object, extracting it on first access.
        /// </summary>
        public IIcon Icon
        {
            get
            {
                // A null icon result is not cached as a value. Once the instance is cleared, later
                // calls simply return null without extracting again.
                if (_icon != null)
                    return _icon;

                if (_instanceWhileIconIsNotKnown is T instance)
                {
                    _icon = ExtractIconFromInstance(instance);
                    _instanceWhileIconIsNotKnown = default(T);
                }

                return _icon;
            }
        }
        protected abstract IIcon ExtractIconFromInstance(T instance);

        /// <summary>
        /// Used solely by the unspecific search functions. These functions need to tokenize
        /// and match really quickly, hence this dedicated property has been created in order
        /// to avoid processing primary and secondary guids ad infinitum.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string CleanedInfo { get; }

        /// <summary>
        /// Emits a new instance of the underlying object.
        /// </summary>
        public virtual T Emit(string initCode = null)
        {
            Logger.Add(Level.Info, $"Proxy emitted object: '{Nomen.Chapter}.{Nomen.Section}.{Nomen.Name}'");
            // Requires a public parameterless constructor on Type, otherwise Activator throws.
            var material = Activator.CreateInstance(Type);
            if (material is T value)
            {
                if (!string.IsNullOrWhiteSpace(initCode))
                {
                    // The init code is ignored when blank, or when the object does not implement
                    // IInitCodeAware.
                    if (value is Doc.IInitCodeAware aware)
                        aware.Initialise(initCode);
                }

                return value;
            }

            Logger.Add(Level.Error, "Proxy instantiation yielded an incompatible type.");
            return default(T);
        }

    }

}
