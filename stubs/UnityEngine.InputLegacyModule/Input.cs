// Stand-in for Unity's legacy input (UnityEngine.Input), alone in an assembly named
// UnityEngine.InputLegacyModule as src/ loads it by reflection: not Unity's code. A key is down
// while the host's part holds it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        public static readonly HashSet<KeyCode> Seguradas = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return Seguradas.Contains(key);
        }
    }
}
