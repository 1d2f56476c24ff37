using System;
using System.Globalization;
using System.Reflection;

using Grasshopper2.Interop;

namespace MigrationComponents.Core
{
    /*
      Reads a field, public or not, off the Grasshopper 1 object beneath a
      component and converts it to the type asked for. A missing field, a
      null value or a failed conversion gives the fallback.
    */
    internal static class Gh1Fields
    {
        internal static T Read<T>(IGH_Component component, string field, T fallback)
        {
            try
            {
                object underlying = ((IGH_DocumentObject)component).UnderlyingObject;

                // Both public and non-public instance fields are looked up, but fields declared
                // only on a base class are not returned by this lookup and give the fallback.
                FieldInfo info = underlying.GetType().GetField(
                  field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                object value = info?.GetValue(underlying);
                // A value already of type T is returned as is; anything else goes through
                // conversion, and a failure there falls back as well.
                if (value is T typed)
                    return typed;

                return value is null
                  ? fallback
                  : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return fallback;
            }
        }
    }
}
