#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>
	/// Interface for physics update for platform objects. Includes all physics details including pushes, velocities, forces etc but excludes any collision checks.
	/// </summary>
	public interface IPhysicsUpdateable
	{
		/// <summary>
		/// Called for physics only; collision checks are done elsewhere.
		/// </summary>
		void UpdatePhysics();
	}
}
