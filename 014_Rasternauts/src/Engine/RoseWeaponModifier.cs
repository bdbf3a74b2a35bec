/*
 * Loads the weapon modifier table from content at ConfigPath into a static array. The constructor
 * converts each entry's impact and behaviour text into RoseProjectile enum values. GetModifier
 * looks entries up by index. LoadContent must run before Modifiers or GetModifier are used,
 * because the array stays null until then.
 */
using System;

using Microsoft.Xna.Framework.Content;

using Calranix;

using ContentDataTypes;

namespace Rasternauts.Engine
{
	class RoseWeaponModifier
	{
		internal const string ConfigPath = "Data/Weapons/Modifiers";

		private static RoseWeaponModifier[] _Modifiers;

		internal readonly float Speed;
		internal readonly float Damage;
		internal readonly float Length;
		internal readonly float Radius;
		internal readonly RoseProjectile.Impact Impact;
		internal readonly RoseProjectile.Behaviour Behaviour;

		internal static RoseWeaponModifier[] Modifiers { get { return _Modifiers; } }

		internal RoseWeaponModifier(WeaponModData data)
		{
			Speed = data.Speed;
			Damage = data.Damage;
			Length = data.Length;
			Radius = data.Radius;

			// The match is case-sensitive after trimming. Any other text, such as "ricochet",
			// becomes None. The same applies to Behaviour below.
			switch (data.Impact.Trim())
			{
			case "Ricochet":
				Impact = RoseProjectile.Impact.Ricochet;
				break;
			case "Shrapnel":
				Impact = RoseProjectile.Impact.Shrapnel;
				break;
			case "Pierce":
				Impact = RoseProjectile.Impact.Pierce;
				break;
			default:
				Impact = RoseProjectile.Impact.None;
				break;
			}

			switch (data.Behaviour.Trim())
			{
			case "Homing":
				Behaviour = RoseProjectile.Behaviour.Homing;
				break;
			case "Flame":
				Behaviour = RoseProjectile.Behaviour.Flame;
				break;
			default:
				Behaviour = RoseProjectile.Behaviour.None;
				break;
			}
		}

		internal static void LoadContent(ContentManager content)
		{
			WeaponModData[] data = content.Load<WeaponModData[]>(ConfigPath);
			// A new array replaces the old one on each load.
			_Modifiers = new RoseWeaponModifier[data.Length];

			for (int item = 0; item < data.Length; item++)
			{
				_Modifiers[item] = new RoseWeaponModifier(data[item]);
			}
		}

		internal static RoseWeaponModifier GetModifier(int mod)
		{
			// An index that is out of range, including a negative one, gives null instead of
			// throwing.
			return (mod >= 0 && mod < _Modifiers.Length) ? _Modifiers[mod] : null;
		}
	}
}
