#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace RenraLor
{
	/// <summary>Simple data structure to keep track of externally added forces for gravity purposes</summary>
	internal struct ExternalForce
	{
		/// <summary>The position from where this force takes effect</summary>
		internal Vector2 Position;

		/// <summary>The force applied (downwards) to a truly external object</summary>
		internal float Force;

		float _Distance;

		/// <summary>The distance (from where this force applies to) that this force is applied</summary>
		internal float Distance
		{
			// The squared value is set with every write so range checks can compare squared
			// lengths without a square root.
			set
			{
				_Distance = value;
				_DistanceSquared = _Distance * _Distance;
			}
			get
			{
				return _Distance;
			}
		}

		float _DistanceSquared;

		/// <summary>The square distance (from where this force applies to) that this force is applied</summary>
		internal float DistanceSquared
		{
			get
			{
				return _DistanceSquared;
			}
		}

		/// <summary>Constructor</summary>
		/// <param name="pos">The position from where this force takes effect</param>
		/// <param name="force">The force applied (downwards) to a truly external object</param>
		/// <param name="distance">The distance (from where this force applies to) that this force is applied</param>
		internal ExternalForce(Vector2 pos, float force, float distance)
		{
			Position = pos;
			Force = force;
			// Fields are set directly here, so the squared value is computed the same way as in
			// the Distance setter.
			_Distance = distance;
			_DistanceSquared = distance * distance;
		}
	}
}
