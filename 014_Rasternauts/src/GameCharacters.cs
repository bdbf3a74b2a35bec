/*
 * Holds the table of playable characters loaded from content, along with the index of the
 * currently selected one. It also saves and loads their state with a binary reader and writer.
 * LoadCharacters fills this collection and the static RosePlayer.CharacterData array in the same
 * index order. Save writes the current index, the count and then each character, and Load reads
 * them back in that order.
 */
using AllaLin;
using RenraLor;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ContentDataTypes;

namespace Rasternauts
{
  public class GameCharacters
  {
    private const string ConfigPath = "Data/Characters/Characters";
    private const int DefaultPlayerCharacter = 0;

    public GameCharacter[] Characters { get; private set; }

    public int Count { get; private set; }

    public int CurrentPlayerCharacter { get; set; }

    public GameCharacters(int chars)
    {
      Characters = new GameCharacter[chars];
      Count = chars;
      CurrentPlayerCharacter = DefaultPlayerCharacter;
    }

    public GameCharacter this[int i]
    {
      get { return Characters[i]; }
      private set { Characters[i] = value; }
    }

    public static GameCharacters LoadCharacters(ContentManager content)
    {
      CharacterData[] data = content.Load<CharacterData[]>(ConfigPath);

      GameCharacters gameCharacters = new GameCharacters(data.Length);
      Engine.RosePlayer.CharacterData = new Engine.RosePlayerData[data.Length];
      for (int i = 0; i < data.Length; ++i)
      {
        GameCharacter character = new GameCharacter(data[i]);
        gameCharacters[i] = character;
        // Index i here matches index i in Characters, so the player data for a character is found
        // by its character index.
        Engine.RosePlayer.CharacterData[i] = new Engine.RosePlayerData(character.Name, character.TextureID, character.Weapon, 0, 1f); 
      }

      return gameCharacters;
    }

    public bool Unlock(int charId)
    {
      // Out-of-range ids return false without touching any character.
      return charId >= 0 && charId < Count && Characters[charId].Unlock();
    }

    public void Save(BinaryWriter writer)
    {
      writer.Write(CurrentPlayerCharacter);
      writer.Write(Count);
      for (int i = 0; i < Count; ++i)
      {
        Characters[i].Save(writer);
      }
    }

    public bool Load(BinaryReader reader, byte majorVersion, byte minorVersion, bool merge, bool playing)
    {
      int charId = reader.ReadInt32();

      bool loaded = true;
      int numChars = reader.ReadInt32();
      // Loading stops at the first character whose Load fails. Saved entries at or beyond Count
      // are not read.
      for (int i = 0; loaded && i < numChars; ++i)
      {
        if (i < Count)
        {
          loaded = loaded && Characters[i].Load(reader, merge);
        }
      }

      // The current character is restored unless merging during play. A saved choice that is now
      // locked falls back to character 0.
      if (!merge || !playing)
      {
        if (Characters[charId].Locked)
          CurrentPlayerCharacter = DefaultPlayerCharacter;
        else
          CurrentPlayerCharacter = charId;
      }

      return loaded;
    }

    public void Reset()
    {
      CurrentPlayerCharacter = DefaultPlayerCharacter;
      foreach (GameCharacter character in Characters)
      {
        character.Reset();
      }
    }
  }
}
