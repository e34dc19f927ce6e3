// Plain stand-in for the game engine (UnityEngine) and its Addressables package: only the members
// the plug-in and the stand-in game use, with a frame loop that the host drives. It is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine
{
    public class Object
    {
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null);
    }

    public class MonoBehaviour : Object
    {
        // A yielded IEnumerator runs on top of the routine that yielded it until it ends.
        private static readonly List<Stack<IEnumerator>> coroutines = new List<Stack<IEnumerator>>();

        public void StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            if (Step(stack))
            {
                coroutines.Add(stack);
            }
        }

        // One frame of the host's frame loop: every coroutine takes a step. False once none is left.
        public static bool RunFrame()
        {
            foreach (var stack in coroutines.ToArray())
            {
                if (!Step(stack))
                {
                    coroutines.Remove(stack);
                }
            }
            return coroutines.Count > 0;
        }

        private static bool Step(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                var routine = stack.Peek();
                if (!routine.MoveNext())
                {
                    stack.Pop();
                }
                else if (routine.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        // Only the size is read, from the header that follows the signature; nothing here draws.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(PngSignature))
            {
                return false;
            }

            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] data, int offset) =>
            data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect };
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.width = width;
            this.height = height;
        }

        public float width;
        public float height;
    }

    public struct Vector2
    {
        public Vector2(float x, float y)
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void OnSceneLoaded(string name, LoadSceneMode mode) =>
            sceneLoaded?.Invoke(new Scene { name = name }, mode);
    }
}

namespace UnityEngine.AddressableAssets
{
    // The loaded catalogs; the stand-in game adds its own at startup.
    public static class Addressables
    {
        public static List<IResourceLocator> ResourceLocators { get; } = new List<IResourceLocator>();
    }

    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle
    {
    }
}
