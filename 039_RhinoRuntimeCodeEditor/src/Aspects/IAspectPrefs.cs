using System.Collections.Generic;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Prefs are themselves serializable, so a whole set can be stored as one value.
    /// </summary>
    public interface IAspectPrefs : ISerializable
    {
        int Count { get; }

        IEnumerable<string> GetKeys();

        //- returns true if preference exists
        bool TryGetReader(string key, out IReader reader);

        //- returns true if preference exists
        bool TryGetString(string key, out string value);

        //- sets the preference
        void SetString(string key, string value);

        //-

        bool TryGetBoolean(string key, out bool? value);
        /// <summary>
        /// Reading gives a nullable bool, so a missing key stays distinct from false.
        /// </summary>
        void SetBoolean(string key, bool value);

        //-

        //- serializes structural types and tries to roll back in case of error
        bool TryGet<T>(string key, out T value) where T : ISerializable;
        
        //- serializes structural types and tries to roll back in case of error
        void Set<T>(string key, T value) where T : ISerializable;
        
        //-
        
        //- same as above, but for array
        bool TryGetArray<T>(string key, out T[] value) where T: ISerializable;
        
        //- same as above, but for array
        void SetArray<T>(string key, T[] value) where T: ISerializable;

        //-

        //- returns true if reader existed 
        bool Unset(string key);
    }
}
