// Stand-in for the Unity engine, which can't be had here: only the members the launcher calls.
// Coroutines step once a frame, posted callbacks run on the main thread, PlayerPrefs live in a file.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class GameObject
    {
        /// <summary>
        /// A new GameObject here starts with activeSelf false and has no default active state,
        /// unlike Unity, where a new GameObject starts active.
        /// </summary>
        public bool activeSelf { get; private set; }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";

        static Dictionary<string, string> Load()
        {
            return File.Exists(FileName) ? File.ReadAllLines(FileName).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]) : new Dictionary<string, string>();
        }

        public static string GetString(string key)
        {
            return Load().TryGetValue(key, out string value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(FileName, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }

        public static void DeleteAll()
        {
            File.Delete(FileName);
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly DateTime until;

        public WaitForSecondsRealtime(float time)
        {
            until = DateTime.UtcNow.AddSeconds(time);
        }

        public override bool keepWaiting => DateTime.UtcNow < until;
    }

    public class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public class MonoBehaviour
    {
        readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            coroutines.Clear();
        }

        internal void RunCoroutines()
        {
            foreach (IEnumerator routine in coroutines.ToArray())
            {
                // Only CustomYieldInstruction values hold a coroutine back. A yielded IEnumerator,
                // WaitForSeconds or null just resumes on the next frame, unlike Unity, which runs
                // a yielded IEnumerator as a nested coroutine and waits for it.
                if (coroutines.Contains(routine) && !(routine.Current is CustomYieldInstruction wait && wait.keepWaiting) && !routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
        }
    }

    public static class Application
    {
        static bool quit;

        public static void Quit()
        {
            quit = true;
        }

        // The player loop: calls the behaviour's Start() as Unity does, then a frame every 10 ms (callbacks posted
        // to the main thread, the coroutines, then the host's own work) until Quit() or the seconds are up.
        // Returns whether Quit() was called.
        public static bool Play(MonoBehaviour behaviour, float seconds, Action frame)
        {
            SynchronizationContext host = SynchronizationContext.Current;
            MainThread mainThread = new MainThread();
            SynchronizationContext.SetSynchronizationContext(mainThread);
            Stopwatch clock = Stopwatch.StartNew();
            quit = false;
            behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(behaviour, null);
            while (!quit && clock.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(10);
                while (mainThread.posted.TryDequeue(out Action callback))
                {
                    callback();
                }
                behaviour.RunCoroutines();
                frame?.Invoke();
            }
            SynchronizationContext.SetSynchronizationContext(host);
            return quit;
        }

        class MainThread : SynchronizationContext
        {
            internal readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                posted.Enqueue(() => callback(state));
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image
    {
        /// <summary>
        /// A plain field with no clamping, unlike Unity's Image.fillAmount, which keeps values
        /// between 0 and 1.
        /// </summary>
        public float fillAmount;
    }
}
