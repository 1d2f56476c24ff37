/*
 * Describes a creatable type in a plugin by id, nomen and obsolete flag, and creates new instances
 * of it. One constructor works from a sample instance and keeps it only until the icon is first
 * requested. The other works from a type and id and keeps no instance, so its Icon stays null
 * unless a subclass overrides it. Emit builds fresh objects by reflection.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Diagnostics;

namespace Grasshopper2.Framework
{
    public abstract class GeneralProxy<T>
    {
        protected abstract IIcon ExtractIconFromInstance(T instance);

        /// <summary>
        /// A null instance throws at GetType. Obsolete reasons are appended to the Nomen info, but
        /// SearchableNomen is built beforehand and does not include them.
        /// </summary>
        protected GeneralProxy(T instance, Nomen nomen, Plugin plugin)
        {
            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            SearchableNomen = nomen.MakeSearchable();
            Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));
            Type = instance.GetType();
            Id = IO.GetIoId(Type, false);
            Obsolete = IO.IsObsolete(Type, out var reason);
            if (!string.IsNullOrWhiteSpace(reason))
                Nomen = Nomen.WithInfo($"{Nomen.Info}{Environment.NewLine}Obsolete: {reason}");
            
            _icon = null;
            _instanceWhileIconIsNotKnown = instance;
        }

        protected GeneralProxy(Type type, Guid ioId, Nomen nomen, Plugin plugin, bool? obsolete = null)
        {
            Id = ioId;
            Type = type ?? throw new ArgumentNullException(nameof(type));
            
            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            SearchableNomen = nomen.MakeSearchable();
            Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));

            // An explicit obsolete flag skips the IO lookup, so no reason is appended.
            if (obsolete is { } o)
                Obsolete = o;
            else
            {
                Obsolete = IO.IsObsolete(Type, out var reason);
                if (!string.IsNullOrWhiteSpace(reason))
                    Nomen = Nomen.WithInfo($"{Nomen.Info}{Environment.NewLine}Obsolete: {reason}");
            }
            
            _icon = null;
        }

        public Guid Id { get; }

        public Type Type { get; }

        public Nomen Nomen { get; }

        public Nomen SearchableNomen { get; }

        public Plugin Plugin { get; }

        public bool Obsolete { get; }

        public virtual IIcon Icon
        {
            get
            {
                // The first access extracts the icon from the stored instance; a failure is logged
                // and replaced by a letter disc of the name. The instance is released in every
                // case, so extraction runs at most once and a null result stays null.
                if (_icon is { } icon)
                    return icon;
                var maybeInstance = _instanceWhileIconIsNotKnown;
                if (maybeInstance is { } instance)
                {
                    try
                    {
                        _icon = ExtractIconFromInstance(instance);
                    }
                    catch (Exception e)
                    {
                        Logger.Add(e, $"{GetType().Name}.{nameof(ExtractIconFromInstance)}({instance.GetType().FullName})");
                        _icon = StandardIcons.LetterDisc(Nomen.Name);
                    }
                    finally
                    {
                        _instanceWhileIconIsNotKnown = default;
                    }
                }
                return _icon;
            }
        }

        private IIcon _icon;
        private T _instanceWhileIconIsNotKnown;
        
        
        public virtual T Emit(string initCode = null)
        {
            Logger.Add(Level.Info, $"Proxy emitted object: '{Nomen.Chapter}.{Nomen.Section}.{Nomen.Name}'");
            // Needs a parameterless constructor on Type; init code is passed only when it is not
            // blank and the object implements IInitCodeAware.
            var o = Activator.CreateInstance(Type);
            if (o is T instance)
            {
                if (!string.IsNullOrWhiteSpace(initCode) && instance is IInitCodeAware initialisable)
                    initialisable.Initialise(initCode);
                return instance;
            }
            Logger.Add(Level.Error, "Proxy instantiation yielded an incompatible type.");
            return default;
        }
    }
}
