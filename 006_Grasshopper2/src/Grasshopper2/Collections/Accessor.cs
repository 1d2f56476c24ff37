namespace Grasshopper2.Collections
{
    /// <summary>
    /// Provides read/write access to the items of an underlying array.
    /// </summary>
    /// <typeparam name="T">The type of items in the array.</typeparam>
    public class Accessor<T>
    {
        /// <summary>
        /// The array is held by reference, so writes through this accessor land directly in the
        /// owner's storage until the owner replaces its array.
        /// </summary>
        private readonly T[] _array;

        /// <summary>
        /// Initializes a new instance of the <see cref="Accessor{T}"/> class.
        /// </summary>
        /// <param name="array">The array to access.</param>
        internal Accessor(T[] array)
        {
            _array = array;
        }

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        /// <param name="index">The index of the item.</param>
        public T this[int index]
        {
            get => _array[index];
            set => _array[index] = value;
        }
    }
}
