/*
 * Binds one property's getter and setter to a target object so its value can be read and set
 * through reflection, reporting a failed set as false instead of throwing.
 */
using System;
using System.Reflection;
using Grasshopper2.UI;
using Rhino;

namespace Grasshopper2.Types
{
    public sealed class TypeProperty
    {
        public TypeProperty(object target, string name, MethodInfo getter, MethodInfo setter)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Target = target ?? throw new ArgumentNullException(nameof(target));

            Getter = getter ?? throw new ArgumentNullException(nameof(getter));
            Setter = setter ?? throw new ArgumentNullException(nameof(setter));

            Type = getter.ReturnType;
        }

        private object Target { get; }
        private MethodInfo Getter { get; }
        private MethodInfo Setter { get; }

        public string Name { get; }
        public Type Type { get; }
        public UiNumber AttributeNumericRange { get; set;}

        /// <summary>
        /// Invokes the getter on every access, so the result reflects the current value rather than
        /// a snapshot.
        /// </summary>
        public object Value => Getter.Invoke(Target, null);

        public bool AttemptSetValue(object newValue)
        {
            try
            {
                Setter.Invoke(Target, new[] { newValue });
                return true;
            }
            catch (Exception e)
            {
                // Exceptions thrown by the setter arrive wrapped in TargetInvocationException, so
                // the printed message is the wrapper's rather than the setter's own.
                RhinoApp.WriteLine(e.Message);
                return false;
            }
        }
    }


}
