using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using GrasshopperIO;

namespace Grasshopper.Types.Hashing {
    /// <summary>
    /// A Hash is a unique fingerprint of some data. Hashes always have the same bit size,
    /// independent of the size of the data they represent. Hashes are not encrypted, and
    /// can only be used to verify the integrity of data. They cannot be decrypted and thus
    /// cannot be used for authentication and authorization.
    /// </summary>
    public class Hash : IComparable<Hash>, IEquatable<Hash>, IStorable {
        #region statics
        /// <summary>Describes the total bit depth of a hash. Hashes are always 256 bits in size.</summary>
        public const int BitDepth = 256;
        /// <summary>Describes the total byte depth of a hash. Hashes are always 32 bytes in size.</summary>
        public const int ByteDepth = BitDepth / 8;
        /// <summary>
        /// Number of longs in a hash: 32 bytes / 8 = 4. Every internal array must have exactly this
        /// length.
        /// </summary>
        const int LongDepth = ByteDepth / sizeof(long);

        const string IoHashKey = @"A584BC1B0DF3";

        /// <summary>The empty hash.</summary>
        public static readonly Hash Empty=new Hash();

        #endregion
        
        #region constructors
        /// <summary>
        /// Only used for Empty. The array is all zeros and IsEmpty is set, which no other
        /// constructor does.
        /// </summary>
        Hash() {
            IsEmpty=true;
            _hash=new long[LongDepth];
        }

        /// <summary>
        /// Takes ownership of the array without copying, so callers must not keep or change it
        /// afterwards.
        /// </summary>
        Hash(long[] hash) {
            if(hash==null)
                throw new ArgumentNullException(nameof(hash));
            if(hash.Length!=LongDepth)
                throw new ArgumentException(@$"A hash needs to be {LongDepth} longs.");

            _hash=hash;
            IsEmpty=false;
        }
        #endregion
        #region create from anywhere

        /// <summary>Creates a new hash from a set of bytes.</summary>
        public static Hash CreateFromBytes(byte[] bytes) {
            if(bytes==null)
                throw new ArgumentNullException(nameof(bytes));

            // SHA256 gives 32 bytes, which matches ByteDepth and becomes the four longs that the
            // private constructor checks for.
            var sha=System.Security.Cryptography.SHA256.Create();
            var hash=sha.ComputeHash(bytes);

            sha.Dispose();
            
            return new Hash(hash.ToLongArray());
        }

        /// <summary>Creates a new hash from a file on disk.</summary>
        public static Hash CreateFromFile(string path) {
            if(path==null)
                throw new ArgumentNullException(nameof(path));
            if(!File.Exists(path))
                throw new FileNotFoundException(@$"File does not exist: {path}");
            // The stream is disposed when this method returns, after hashing has read it
            // completely.
            using var fileStream=new FileStream(path, FileMode.Open, FileAccess.Read);

            return CreateFromStream(fileStream);
        }

        /// <summary>Creates a new hash from a stream of bytes.</summary>
        public static Hash CreateFromStream(Stream stream) {
            if(stream==null)
                throw new ArgumentNullException(nameof(stream));

            var sha=System.Security.Cryptography.SHA256.Create();
            // Hashes from the stream's current position to its end, so a stream that has already
            // been read part way gives a different hash.
            var hash=sha.ComputeHash(stream);

            sha.Clear();
            sha.Dispose();
            
            return new Hash(hash.ToLongArray());
        }

        /// <summary>Creates a new hash from a unicode string.</summary>
        public static Hash CreateFromString(string data) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));

            // UTF-8 is fixed here, so the same text always gives the same hash across machines and
            // runs.
            byte[] bytes=System.Text.Encoding.UTF8.GetBytes(data);

            return CreateFromBytes(bytes);
        }
        
        /// <summary>Creates a new hash from a set of elements.</summary>
        public static Hash CreateFromObjects(params object[] elements)
            => CreateFromBytes(elements.ToHashByteArray());

        public static Hash CreateFromCollection(IEnumerable<byte> data) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));
            // An empty sequence is still hashed and gives the SHA256 of zero bytes. It does not
            // give Empty.
            return CreateFromBytes(data.ToArrayUnsafe());
        }

        public static Hash CreateFromCollection(IEnumerable<int> data) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));
            // The count only sizes the buffer; 1024 is the estimate used when the count can't be
            // had cheaply. For example, 10 ints reserve 40 bytes.
            var buffer=new List<byte>(data.CountOrDefault(1024)*sizeof(int));
            foreach(int d in data)
                buffer.AddRange(BitConverter.GetBytes(d));
            return CreateFromBytes(buffer.ToArray());
        }
        
        public static Hash CreateFromCollection(IEnumerable<long> data) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));
            var buffer=new List<byte>(data.CountOrDefault(1024)*sizeof(long));
            foreach(long d in data)
                buffer.AddRange(BitConverter.GetBytes(d));
            return CreateFromBytes(buffer.ToArray());
        }
        
        public static Hash CreateFromCollection(IEnumerable<float> data) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));
            var buffer=new List<byte>(data.CountOrDefault(1024)*sizeof(float));
            foreach(float d in data)
                buffer.AddRange(BitConverter.GetBytes(d));
            return CreateFromBytes(buffer.ToArray());
        }
        
        public static Hash CreateFromCollection(IEnumerable<double> data) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));
            var buffer=new List<byte>(data.CountOrDefault(1024)*sizeof(double));
            foreach(double d in data)
                buffer.AddRange(BitConverter.GetBytes(d));
            return CreateFromBytes(buffer.ToArray());
        }

        public static Hash CreateFromDelegate<T>(IEnumerable<T> data, Func<T, byte[]> mapping) {
            if(data==null)
                throw new ArgumentNullException(nameof(data));
            if(mapping==null)
                throw new ArgumentNullException(nameof(mapping));
            // The capacity guesses 8 bytes per element; the real size is whatever the mapping
            // returns. A null array from the mapping would throw in AddRange.
            var buffer=new List<byte>(data.CountOrDefault(1024)*8);
            foreach(var d in data)
                buffer.AddRange(mapping(d));
            return CreateFromBytes(buffer.ToArray());
        }
        #endregion

        // attempt to avoid some data copies with a safety vow;
        // these arrays are treated as read-only
        readonly long[] _hash; // 4 longs, a.k.a. 256 bits

        #region byte conversions
        public static byte[] ToByteArray(params int[] values) => values.ToByteArray();

        public static byte[] ToByteArray(params long[] values) => values.ToByteArray();

        public static byte[] ToByteArray(params float[] values) => values.ToByteArray();

        public static byte[] ToByteArray(params double[] values) => values.ToByteArray();
        #endregion
        
        #region overloaded operators

        /// <summary>
        /// Equality compares content, so two different instances with the same 256 bits are equal.
        /// Empty equals any all-zero hash, including the xor of a hash with itself.
        /// </summary>
        public static bool operator ==(Hash a, Hash b) {
            if(ReferenceEquals(a, b))
                return true;
            if(a is null)
                return false;
            if(b is null)
                return false;
            
            // If this is slowing you down, convert hashes to SIMD
            for(int i = 0; i<a._hash.Length; i++)
                if(a._hash[i]!=b._hash[i])
                    return false;
            return true;
        }

        public static bool operator !=(Hash a, Hash b) {
            if(ReferenceEquals(a, b))
                return false;
            if(a is null)
                return true;
            if(b is null)
                return true;

            // If this is slowing you down, convert hashes to SIMD
            for(int i = 0; i<a._hash.Length; i++)
                if(a._hash[i]!=b._hash[i])
                    return true;
            return false;
        }

        public static Hash operator &(Hash a, Hash b) {
            if(a is null)
                throw new ArgumentNullException(nameof(a));
            if(b is null)
                throw new ArgumentNullException(nameof(b));

            // for identical hashes, this returns the same hash
            if(ReferenceEquals(a, b))
                return a;

            // need to create a new one
            var hash=new long[LongDepth];
            for(int i = 0; i<LongDepth; i++)
                hash[i]=a._hash[i]&b._hash[i];
            return new Hash(hash);
        }

        public static Hash operator |(Hash a, Hash b) {
            if(a is null)
                throw new ArgumentNullException(nameof(a));
            if(b is null)
                throw new ArgumentNullException(nameof(b));

            // for identical hashes, this returns the same hash
            if(ReferenceEquals(a, b))
                return a;

            // need to create a new one
            var hash=new long[LongDepth];
            for(int i = 0; i<LongDepth; i++)
                hash[i]=a._hash[i]|b._hash[i];
            return new Hash(hash);
        }

        public static Hash operator ^(Hash a, Hash b) {
            if(a is null)
                throw new ArgumentNullException(nameof(a));
            if(b is null)
                throw new ArgumentNullException(nameof(b));

            // for identical hashes, return empty by xor identity
            if(ReferenceEquals(a, b))
                return new Hash(new long[LongDepth]);

            // need to create a new one
            var hash=new long[LongDepth];
            for(int i = 0; i<LongDepth; i++)
                hash[i]=a._hash[i]^b._hash[i];
            return new Hash(hash);
        }

        public static Hash operator ~(Hash a) {
            if(a is null)
                throw new ArgumentNullException(nameof(a));

            // The array is copied before inverting, because hashes share their arrays and treat
            // them as read-only.
            var hash=a._hash.Duplicate();
            for(int i = 0; i<hash.Length; i++)
                hash[i]=~hash[i];

            return new Hash(hash);
        }
        #endregion


        public override string ToString() => ToString(HashFormat.HexString);
            
        public string ToString(HashFormat format)
            => BitsAndBytes.ByteArrayToString(ToByteArray(), format);

        public byte[] ToByteArray() => _hash.ToByteArray();

        public BitArray ToBitArray() => new BitArray(ToByteArray());

        /// <summary>Determines if a given hash represents the empty hash.</summary>
        public bool IsEmpty { get; }
        
        public override bool Equals(object obj) {
            if(obj is not Hash other)
                return false;
            return this==other;
        }

        public override int GetHashCode() {
            // Uses only the first long, shifted right by 32 bits, so the hash code is the upper
            // half of the first eight bytes. Equal hashes always give equal codes because equality
            // compares every long.
            return (int)(_hash[0]>>ByteDepth);
        }

        /// <summary>
        /// Compares long by long as signed values, so the order isn't the byte-wise order of
        /// ToByteArray. A null argument sorts before this hash.
        /// </summary>
        int IComparable<Hash>.CompareTo(Hash other) {
            if(other is null)
                return 1;
            if(ReferenceEquals(this, other))
                return 0;
            for(int i = 0; i<LongDepth; i++) {
                int cmp = _hash[i].CompareTo(other._hash[i]);
                if(cmp!=0)
                    return cmp;
            }
            return 0;
        }

        bool IEquatable<Hash>.Equals(Hash other) {
            if(other is null)
                return false;
            if(ReferenceEquals(this, other))
                return true;
            for(int i = 0; i<LongDepth; i++)
                if(_hash[i]!=other._hash[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Saves this hash into an archive. 
        /// </summary>
        public void Store(IWriter writer) {
            writer.Integer64Array(IoHashKey, _hash);
        }

        /// <summary>
        /// Loads an Hash from archived data.
        /// </summary>
        public Hash(IReader reader) {
            // Unlike the private constructors, this one copies the stored array. IsEmpty stays
            // false even when all stored values are zero.
            var array=reader.Integer64Array(IoHashKey);
            // A stored array of any length other than four longs is rejected, not padded.
            if(array.Length!=LongDepth)
                throw new IOException("eh... hash is wrong. Can we salvage it somehow? Is that safe?");
            _hash=array.Duplicate();
        }
    }
}
