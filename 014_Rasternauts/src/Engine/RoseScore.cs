/*
 * Holds a score as elapsed milliseconds; Update adds each frame's time and TimeSpan converts the
 * total, which starts at 0.
 */
using System;
using Microsoft.Xna.Framework;

namespace Rasternauts.Engine
{
	public struct RoseScore
	{
		public int Time;

		public static RoseScore Zero
		{
			get
			{
				return new RoseScore();
			}
		}
		public TimeSpan TimeSpan
		{
			get
			{
				return TimeSpan.FromMilliseconds(Time);
			}
		}
		public RoseScore(int time = 0)
		{
			this.Time = time;
		}
		internal void Update(int time)
		{
			Time += time;
		}
		internal void ResetTime()
		{
			Time = 0;
		}
	}
}
