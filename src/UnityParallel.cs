/*
 * Runs an action for each index of a range on thread-pool threads, with one work item per
 * processor sharing one TaskFor. Each item claims chunks of indices until the range is used up,
 * then sets its own event, and For blocks until every event is set.
 */
using System;
using System.Threading;

public class UnityParallel
{
	class TaskFor
	{
		public const int CHUNK_SIZE = 8;

		public int m_Index;
		public int m_Length;
		public Action<int> m_Callback;

		public void Work( System.Object state )
		{
			var action = this.m_Callback;
			while( true )
			{
				// For example, with a range of 0 to 20 the first Add returns 0 (indices 0 to 7),
				// the next 8, then 16 (clipped to 19), and then 24, which ends the loop.
				var index = Interlocked.Add( ref this.m_Index, CHUNK_SIZE );
				if( index >= m_Length ) break;
				var p = index + CHUNK_SIZE;
				if( p > m_Length ) p = m_Length;
				for( ; index < p; ++index )
				{
					action( index );
				}
			}
			( (ManualResetEvent)state ).Set();
		}
	}

	public static void For( int fromInclusive, int toExclusive, Action<int> action )
	{
		TaskFor obj = new TaskFor(){
			m_Index = fromInclusive - TaskFor.CHUNK_SIZE,
			m_Length = toExclusive,
			m_Callback = action
		};

		//	Enqueue for worker threads
		var wcb = new WaitCallback( obj.Work );
		
		var threadCount = Environment.ProcessorCount;
		var events = new ManualResetEvent[ threadCount ];
		try
		{
			for( int i = 0; i < events.Length; ++i )
			{
				events[ i ] = new ManualResetEvent( false );
				if( !ThreadPool.QueueUserWorkItem( wcb, events[ i ] ) )
				{
					events[ i ].Set();
				}
			}
			
			WaitHandle.WaitAll( events );
		}
		finally
		{
			for( int i = 0; i < events.Length; ++i )
			{
				if( events[ i ] != null )
				{
					events[ i ].Dispose(); events[ i ] = null;
				}
			}
		}
	}
	
}
