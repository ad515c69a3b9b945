// Stand-in for the Unity ResourceManagement package (not available here): operation handles that
// the Localization stand-in returns; they can be yielded in a coroutine (IEnumerator, MoveNext = !IsDone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal interface IOperation
    {
        AsyncOperationStatus Status { get; }
        object ResultObject { get; }
        Exception OperationException { get; }
        void AddCompleted(Delegate key, Action callback);
        void RemoveCompleted(Delegate key);
    }

    // One operation; its handles are views of it. Complete() ends it and calls the Completed handlers.
    public class AsyncOperationBase<TObject> : IOperation
    {
        private readonly List<(Delegate key, Action callback)> completed = new List<(Delegate, Action)>();
        private TaskCompletionSource<TObject> tcs;

        public AsyncOperationStatus Status { get; private set; }
        public TObject Result { get; private set; }
        public Exception OperationException { get; private set; }
        public bool IsDone => Status != AsyncOperationStatus.None;
        public AsyncOperationHandle<TObject> Handle => new AsyncOperationHandle<TObject>(this);
        object IOperation.ResultObject => Result;

        public Task<TObject> Task
        {
            get
            {
                if (IsDone) return System.Threading.Tasks.Task.FromResult(Result);
                return (tcs ??= new TaskCompletionSource<TObject>()).Task;
            }
        }

        public static AsyncOperationHandle<TObject> FromResult(TObject result, string errorMsg = null)
        {
            var op = new AsyncOperationBase<TObject>();
            op.Complete(result, errorMsg == null, errorMsg);
            return op.Handle;
        }

        public void Complete(TObject result, bool success, string errorMsg)
        {
            if (IsDone) return;
            Result = result;
            Status = success ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            if (!success) OperationException = new Exception(errorMsg ?? "Operation failed");
            tcs?.TrySetResult(result);
            foreach (var c in completed.ToArray()) c.callback();
            completed.Clear();
        }

        void IOperation.AddCompleted(Delegate key, Action callback)
        {
            if (key == null) return;
            // As in Unity, a handler added to a finished operation is called in the next frame.
            if (IsDone) Engine.Post(callback);
            else completed.Add((key, callback));
        }

        void IOperation.RemoveCompleted(Delegate key) => completed.RemoveAll(c => c.key == key);
    }

    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        private readonly IOperation op;

        internal AsyncOperationHandle(IOperation op)
        {
            this.op = op;
        }

        public bool IsValid() => op != null;
        public bool IsDone => op == null || op.Status != AsyncOperationStatus.None;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public object Result => op?.ResultObject;
        public Exception OperationException => op?.OperationException;
        public float PercentComplete => IsDone ? 1f : 0f;
        public string DebugName => op?.GetType().Name ?? "InvalidHandle";

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                var self = this;
                op?.AddCompleted(value, () => value(self));
            }
            remove => op?.RemoveCompleted(value);
        }

        public AsyncOperationHandle<T> Convert<T>() => new AsyncOperationHandle<T>((AsyncOperationBase<T>)op);
        public object WaitForCompletion() => Result;
        public bool Equals(AsyncOperationHandle other) => ReferenceEquals(op, other.op);
        public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        private readonly AsyncOperationBase<TObject> op;

        internal AsyncOperationHandle(AsyncOperationBase<TObject> op)
        {
            this.op = op;
        }

        public bool IsValid() => op != null;
        public bool IsDone => op == null || op.IsDone;
        public AsyncOperationStatus Status => op?.Status ?? AsyncOperationStatus.None;
        public TObject Result => op != null ? op.Result : default;
        public Exception OperationException => op?.OperationException;
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<TObject> Task => op?.Task ?? System.Threading.Tasks.Task.FromResult(default(TObject));
        public string DebugName => op?.GetType().Name ?? "InvalidHandle";

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var self = this;
                ((IOperation)op)?.AddCompleted(value, () => value(self));
            }
            remove => ((IOperation)op)?.RemoveCompleted(value);
        }

        public TObject WaitForCompletion() => Result;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);

        public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(op, other.op);
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset()
        {
        }
    }
}
