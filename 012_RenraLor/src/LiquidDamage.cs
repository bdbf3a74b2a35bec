#region Using Statements
#endregion

namespace RenraLor
{
	/// <summary>Possible liquid damage types</summary>
	public enum LiquidDamage : int
	{
		/// <summary>No damage</summary>
		None,

		/// <summary>Drowning damage (after certain periods of time)</summary>
		Drown,

		/// <summary>Deep water, shallows are acid - deep is deadly</summary>
		KillSubmerged,

		/// <summary>Lethal! Lethal! Lethal!</summary>
		Deadly
	}
}
