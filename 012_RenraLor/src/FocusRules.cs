#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>The focus update rules that a PlatformObject can assigned with</summary>
	/// <see cref="PlatformObject"/>
	public enum FocusRules : int
	{
		/// <summary>Not subject to any focus update or control - the object permantently updates as normal</summary>
		NoUpdate,

		/// <summary>Always update - so always updates collision detections even when there's no observer - it is also subject to removal even if it has never been in focus</summary>
		AlwaysInFocus,

		/// <summary>The object is set to 'removal' if it is not in focus at any given time</summary>
		Remove,

		/// <summary>The platform object will be forceably quickly in focus on any update calls with a focus detection - effectively doubling the speed of it's movement, looks best when time is frozen</summary>
		DoubleFocus
	}
}
