// Stand-in for the Unity editor's API (UnityEditor), not the editor: only the members that src/ calls.
using System;

namespace UnityEditor
{
    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    public static class EditorApplication
    {
        public static Action delayCall;
        public static Action update;
        public static bool isPlaying;
        public static event Action<PlayModeStateChange> playModeStateChanged;
    }
}
