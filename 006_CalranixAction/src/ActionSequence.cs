/*
 * Defines immutable action descriptions and the state flags that an ActionInstance moves through
 * as it updates.
 */
using System;

namespace Calranix.Action
{
	public enum ActionMode
	{
		Continuous,
		Timed,
		Looped,
	}

	/// <summary>
	/// Each state is a single bit so Interrupt can hold a set of states; the bit order also
	/// matters, since Timed updates compare states with less-than.
	/// </summary>
	[Flags]
	public enum ActionState
	{
		None = 0,
		Ready = 1 << 0,
		Started = 1 << 1,
		Running = 1 << 2,
		Time = 1 << 3,
		PostTime = 1 << 4,
		End = 1 << 5,

		BeforeTime = Ready | Started | Running,
		AfterTime = Time | PostTime,
		BeforeEnd = BeforeTime | AfterTime,
		Ever = BeforeTime | AfterTime | End,
	}

	public class ActionSequence
	{
		public readonly int ID;
		public readonly ActionMode Mode;
		public readonly int RunTime;
		public readonly int PostTime;
		public readonly ActionState Interrupt;

		/// <summary>
		/// The shorter constructors set both RunTime and PostTime to zero.
		/// </summary>
		public ActionSequence (int id, ActionMode mode)
			: this (id, mode, ActionState.None, 0, 0)
		{
		}

		public ActionSequence (int id, ActionMode mode, ActionState interrupt)
			: this (id, mode, interrupt, 0, 0)
		{
		}

		public ActionSequence (int id, ActionMode mode, ActionState interrupt, int runTime, int postTime = 0)
		{
			ID = id;
			Mode = mode;
			Interrupt = interrupt;
			RunTime = runTime;
			PostTime = postTime;
		}
	}
}
