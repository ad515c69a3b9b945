// Stand-in for the Unity engine (not available here): coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private double resumeAt;
        internal readonly IEnumerator Root;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            stack.Push(routine);
        }

        public bool Done { get; private set; }

        internal void Stop()
        {
            Done = true;
            owner.coroutines.Remove(this);
        }

        private bool Waiting()
        {
            switch (waitingOn)
            {
                case null:
                    return false;
                case WaitForSeconds _:
                    return Time.time < resumeAt;
                case CustomYieldInstruction c:
                    return c.keepWaiting;
                case Coroutine co:
                    return !co.Done;
                case AsyncOperation op:
                    return !op.isDone;
                case System.Threading.Tasks.Task t:
                    return !t.IsCompleted;
                default:
                    return false;
            }
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        internal void Step()
        {
            if (Done || Waiting()) return;
            waitingOn = null;
            while (!Done)
            {
                if (owner.destroyed || owner.owner == null || owner.owner.destroyed)
                {
                    Stop();
                    return;
                }
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                switch (current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        resumeAt = Time.time + w.seconds;
                        break;
                }
                waitingOn = current;
                if (current is CustomYieldInstruction || current is Coroutine || current is AsyncOperation || current is System.Threading.Tasks.Task)
                {
                    if (!Waiting()) continue;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double until = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool doneField;
        public virtual bool isDone => doneField;
        public virtual float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        // Called by the stand-in when the operation ends; raises `completed` on the player's thread.
        protected internal void Complete()
        {
            doneField = true;
            Engine.Post(() => completed?.Invoke(this));
        }
    }
}
