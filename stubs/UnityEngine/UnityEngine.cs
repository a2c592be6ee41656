// A plain stand-in for the Unity engine, not the engine: it holds only the members that the
// GameSystem library, its example and its tests call, so that they build and run outside Unity.
using System;

namespace UnityEngine
{
    public class ScriptableObject
    {
        /// <summary>
        /// The asset's name; whatever plays Unity's part sets it.
        /// </summary>
        public string name { get; set; }
    }

    public class MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes the exception to standard error, where Unity's console would show it.
        /// </summary>
        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the last frame, set before each frame by whatever plays Unity's part.
        /// </summary>
        public static float unscaledDeltaTime { get; set; }
    }
}
