/*
 * Reads the native pointer held by a display pipeline object through reflection, compiling an
 * accessor once and caching it in static fields. The first non-null call builds the accessor from
 * that object's runtime type, and later calls reuse it. Any failure to build or invoke the
 * accessor yields IntPtr.Zero instead of an exception.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Rhino.Display;

namespace Grasshopper2
{
    internal static class DisplayPipelinePtr
    {
        private static volatile Func<object, IntPtr> s_getter;
        private static volatile bool s_initialized;

        public static IntPtr TryGet(object pipeline)
        {
            if (pipeline == null)
                return IntPtr.Zero;

            // Copying the volatile field into a local means the null check and the call use the
            // same delegate.
            var g = s_getter;
            if (g != null)
                return g(pipeline);

            // If building throws, a zero-returning delegate is installed, so s_getter is non-null
            // after this block and later calls take the fast path above.
            if (!s_initialized)
            {
                try
                {
                    s_getter = BuildGetter(pipeline.GetType());
                }
                catch
                {
                    s_getter = _ => IntPtr.Zero;
                }
                finally
                {
                    s_initialized = true;
                }
            }

            return s_getter(pipeline);
        }

        private static Func<object, IntPtr> BuildGetter(Type t)
        {
            // Try NonConstPointer() -> IntPtr
            var mNonConst = t.GetMethod("NonConstPointer", BindingFlags.Instance | BindingFlags.NonPublic);
            // Only a parameterless NonConstPointer returning IntPtr is accepted, and it is
            // preferred over the m_ptr field fallback below.
            if (mNonConst != null && mNonConst.ReturnType == typeof(IntPtr) && mNonConst.GetParameters().Length == 0)
            {
                var pObj = Expression.Parameter(typeof(object), "o");
                var cast = Expression.Convert(pObj, t);
                var call = Expression.Call(cast, mNonConst);
                // The compiled expression tree calls the method directly, avoiding reflection
                // invocation on every lookup.
                var lam = Expression.Lambda<Func<object, IntPtr>>(call, pObj).Compile();
                return obj =>
                {
                    // The exact type check gives IntPtr.Zero for an object of any other type,
                    // including a subclass, instead of a failed cast; exceptions from the call are
                    // swallowed.
                    try { return obj != null && obj.GetType() == t ? lam(obj) : IntPtr.Zero; }
                    catch { return IntPtr.Zero; }
                };
            }

            // Fallback: private field m_ptr -> IntPtr
            var f = t.GetField("m_ptr", BindingFlags.Instance | BindingFlags.NonPublic);
            if (f != null && f.FieldType == typeof(IntPtr))
            {
                var pObj = Expression.Parameter(typeof(object), "o");
                var cast = Expression.Convert(pObj, t);
                var access = Expression.Field(cast, f);
                var lam = Expression.Lambda<Func<object, IntPtr>>(access, pObj).Compile();
                return obj =>
                {
                    try { return obj != null && obj.GetType() == t ? lam(obj) : IntPtr.Zero; }
                    catch { return IntPtr.Zero; }
                };
            }

            // When we can't retrieve, return a static function that returns zero
            return _ => IntPtr.Zero;
        }
    }
}
