/*
 * Holds one weapon level's firing values copied from WeaponLevelData, plus step values for fanning
 * and spacing several bullets.
 */
using Microsoft.Xna.Framework;

using Calranix;
using AllaLin;
using Calranix.Strings;

using ContentDataTypes;

namespace Rasternauts.Engine
{
	class RoseWeaponFiring
	{
		internal int Bullets, FireLimit, FireRate;
		internal HitPoints Damage;
		internal float Speed, Length, Radius;
		internal Angle Spread, SpreadIncrement;
		internal float Spacing, SpacingStart;
		internal Color Color;
		internal int Tokens;

		internal RoseWeaponFiring(WeaponLevelData data)
		{
			Bullets = data.Bullets;
			FireLimit = data.Limit;
			FireRate = data.Rate;
			Damage = new HitPoints(data.Damage);
			Speed = data.Speed;
			Length = data.Length;
			Radius = data.Radius;
			// SetSpread and SetSpacing read Bullets, so they must run after it is assigned.
			SetSpread(data.Spread);
			SetSpacing(data.Spacing);
			Color = data.Colour.ToColor();
			Tokens = data.Tokens;
		}

		private void SetSpread(float spread)
		{
			Spread = Angle.FromDegrees(spread);

			if (Bullets > 1)
			{
				// Example: a spread of 30° with 3 bullets gives 60/2 = 30° per step. A single
				// bullet gets 0, which avoids dividing by zero.
				SpreadIncrement = Spread * 2 / (Bullets - 1);
			}
			else
			{
				SpreadIncrement = 0;
			}
		}

		private void SetSpacing(float spacing)
		{
			Spacing = spacing;

			if (Bullets > 1)
			{
				// Example: a spacing of 0.5 with 5 bullets gives 0.5 × 4 × 0.5 = 1.0, half the
				// total width.
				SpacingStart = Spacing * (Bullets - 1) * 0.5f;
			}
			else
			{
				SpacingStart = 0;
			}
		}
	}
}
