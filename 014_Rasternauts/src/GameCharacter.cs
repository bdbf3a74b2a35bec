/*
 * Holds one character's details copied from a CharacterData record, with the lock flag as the only
 * state that changes or gets saved. Save and Load carry just Locked, and Reset restores the value
 * the data started with.
 */
using System.IO;
using Calranix;
using ContentDataTypes;

namespace Rasternauts
{
	public class GameCharacter
	{
		public string Name;

		public int TextureID;
		public int Weapon;
		public int MinTokensLost;
		public float OtherTokensLost;

		public bool LockedDefault;

		public string FullName;
		public string JobTitle;

		public int WeaponPower;
		public int WeaponRate;

		public int AimMode;

		public string ID;
		public string Bio;

		public bool Locked;

		public GameCharacter(CharacterData data)
		{
			Name = data.Name;

			TextureID = data.Texture;
			Weapon = data.Weapon;

			LockedDefault = Locked = data.Locked;

			FullName = data.FullName;
			JobTitle = data.Job;

			WeaponPower = data.Power;
			WeaponRate = data.FireRate;
			AimMode = data.AimMode;

			ID = data.Id;
			Bio = data.Bio;
		}

		/// <summary>
		/// Returns true only when this call moved the character from locked to unlocked.
		/// </summary>
		public bool Unlock()
		{
			if (Locked)
			{
				Locked = false;
				return true;
			}
			return false;
		}

		public void Save(BinaryWriter writer)
		{
			writer.Write(Locked);
		}

		public bool Load(BinaryReader reader, bool merge)
		{
			bool locked = reader.ReadBoolean();

			if (merge)
			{
				// When merging, the character stays locked only if both the saved and current
				// values are locked, so an unlock on either side wins.
				Locked = locked && Locked;
			}
			else
			{
				Locked = locked;
			}
			return true;
		}

		public void Reset()
		{
			Locked = LockedDefault;
		}
	}
}
