// Stand-in for PimDeWitte.UnityMainThreadDispatcher (not available here): runs queued actions on the player's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static readonly Queue<Action> executionQueue = new Queue<Action>();
        private static volatile UnityMainThreadDispatcher instance;

        public void Update()
        {
            lock (executionQueue)
            {
                while (executionQueue.Count > 0) executionQueue.Dequeue().Invoke();
            }
        }

        public void Enqueue(Action action)
        {
            lock (executionQueue) executionQueue.Enqueue(() => StartCoroutine(ActionWrapper(action)));
        }

        private IEnumerator ActionWrapper(Action a)
        {
            a();
            yield return null;
        }

        public static bool Exists() => instance != null;

        // The scene would carry the dispatcher's object; here it is found or made (on the player's thread) on first use.
        public static UnityMainThreadDispatcher Instance()
        {
            if (Exists()) return instance;
            if (Engine.MainThread == null || Thread.CurrentThread == Engine.MainThread) return Create();
            using (var ready = new ManualResetEventSlim())
            {
                Engine.Post(() =>
                {
                    try
                    {
                        Create();
                    }
                    finally
                    {
                        ready.Set();
                    }
                });
                ready.Wait();
            }
            return instance;
        }

        private static UnityMainThreadDispatcher Create()
        {
            if (!Exists()) instance = FindObjectOfType<UnityMainThreadDispatcher>() ?? new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();
            return instance;
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
