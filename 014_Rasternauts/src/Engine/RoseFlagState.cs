using System.Linq;
using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
	/// <summary>
	/// A flag state is used to attach scripts to state changes in a single bit
	/// 
	/// Flag states can be checked in two modes - exact match or any match.  An exact match checks the state exactly
	/// and matches only if the state exactly matches the supplied value.  A result of zero will naturally also produce
	/// an exact match condition.
	/// 
	/// A match only needs to fit the mode to be considered matched, if it does not then the older bits should be kept to
	/// avoid time consuming state changes for transient states (such as a boss fight).  There is no support for an implied
	/// result of zero.
	/// </summary>
	class RoseFlagState
	{
		private int _TargetState;
		private bool _ExactMatch;
		/// <summary>
		/// -1 means no script is attached.
		/// </summary>
		private int _OnScript = -1;
		private int _OffScript = -1;
		private bool _StateMet;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="targetState"></param>
		/// <param name="exactMatch"></param>
		internal RoseFlagState(int targetState, bool exactMatch)
		{
			_TargetState = targetState;
			_ExactMatch = exactMatch;
		}

		/// <summary>
		/// Reset to a clear status (for reload on respawn)
		/// </summary>
		internal void Reset()
		{
			_StateMet = false;
		}

		/// <summary>
		/// Compare the state against this trigger and enqueue the script if it needs to be activated
		/// </summary>
		/// <param name="state"></param>
		/// <param name="engine"></param>
		internal void Update(int state, RoseEngine engine)
		{
			bool isMet;
			// A target of zero can only be met by an all-zero state, whatever the match mode.
			if (_TargetState == 0)
			{
				isMet = state == _TargetState;
			}
			else
			{
				if (_ExactMatch)
				{
					isMet = state == _TargetState;
				}
				else
				{
					// Any-match: met when every target bit is set, ignoring other bits. Target
					// 0b0101 is met by 0b1101 but not 0b0100.
					isMet = ((state & _TargetState) == _TargetState);
				}
			}
			// Scripts fire only on transitions, so a state held over several updates runs its on
			// script once.
			if (isMet && !_StateMet)
			{
				engine.AddScript(_OnScript);
			}
			else if (!isMet && _StateMet)
			{
				engine.AddScript(_OffScript);
			}
			_StateMet = isMet;
		}

		/// <summary>
		/// Load the flag state from the stream
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		internal static RoseFlagState Load(BMaxStream stream)
		{
			// Field order must match the stream layout: target, exact flag, on script, off script.
			int state = stream.ReadInt();
			bool exact = stream.ReadBool();
			RoseFlagState flagState = new RoseFlagState(state, exact);
			flagState._OnScript = stream.ReadInt();
			flagState._OffScript = stream.ReadInt();
			return flagState;
		}
	}
}
