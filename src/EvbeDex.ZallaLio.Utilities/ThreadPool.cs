using System;
using System.Collections;
using System.Threading;

namespace EvbeDex.ZallaLio.Utilities
{
	/// <summary>
	/// Runs each job on a thread of its own, started at once, and counts the jobs still running
	/// against a maximum.
	/// </summary>
	public class ThreadPool
	{
		private int max;
		private ArrayList threads = new ArrayList();

		public ThreadPool(int max)
		{
			this.max = max;
		}

		/// <summary>
		/// True while as many added jobs as the maximum are still running.
		/// </summary>
		public bool IsFull
		{
			get
			{
				lock(threads)
				{
					RemoveFinished();
					return threads.Count >= max;
				}
			}
		}

		/// <summary>
		/// Starts the job and returns its thread, which ends when the job does.
		/// </summary>
		public Thread Add(ThreadStart job)
		{
			Thread thread = new Thread(job);
			thread.Start();
			lock(threads)
			{
				RemoveFinished();
				threads.Add(thread);
			}
			return thread;
		}

		private void RemoveFinished()
		{
			for(int i = threads.Count - 1; i >= 0; i--)
				if(((Thread)threads[i]).IsAlive == false)
					threads.RemoveAt(i);
		}
	}
}
