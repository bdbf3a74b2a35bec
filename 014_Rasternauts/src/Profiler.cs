/*
 * Times named sections of code. Each instance adds itself to a shared static list, and each
 * Start/Stop pair adds one interval, in seconds, to that instance's running total.
 */
using System.Collections.Generic;

namespace Rasternauts
{
	public class Profiler
	{
		public Profiler(string name)
		{
			_Name = name;
			_Profilers.Add(this);
			_Stopwatch = new System.Diagnostics.Stopwatch();
		}

		public void Start()
		{
			_Stopwatch.Reset();
			_Stopwatch.Start();
		}

		public void Stop()
		{
			_Stopwatch.Stop();
			_ElapsedTime += _Stopwatch.Elapsed.TotalSeconds;
		}

		public void PrintTrace(double totalTime)
		{
			_ElapsedTime = 0;
		}

		private string _Name;
		private double _ElapsedTime;
		private System.Diagnostics.Stopwatch _Stopwatch;

		public static List<Profiler> _Profilers = new List<Profiler>();
	}
}
