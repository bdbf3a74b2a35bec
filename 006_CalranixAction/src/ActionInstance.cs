/*
 * Runs pooled timers that step an ActionSequence through ActionState flags. Get takes an instance
 * from a shared static pool and binds a sequence with a forced reset. The caller then calls Update
 * with the elapsed time each tick. Return unbinds the sequence before pooling the instance again.
 */
using System;
using Calranix.Pool;
using AllaLin;

namespace Calranix.Action
{
	public class ActionInstance : IPoolable
	{
		private const int PoolSize = 300;
		private static Pool<ActionInstance> _Pool = new Pool<ActionInstance>(PoolSize, false, true, true);

		private ActionSequence _Sequence;		
		private int _TimeElapsed = 0;
		private ActionState _State;
		private Angle _Angle;

		public ActionSequence Sequence { get { return _Sequence; } }
		public int ID { get { return _Sequence.ID; } }
		public int TimeElapsed { get { return _TimeElapsed; } }
		public ActionState State { get { return _State; } }
		public Angle Angle { get { return _Angle; } set { _Angle = value; } }

		/// <summary>
		/// True when no sequence is bound, or when the current state shares no flag with the
		/// sequence's Interrupt mask; with Interrupt set to BeforeTime, interruption is blocked
		/// until Time is reached.
		/// </summary>
		public bool CanInterrupt { get { if (_Sequence != null) return (_State & _Sequence.Interrupt) == ActionState.None; else return true; } }

		public ActionInstance () { }

		public static ActionInstance Get (ActionSequence sequence, double angle = 0)
		{
			// The pool may hand back null, which is passed on to the caller unchanged.
			var action = _Pool.Get ();
			if (action != null)
			{
				action.Initialise ();
				action.SetAction (sequence, (Angle)angle, true);
			}
			return action;
		}

		public void Return ()
		{
			// Unbinding makes Update do nothing and CanInterrupt return true while the instance
			// sits in the pool.
			_Sequence = null;
			_Pool.Return (this);
		}

		public static PoolMetric GetPoolMetrics ()
		{
			return _Pool.GetMetrics ();
		}

		void Initialise ()
		{
			_TimeElapsed = 0;
		}

		public void SetAction (ActionSequence sequence, Angle angle, bool reset = false)
		{
			// A reset happens when the caller forces it or when switching between two different
			// non-null sequences; setting the same sequence again only updates the angle.
			reset |= _Sequence != null && sequence != null && _Sequence != sequence;
			if (reset)
			{
				_Sequence = sequence;
				_TimeElapsed = 0;
				_State = ActionState.Ready;
			}
			_Angle = angle;
		}

		public void Update (int time)
		{
			if (_Sequence != null)
			{
				// The first update of a Ready sequence with positive RunTime only marks it Started
				// and adds no time.
				if (_State == ActionState.Ready && _Sequence.RunTime > 0) _State = ActionState.Started;
				else
				{
					_TimeElapsed += time;
					var total = _Sequence.PostTime + _Sequence.RunTime;

					if (_TimeElapsed < _Sequence.RunTime || _Sequence.Mode == ActionMode.Continuous) _State = ActionState.Running;
					else
					{
						switch (_Sequence.Mode)
						{
							case ActionMode.Looped:
								_State = ActionState.Time;
								// Keeps the overshoot: with RunTime 100 and elapsed 130, the loop
								// restarts at 30. A Looped sequence with zero RunTime restarts
								// at 0.
								if (_Sequence.RunTime > 0) _TimeElapsed %= _Sequence.RunTime;
								else _TimeElapsed = 0;
								break;
							case ActionMode.Timed:
								// Example with RunTime 100, PostTime 50 and steps of 30: Running
								// up to 90, Time at 120, PostTime at 150 since 150 is not past the
								// total, then End from 180 on.
								if (_State < ActionState.Time) _State = ActionState.Time;
								else
								{
									if (_TimeElapsed > total) _State = ActionState.End;
									else _State = ActionState.PostTime;
								}
								break;
						}
					}
				}
			}
		}

		public bool InPool { get; set; }
		public bool BelongsToPool { get; set; }
	}
}
