/*
 * Runs callbacks on the thread that called Awake, the one Unity's Update also runs on. Calls from
 * that thread run at once. Calls from other threads add a Context to m_Tasks under its lock and
 * block until Update runs it and sets its event; Dispatch then rethrows any stored exception with
 * its original stack.
 */
using System;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using UnityEngine;

public class UnityDispatcher : Singleton<UnityDispatcher>
{
	private class Context
	{
		public ManualResetEvent WaitHandler;
		public Action Callback;
		public Exception Error;

		public Context(ManualResetEvent waitHandler, Action callback)
		{
			this.WaitHandler = waitHandler;
			this.Callback = callback;
		}
	}

	private Thread m_MainThread;
	private List<Context> m_Tasks = new List<Context>();

	public void Dispatch(Action callback)
	{
		if (m_MainThread == Thread.CurrentThread)
		{
			callback();
		}
		else
		{
			using (ManualResetEvent manualResetEvent = new ManualResetEvent(false))
			{
				// The caller blocks until the main thread's Update runs the callback and sets this
				// event; an exception of the callback is thrown here again.
				Context context = new Context(manualResetEvent, callback);
				lock (m_Tasks)
				{
					m_Tasks.Add(context);
				}
				if (!manualResetEvent.WaitOne())
				{
					throw new TimeoutException();
				}
				if (context.Error != null)
				{
					ExceptionDispatchInfo.Capture(context.Error).Throw();
				}
			}
		}
	}

	void Update()
	{
		if (m_Tasks.Count > 0)
		{
			lock (m_Tasks)
			{
				for (int i = 0; i < m_Tasks.Count; ++i)
				{
					try
					{
						m_Tasks[i].Callback();
					}
					catch (Exception ex)
					{
						m_Tasks[i].Error = ex;
						Debug.LogException(ex);
					}
					finally
					{
						m_Tasks[i].WaitHandler.Set();
					}
				}
				// Other threads block on the lock until this finishes, so any task they add lands
				// after the Clear and runs in the next Update.
				m_Tasks.Clear();
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.m_MainThread = Thread.CurrentThread;
	}

}
