using Rhino.DocObjects;

namespace BlockEdit
{
    /// <summary>
    /// Added this class to improve the performance of BlockEdit
    /// </summary>
    internal class RhinoDocHelpers
    {
        public static bool LockOject(RhinoObject rhinoObject)
        {
            // A null object reports false without making the native call.
            bool locked = rhinoObject != null;
            if (locked)
            {
                // The result is whatever the native lock call returns.
                locked = UnsafeNativeMethods.BlockEdit_LockObject(rhinoObject.ConstPointer());
            }

            return locked;
        }
    }
}
