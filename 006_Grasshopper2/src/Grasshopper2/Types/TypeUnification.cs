using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using Rhino.Geometry;

using GrasshopperIO;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Represents an ordered collection of objects that can all be implicitly converted to a common type.
    /// </summary>
    public sealed class TypeUnification
    {
        #region Fields
        /// <summary>
        /// Internal list containing all values.
        /// </summary>
        readonly List<object> _list;

        /// <summary>
        /// Contains the types that we can convert.
        /// When a new value is added, we first check if its type is contained in this list and if not, we discard it immediately.
        /// </summary>
        readonly HashSet<Type> _types = new HashSet<Type>();

        /// <summary>
        /// Sequence of data types we can convert from.
        /// </summary>
        readonly List<Type> _source = new List<Type>();

        /// <summary>
        /// Sequence of data type we can convert to.
        /// </summary>
        readonly List<Type> _target = new List<Type>();

        /// <summary>
        /// Sequence of converter delegates to apply (must correspond to _source and _target).
        /// </summary>
        readonly List<Func<object, object>> _cascade = new List<Func<object, object>>();
        #endregion

        #region (constructors)
        /// <summary>
        /// Create a new, empty type unification set.
        /// </summary>
        public TypeUnification(int capacity = 4)
        {
            // Capacity only presizes the backing list; Count stays zero until values are added.
            _list = new List<object>(capacity);
        }

        /// <summary>
        /// Create a TypeUnification that converts everything towards double.
        /// </summary>
        public static TypeUnification TowardsDouble()
        {
            // Only int, BigInteger and double are accepted; any other value type makes AddValue
            // return false.
            var rc = new TypeUnification(100);
            rc.AddConversion<int, Double>(v => v);
            // Registering int to BigInteger lets a list holding ints widen to BigInteger when a
            // BigInteger arrives, and then to double later.
            rc.AddConversion<int, BigInteger>(v => v);
            // Values beyond double range become infinity, so widening a BigInteger list to double
            // can lose magnitude and precision.
            rc.AddConversion<BigInteger, Double>(v => (Double)v);
            return rc;
        }

        /// <summary>
        /// Create a TypeUnification that converts everything towards Complex.
        /// </summary>
        public static TypeUnification TowardsComplex()
        {
            var rc = new TypeUnification(100);
            rc.AddConversion<int, Double>(v => v);
            rc.AddConversion<int, BigInteger>(v => v);
            // Every pair is registered directly because FindConversion never chains lookups:
            // without this line an int arriving after a Complex would be rejected.
            rc.AddConversion<int, Complex>(v => new Complex(v, 0));
            rc.AddConversion<BigInteger, Double>(v => (Double)v);
            rc.AddConversion<BigInteger, Complex>(v => new Complex((Double)v, 0.0));
            rc.AddConversion<Double, Complex>(v => new Complex(v, 0.0));
            return rc;
        }

        /// <summary>
        /// Create a TypeUnification that converts everything towards a 3D Vector.
        /// </summary>
        public static TypeUnification TowardsVector()
        {
            var rc = new TypeUnification(100);
            rc.AddConversion<int, Double>(v => v);
            rc.AddConversion<int, BigInteger>(v => v);
            rc.AddConversion<int, Complex>(v => new Complex(v, 0));
            // Scalars map onto the X axis, so 5 becomes the point (5, 0, 0).
            rc.AddConversion<int, Point3d>(v => new Point3d(v, 0.0, 0.0));
            rc.AddConversion<int, Vector3d>(v => new Vector3d(v, 0.0, 0.0));
            rc.AddConversion<BigInteger, Double>(v => (Double)v);
            rc.AddConversion<BigInteger, Complex>(v => new Complex((Double)v, 0.0));
            rc.AddConversion<BigInteger, Point3d>(v => new Point3d((Double)v, 0.0, 0.0));
            rc.AddConversion<BigInteger, Vector3d>(v => new Vector3d((Double)v, 0.0, 0.0));
            rc.AddConversion<Double, Complex>(v => new Complex(v, 0.0));
            rc.AddConversion<Double, Point3d>(v => new Point3d(v, 0.0, 0.0));
            rc.AddConversion<Double, Vector3d>(v => new Vector3d(v, 0.0, 0.0));
            // Real goes to X and imaginary to Y, so 3+4i becomes (3, 4, 0).
            rc.AddConversion<Complex, Point3d>(v => new Point3d(v.Real, v.Imaginary, 0.0));
            rc.AddConversion<Complex, Vector3d>(v => new Vector3d(v.Real, v.Imaginary, 0.0));
            rc.AddConversion<Point3d, Vector3d>(v => new Vector3d(v.X, v.Y, v.Z));
            return rc;
        }
        #endregion

        #region (properties)
        /// <summary>
        /// The common data type of all objects in the unification.
        /// </summary>
        public Type UnitType { get; private set; }
        #endregion

        #region (converters)
        /// <summary>
        /// Create a conversion function from one type to the other.
        /// If none exists, null is returned.
        /// </summary>
        public Func<object, object> FindConversion(Type source, Type target)
        {
            // This is a linear search over registered pairs; the first match wins if the same pair
            // was registered twice.
            for (int i = 0; i < _source.Count; i++)
            {
                if (_source[i] != source)
                    continue;
                if (_target[i] != target)
                    continue;

                return _cascade[i];
            }

            return null;
        }
        #endregion

        #region (ienumerable)
        /// <summary>
        /// Iterate over converted values as object array.
        /// </summary>
        public IEnumerable<object> Values
        {
            // This exposes the live list, so stored values change in place when a later value
            // widens the unit type.
            get { return _list; }
        }
        #endregion

        #region (list access)
        /// <summary>
        /// Retrieve a converted value from the unification.
        /// If <paramref name="index"/> is out of range, this method throws.
        /// Allowed index values range from 0 to Count-1 inclusive.
        /// </summary>
        public object this[int index] => _list[index];

        /// <summary>
        /// Convert the unified sequence to a native array of a specific type.
        /// </summary>
        public T[] ToArray<T>(bool skipNulls)
        {
            // A cast fails on a null entry when T is a value type, so pass skipNulls as true for
            // struct arrays.
            var rc = new List<T>(Count);
            for (int i = 0; i < _list.Count; i++)
            {
                // Entries already hold UnitType, so the cast only succeeds when T matches that
                // type or one it derives from.
                if (!skipNulls || _list[i] != null)
                    rc.Add((T)_list[i]);
            }
            return rc.ToArray();
        }

        /// <summary>
        /// Total number of items (including nulls) in unification.
        /// </summary>
        public int Count => _list.Count;
        #endregion

        #region (building)
        /// <summary>
        /// Add an explicit converter. If no conversion exists, attempts to add a value will return false.
        /// </summary>
        public void AddConversion<T1, T2>(Func<T1, T2> convert)
        {
            // The types set admits both ends of a conversion, letting AddValue reject any
            // unrelated type before searching.
            _types.Add(typeof(T1));
            _types.Add(typeof(T2));
            _source.Add(typeof(T1));
            _target.Add(typeof(T2));
            // The wrapper casts the boxed object back to T1, so the source type must match
            // exactly; derived types are not matched.
            _cascade.Add(o => convert((T1)o));
        }

        /// <summary>
        /// Add a new value to the unification.
        /// </summary>
        /// <returns>
        /// True if the value was accepted and stored.
        /// False if the value is incompatible and cannot unify with previously supplied values.
        /// </returns>
        public bool AddValue(object value)
        {
            // If a null value, just add it: all objects are convertable from null.
            if (value == null)
            {
                // Nulls are stored without setting UnitType, so a leading null leaves the first
                // non-null value to fix the type.
                _list.Add(null);
                return true;
            }

            // Check if this is a convertable value in the first place.
            var valType = value.GetType();
            // Matching uses the exact runtime type: a derived type or an unregistered type is
            // refused even if a conversion would fit.
            if (!_types.Contains(valType))
                return false;

            // Add by casting logic
            if (AddAsFirst(value, valType))
                return true;
            // The order matters: a same-type value must be stored before conversions are tried,
            // and narrowing is tried before the whole list is widened.
            if (AddAsEqual(value, valType))
                return true;
            if (AddAsLesser(value, valType))
                return true;
            if (AddAsGreater(value, valType))
                return true;

            // Neither direction has a conversion, for example BigInteger against Point3d when no
            // such pair is registered; the value is dropped and the list is unchanged.
            return false;
        }

        /// <summary>
        /// First value...
        /// </summary>
        private bool AddAsFirst(object value, Type type)
        {
            // A list holding only nulls still has no UnitType, so the first non-null value sets
            // it.
            if (UnitType != null)
                return false;
            _list.Add(value);
            UnitType = type;
            return true;
        }

        /// <summary>
        /// Value is the same type as the unit type...
        /// </summary>
        private bool AddAsEqual(object value, Type type)
        {
            if (UnitType != type)
                return false;
            _list.Add(value);
            return true;
        }

        /// <summary>
        /// Value is lesser in the type hierarchy than the unit type...
        /// </summary>
        private bool AddAsLesser(object value, Type type)
        {
            // value: int, unit: double
            var cast = FindConversion(type, UnitType);
            if (cast == null)
                return false;
            // A narrower value is converted on arrival, e.g. int 2 into a double unit becomes 2.0.
            _list.Add(cast(value));
            return true;
        }

        /// <summary>
        /// Value is greater in the type hiearchy than the unit type...
        /// </summary>
        private bool AddAsGreater(object value, Type type)
        {
            // unit: int, value: double
            var cast = FindConversion(UnitType, type);
            if (cast == null)
                return false;

            // Every stored value is widened before the unit type changes, so the list never mixes
            // types; nulls are left as they are.
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i] != null)
                    _list[i] = cast(_list[i]);
            }
            UnitType = type;
            _list.Add(value);
            return true;
        }
        #endregion
    }
}
