/*
 * Represents an angle as a double number of radians, with named direction constants, wrapping,
 * snapping, sector lookup, randomising and comparison helpers. Directions follow screen
 * coordinates, where up is negative (-π/2) and down positive (π/2). Implicit conversions to and
 * from double and float let an Angle mix freely with plain numbers, which the methods rely on;
 * many comparisons go through float. Several helpers (Limit, Near, Difference,
 * GetRotationalDirection) wrap values into the range -π to π before comparing, so the direction
 * tests assume an angle already in that range.
 */
using System;
using Microsoft.Xna.Framework;

namespace AllaLin
{
	public struct Angle
	{
		public double Radians;
		public double Degrees
		{
			get { return Radians * (180 / Math.PI); }
			set { Radians = value * (Math.PI / 180); }
		}
		public static Angle Zero
		{
			get { return new Angle(0); }
		}
		public static Angle Circle
		{
			get { return new Angle(Math.PI * 2); }
		}
		public static Angle Ninety
		{
			get { return new Angle(Math.PI / 2); }
		}

		public static Angle Right
		{
			get { return new Angle(0); }
		}

		public static Angle Left
		{
			get { return new Angle(Math.PI); }
		}

		public static Angle Up
		{
			get { return new Angle(-Math.PI / 2); }
		}

		public static Angle Down
		{
			get { return new Angle(Math.PI / 2); }
		}

		public static Angle UpRight
		{
			get { return new Angle(-Math.PI / 4); }
		}

		public static Angle DownRight
		{
			get { return new Angle(Math.PI / 4); }
		}

		public static Angle DownLeft
		{
			get { return new Angle(Math.PI / 4 * 3); }
		}

		public static Angle UpLeft
		{
			get { return new Angle(-Math.PI / 4 * 3); }
		}

		public Angle(double radians)
		{
			Radians = radians;
		}
		/// <summary>
		/// Wraps Radians into -π to π by whole turns, so for example 4 becomes 4 - 2π ≈ -2.28; each
		/// loop pass moves one full circle.
		/// </summary>
		public void Limit()
		{
			while(Radians < -Math.PI) Radians += Circle;
			while(Radians > Math.PI) Radians -= Circle;
		}

		// Will flip angle around to be opposite
		public void Reverse()
		{
			if(Radians <= Right) Radians += Math.PI;
			else Radians -= Math.PI;
		}

		// Returns new Angle that has been flipped
		public Angle Flip()
		{
			// Returns π minus this angle, mirroring it across the vertical axis, so for example
			// Right (0) becomes Left (π) and UpRight (-π/4) becomes 5π/4.
			return Left - this;
		}

		public void Waver(Angle waverAngle)
		{
			// Adds a random offset drawn by RandomNumber.Double between -waverAngle and
			// waverAngle; the result is not wrapped.
			Radians += RandomNumber.Double(waverAngle * -1, waverAngle);
		}

		// Limits angle to locking into 4 or 8 directions
		public Angle Digital(int directions = 8)
		{
			Angle sectorSize = SectorSize(directions);
			Angle sectorOffset = sectorSize * 0.5f;
			// Shifting by half a sector before flooring rounds to the nearest direction: with 8
			// directions, size ≈ 0.785, so 0.5 gives floor(0.893 / 0.785) = 1 and snaps to π/4.
			return new Angle((Math.Floor((this + sectorOffset) / sectorSize) * sectorSize));
		}

		public bool FacesRight()
		{
			// Compares against π/2, so exactly up or down counts as neither right nor left; this
			// assumes the angle is within -π to π.
			return Math.Abs(Radians) < Down;
		}

		public bool FacesLeft()
		{
			return Math.Abs(Radians) > Down;
		}

		public bool FacesUp()
		{
			// Negative radians point up on screen; -π is excluded because it points left.
			return Radians < 0 && !(Math.Abs(Radians) == Math.PI);
		}

		public bool FacesDown()
		{
			return Radians > 0 && !(Math.Abs(Radians) == Math.PI);
		}

		public bool Near(Angle angle, Angle range)
		{
			// The difference is wrapped to -π to π so that angles either side of ±π still count as
			// near.
			Angle test = this - angle;
			while((float)test < (float)(Left * -1)) test += Circle;
			while((float)test > (float)Left) test -= Circle;
			return Math.Abs((float)test) <= (float)range;
		}

		public bool Between(Angle a, Angle b)
		{
			Angle o = (Angle)Radians;
			// When b is below a the range crosses ±π, so b and a low test angle are lifted by a
			// full turn: a = 3, b = -3 and angle -3.1 become 3.283 and 3.183, which lies inside.
			if((float)b < (float)a)
			{
				b += Circle;
				if((float)o < (float)a) o += Circle;
			}
			return (float)o >= (float)a && (float)o <= (float)b;
		}

		// limits = {full left, full right}
		public Angle Difference(Angle other, Angle[] limits = null)
		{
			Angle difference = (Angle)0f;
			// The plain difference is wrapped first; the limits branch may then swap it for a
			// difference measured to a limit or move it by a full turn.
			difference = this - other;
			difference.Limit();
			if(limits != null)
			{
				//Get abs ranges of both spectrums
				Angle rightRange = (Angle)(float)Math.Abs((float)Difference(limits[1], null));
				Angle leftRange = (Angle)(float)Math.Abs((float)Difference(limits[0], null));
				// Whether this angle itself lies within the limits decides below if the difference
				// is clamped to a limit.
				bool overlap = Between(limits[0], limits[1]);

				//Overspill
				if(GetRotationalDirection(other) < 0)
				{
					Angle limitDifference = limits[1].Difference(other);
					if((float)rightRange > (float)leftRange && (float)limitDifference >= 0 && (float)limitDifference < (float)difference) difference -= Circle;
					else if(!overlap) difference = limitDifference;
				}
				else
				{
					Angle limitDifference = limits[0].Difference(other);
					if((float)leftRange > (float)rightRange && (float)limitDifference <= 0 && (float)limitDifference > (float)difference) difference += Circle;
					else if(!overlap) difference = limitDifference;
				}
			}
			return difference;
		}

		public static Angle SectorSize(int sectorsInCircle)
		{
			return new Angle(Math.PI * 2 / sectorsInCircle);
		}

		public static int Sector(Angle angle, int sectors)
		{
			if(sectors < 2) return 0;
			else
			{
				Angle size = SectorSize(sectors);
				// Truncates toward zero, so π/2 with 4 sectors gives 1, and a negative angle gives
				// 0 or a negative index.
				return (int)(float)(angle / size);
			}
		}

		public static int CentredSector(Angle angle, int sectors)
		{
			if(sectors < 2) return 0;
			else
			{
				Angle size = SectorSize(sectors);
				// Adding a full turn plus half a sector centres sector 0 on angle zero: -0.1 with
				// 4 sectors gives (6.968 % 6.283) / 1.571 ≈ 0.44, so sector 0.
				angle += Circle + size / 2;
				return Math.Abs((int)(float)((Angle)(float)((float)angle % (float)Circle) / size));
			}
		}

		// Returns 1 is clockwise to the 'other' angle, -1 is anticlockwise
		public int GetRotationalDirection(Angle other)
		{
			Angle t = this;
			t.Limit();
			// Only the copy of this angle is wrapped; other is a copy too, so neither caller value
			// changes. For this = 3 and other = -3, -6 wraps to 0.283 and gives 1.
			other -= t;
			other.Limit();
			int direction = 0;
			if((float)other < 0f) direction = -1;
			else if((float)other > 0f) direction = 1;
			else direction = 0;
			return direction;
		}

		// Get angle from degrees
		public static Angle FromDegrees(double degrees)
		{
			Angle output = new Angle(0);
			output.Degrees = degrees;
			return output;
		}

		public static Angle Random()
		{
			return new Angle(RandomNumber.Double(-Math.PI, Math.PI));
		}

		public static Angle Random(Angle min, Angle max)
		{
			return new Angle(RandomNumber.Double(min, max));
		}

		public static Angle operator +(Angle angle1, Angle angle2)
		{
			return new Angle(angle1.Radians + angle2.Radians);
		}

		public static Angle operator -(Angle angle1, Angle angle2)
		{
			return new Angle(angle1.Radians - angle2.Radians);
		}

		public static Angle operator *(Angle angle1, double factor)
		{
			return new Angle(angle1.Radians * factor);
		}

		public static Angle operator /(Angle angle1, double factor)
		{
			return new Angle(angle1.Radians / factor);
		}

		public static bool operator ==(Angle angle1, Angle angle2)
		{
			return angle1.Radians == angle2.Radians;
		}

		public static bool operator !=(Angle angle1, Angle angle2)
		{
			return !(angle1.Radians == angle2.Radians);
		}

		public override bool Equals(object obj)
		{
			return obj is Angle && this == (Angle)obj;
		}

		public override int GetHashCode()
		{
			// Truncating radians means angles in the same whole radian share a hash, which is
			// consistent with the exact equality used by ==.
			return (int)Radians;
		}

		//Implicit conversions
		public static implicit operator double(Angle angle) { return angle.Radians; }
		public static implicit operator Angle(double angle) { return new Angle(angle); }
		public static implicit operator float(Angle angle) { return (float)angle.Radians; }
		public static implicit operator Angle(float angle) { return new Angle(angle); }
	}
}
