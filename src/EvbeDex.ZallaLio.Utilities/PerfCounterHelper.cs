using System;

namespace EvbeDex.ZallaLio.Utilities
{
	/// <summary>
	/// Names the performance counters the server would update. Windows performance counters have
	/// no counterpart under Mono, so each call does nothing; none of them ever throws, since
	/// callers invoke them outside any try block.
	/// </summary>
	public class PerfCounterHelper
	{
		public static void IncrementCounter(string counterName)
		{
		}

		public static void DecrementCounter(string counterName)
		{
		}

		public static void SetCounter(string counterName, int counterValue)
		{
		}
	}
}
