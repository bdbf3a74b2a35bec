/*
 * Per-character data held in readonly fields: a name, texture and weapon IDs, and two token-loss
 * values, all set once by the constructor.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Calranix;
using Calranix.LanviVio;
using AllaLin;

namespace Rasternauts.Engine
{
    #region World Data
    #region Character

    public class RosePlayerData
    {
        public readonly String Name;

        public readonly Int32 TextureID;
        public readonly Int32 Weapon;

        public readonly Int32 MinTokensLost;
        public readonly Single OtherTokensLost;

        /// <summary>
        /// The arguments map in order to the fields, so minTokens becomes MinTokensLost and
        /// otherTokens becomes OtherTokensLost.
        /// </summary>
        public RosePlayerData(String name, Int32 textureID, Int32 weapon, Int32 minTokens, Single otherTokens)
        {
            Name = name;
            TextureID = textureID;
            Weapon = weapon;
            MinTokensLost = minTokens;
            OtherTokensLost = otherTokens;
        }
    }

    #endregion
    #endregion
}
