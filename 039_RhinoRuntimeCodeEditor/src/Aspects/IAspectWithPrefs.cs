/*
 * Lets an aspect write its settings to a preferences store and read them back.
 */
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public interface IAspectWithPrefs : IAspect
    {
        void StorePrefs(IAspectPrefs prefs);
        void LoadPrefs(IAspectPrefs prefs);
    }
}
