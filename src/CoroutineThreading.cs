/*
 * Runs IEnumerator routines on thread-pool threads and lets them hop onto Unity's main thread by
 * yielding UnityCoroutine.Now, and back by yielding ThreadCoroutine.Now. StartRoutine registers a
 * RootTaskNode in m_ThreadTasks and queues PoolExecuteTask, which calls Execute every millisecond
 * or so until it returns true. Yielded IEnumerators form a chain of TaskNode children, and each
 * Execute call resumes at the deepest one. A worker that yields UnityCoroutine adds its root to
 * m_UnityTasks and blocks on a ManualResetEvent. Update then steps that root once per frame on the
 * main thread until Execute returns true, and then signals the event.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public class CoroutineThreading : Singleton<CoroutineThreading>
{
    /// <summary>
    /// Every root started through StartRoutine, kept until its worker finishes; guarded by locking
    /// the list itself and used for the duplicate, stop and running checks.
    /// </summary>
    private List<RootTaskNode> m_ThreadTasks = new List<RootTaskNode>();
    /// <summary>
    /// Roots whose worker is blocked waiting for main-thread stepping; both Update and the workers
    /// lock this list.
    /// </summary>
    private List<RootTaskNode> m_UnityTasks = new List<RootTaskNode>();

    /// <summary>
    /// Adapts an AsyncOperation to IEnumerator: MoveNext stays true until isDone and Current is
    /// null, so Execute treats each pending step as a one-step wait.
    /// </summary>
    private class AsyncRoutine : IEnumerator
    {
        private AsyncOperation m_Operation;

        public AsyncOperation Operation { get { return m_Operation; } set { m_Operation = value; } }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return !m_Operation.isDone;
        }

        public void Reset() { }

    }

    /// <summary>
    /// One level of the nested-routine chain: Child is the deeper routine being run, Parent the one
    /// that yielded it; constructing a node overwrites parent.Child.
    /// </summary>
    private class TaskNode
    {
        public TaskNode Child;
        public TaskNode Parent;
        public IEnumerator Routine;

        public TaskNode(IEnumerator routine, TaskNode parent)
        {
            Routine = routine;
            Parent = parent;
            if (parent != null)
            {
                parent.Child = this;
            }
        }

        /// <summary>
        /// Walks down the Child links, unlinking each parent/child pair, so this node ends with no
        /// Child and the descendants are detached and never resumed.
        /// </summary>
        public void RemoveChildTree()
        {
            var node = this;
            while (node.Child != null)
            {
                node = node.Child;
                node.Parent.Child = null;
                node.Parent = null;
            }
        }
    }

    private class RootTaskNode : TaskNode
    {
        /// <summary>
        /// Reused for every AsyncOperation this root yields; the chain is linear, so only one
        /// wrapper is in use at a time.
        /// </summary>
        private AsyncRoutine m_AsyncRoutineHandler = null;

        /// <summary>
        /// Set by StopRoutine from another thread; every loop in Execute checks it, so the chain
        /// unwinds at the next check.
        /// </summary>
        public bool Stop = false;
        /// <summary>
        /// Event the worker blocks on while the main thread steps this task; read and written only
        /// under lock(this).
        /// </summary>
        public ManualResetEvent WaitHandle = null;

        public RootTaskNode(IEnumerator routine, RootTaskNode parent)
            : base(routine, parent)
        { }

        /// <summary>
        /// Returns false when the task must be called again later (a one-step wait or a hand-over
        /// to the main thread), and true when it has finished, stopped, thrown or, on the main
        /// thread, handed control back to the worker.
        /// </summary>
        public bool Execute(CoroutineThreading controller, bool unityThread)
        {
            var coroutineStack = default(TaskNode);
            try
            {
                // Search last routine to start...
                coroutineStack = this;
                // An earlier call may have left nested routines mid-way, so resume at the deepest
                // child.
                while (!Stop && coroutineStack.Child != null)
                {
                    coroutineStack = coroutineStack.Child;
                }

                while (!Stop && coroutineStack != null)
                {
                    var routineStack = coroutineStack.Routine;
                    var startChild = false;
                    while (!Stop && routineStack.MoveNext())
                    {
                        var current = routineStack.Current;
                        if (current is IEnumerator)   // Start Coroutine
                        {
                            // The new child becomes the current node; breaking out lets the outer
                            // loop start it from its first step.
                            coroutineStack = new TaskNode((IEnumerator)current, coroutineStack);
                            startChild = true;
                            break;
                        }
                        else if (!unityThread && current is UnityCoroutine)
                        {
                            using (var waitHandle = new ManualResetEvent(false))
                            {
                                // The handle is published before the task is queued, so Update,
                                // which signals through this field, always finds it.
                                lock (this)
                                {
                                    WaitHandle = waitHandle;
                                }

                                lock (controller.m_UnityTasks)
                                {
                                    controller.m_UnityTasks.Add(this);
                                }

                                if (!waitHandle.WaitOne())
                                {
                                    lock (this)
                                    { WaitHandle = null; }

                                    lock (controller.m_UnityTasks)
                                    { controller.m_UnityTasks.Remove(this); }

                                    Debug.LogError("UnityCoroutine timeout!");
                                    return true;
                                }

                                // Cleared under the lock before the using block disposes the
                                // event, so the main thread never signals a disposed handle.
                                lock (this)
                                { WaitHandle = null; }
                            }

                            // Update may have started or finished children: the next Execute
                            // resumes at the deepest.
                            return false;
                        }
                        else if (unityThread && current is ThreadCoroutine)
                        {
                            // Wakes the blocked worker. Returning true makes Update drop the task,
                            // and the worker continues at the deepest routine.
                            lock (this)
                            {
                                if (WaitHandle != null)
                                {
                                    WaitHandle.Set();
                                }
                            }
                            return true;
                        }
                        else if (current is AsyncOperation)
                        {
                            // On a worker the operation is logged and skipped, and the routine
                            // continues with its next MoveNext.
                            if (!unityThread)
                            {
                                Debug.LogError("AsyncOperation only works in the UnityThread!!");
                                continue;
                            }

                            if (m_AsyncRoutineHandler == null)
                            {
                                m_AsyncRoutineHandler = new AsyncRoutine();
                            }
                            m_AsyncRoutineHandler.Operation = (AsyncOperation)current;
                            // The wrapper runs as a child, so the yielding routine resumes only
                            // after the operation reports isDone.
                            coroutineStack = new TaskNode(m_AsyncRoutineHandler, coroutineStack);
                            startChild = true;
                            break;
                        }
                        else // Wait one Step...
                        {
                            // Any other value, null included, pauses for one step: the worker
                            // sleeps 1 ms, and the main thread waits a frame.
                            return false;
                        }
                    }

                    // A child was pushed, so skip the pop and let the outer loop run it.
                    if (startChild)
                        continue;
                    // The current routine is exhausted or stopped: detach it and continue its
                    // parent. With Stop set, this walks up to the root.
                    coroutineStack.RemoveChildTree();
                    coroutineStack = coroutineStack.Parent;
                }

                RemoveChildTree();
            }
            catch (System.Exception e)
            {
                // On an exception the whole chain is dropped and true is returned, so the task is
                // removed instead of retried.
                RemoveChildTree();

                Debug.LogException(e);
            }

            return true;
        }

    }

    /// <summary>
    /// Returns false if this same IEnumerator instance is already registered (reference
    /// comparison); null throws.
    /// </summary>
    public bool StartRoutine(IEnumerator routine)
    {
        if (routine == null)
        {
            throw new ArgumentNullException();
        }

        lock (m_ThreadTasks)
        {
            for (int i = 0; i < m_ThreadTasks.Count; i++)
            {
                if (m_ThreadTasks[i].Routine == routine)
                {
                    return false;
                }
            }

            var coroutine = new RootTaskNode(routine, null);
            m_ThreadTasks.Add(coroutine);
            // Queued while the lock is held; the worker removes the task under the same lock once
            // it finishes.
            ThreadPool.QueueUserWorkItem(PoolExecuteTask, coroutine);
        }

        return true;
    }

    /// <summary>
    /// Only raises the Stop flag; the worker unwinds and removes the task itself, so
    /// IsRoutineRunning can stay true briefly afterwards.
    /// </summary>
    public bool StopRoutine(IEnumerator routine)
    {
        if (routine == null)
        {
            throw new ArgumentNullException();
        }

        lock (m_ThreadTasks)
        {
            for (int i = 0; i < m_ThreadTasks.Count; i++)
            {
                if (m_ThreadTasks[i].Routine == routine)
                {
                    m_ThreadTasks[i].Stop = true;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True while the task is listed in m_ThreadTasks, including the time it spends being stepped
    /// on the main thread.
    /// </summary>
    public bool IsRoutineRunning(IEnumerator routine)
    {
        if (routine == null)
        {
            throw new ArgumentNullException();
        }

        lock (m_ThreadTasks)
        {
            for (int i = 0; i < m_ThreadTasks.Count; i++)
            {
                if (m_ThreadTasks[i].Routine == routine)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Steps each handed-over task once per frame on the main thread; iterating backwards keeps
    /// RemoveAt from skipping entries.
    /// </summary>
    private void Update()
    {
        if (m_UnityTasks.Count > 0)
        {
            lock (m_UnityTasks)
            {
                for (int i = m_UnityTasks.Count - 1; i >= 0; i--)
                {
                    var threadTask = m_UnityTasks[i];
                    if (threadTask.Execute(this, true))
                    {
                        m_UnityTasks.RemoveAt(i);
                        lock (threadTask)
                        {
                            if (threadTask.WaitHandle != null)
                            {
                                threadTask.WaitHandle.Set();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Worker loop for one root: repeat Execute with 1 ms sleeps until it reports completion, then
    /// deregister it from both lists.
    /// </summary>
    private void PoolExecuteTask(object state)
    {
        var task = (RootTaskNode)state;
        while (!task.Execute(this, false))
        {
            Thread.Sleep(1);
        }

        lock (m_ThreadTasks)
        {
            m_ThreadTasks.Remove(task);
        }
        lock (m_UnityTasks)
        {
            m_UnityTasks.Remove(task);
        }
    }

}

/// <summary>
/// Marker yielded by a worker routine to continue on the main thread; the private constructor
/// leaves Now as the only instance, and Execute matches it by type.
/// </summary>
public class UnityCoroutine
{
    private UnityCoroutine() { }
    public static readonly UnityCoroutine Now = new UnityCoroutine();
}

/// <summary>
/// Marker yielded by a routine on the main thread to hand execution back to its blocked worker.
/// </summary>
public class ThreadCoroutine
{
    private ThreadCoroutine() { }
    public static readonly ThreadCoroutine Now = new ThreadCoroutine();
}
