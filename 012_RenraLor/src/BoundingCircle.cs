using AllaLin;
using Microsoft.Xna.Framework;

namespace RenraLor
{
	/// <summary>
	/// A circular bounding area
	/// </summary>
	public class BoundingCircle : BoundingArea
	{
		private float _Radius;

		public override float Radius
		{
			get { return _Radius; }
			set { _Radius = value; }
		}

		internal override float HalfWidth
		{
			// A circle's half-width and half-height both equal its radius.
			get { return _Radius; }
		}

		internal override float HalfHeight
		{
			get { return _Radius; }
		}

		/// <summary>
		/// Construct a new circular bounding area
		/// </summary>
		public BoundingCircle(float radius)
		{
			_Radius = radius;
		}

		/// <summary>
		/// Construct a new circular bounding area
		/// </summary>
		public BoundingCircle(float radius, BoundingAutoHandle handle)
			: this(radius)
		{
			SetAutoHandle(handle);
		}

		/// <summary>
		/// Construct a new circular bounding area
		/// </summary>
		public BoundingCircle(float radius, Vector2 handle)
			: this(radius)
		{
			Handle = handle;
		}

		internal override Bound Bound(Vector2 position)
		{
			// The handle is subtracted from the position directly to get the centre.
			Vector2 centre = Vector2.Subtract(position, Handle);
			return new Bound(centre.X - _Radius, centre.Y - _Radius, _Radius * 2f, _Radius * 2f);
		}

		/// <summary>
		/// Set the handle automatically for this bounding area based on the specified bounding auto handle flags
		/// </summary>
		/// <param name="handle">The handle flags</param>
		public void SetAutoHandle(BoundingAutoHandle handle)
		{
			// The handle is offset by the full radius; for radius 10 with
			// Top, Handle.Y is -10.
			if ((handle & BoundingAutoHandle.Top) != 0)
				Handle.Y = -Radius;
			if ((handle & BoundingAutoHandle.Bottom) != 0)
				Handle.Y = Radius;
			if ((handle & BoundingAutoHandle.Left) != 0)
				Handle.X = -Radius;
			if ((handle & BoundingAutoHandle.Right) != 0)
				Handle.X = Radius;
		}
	}
}
