using System.IO;
using AllaLin;
using Calranix.LanviVio;

namespace Calranix.LanviVio
{
    // Sequence of animations to be played by a sprite in a Composite object
    public class CompositeAnimationSequence
    {
        /// <summary>
        /// Index into the composite's sprites. SetAnimation skips it when it is out of range.
        /// </summary>
        public int Sprite; // Sprite to be animated
        public int ID; // Animation ID in the animation sprite sheet

        public CompositeAnimationSequence(int sprite, int id)
        {
            Sprite = sprite;
            ID = id;
        }

        public override string ToString()
        {
            return string.Format("Sprite {0}: Anim ID {1}", Sprite, ID);
        }

        /// <summary>
        /// Written as two Int32 values, sprite then ID. Load reads them back in the same order.
        /// </summary>
        internal void Save(BinaryWriter stream)
        {
            stream.Write(Sprite);
            stream.Write(ID);
        }

        internal static CompositeAnimationSequence Load(BinaryReader stream)
        {
            int sprite = stream.ReadInt32();
            int id = stream.ReadInt32();
            return new CompositeAnimationSequence(sprite, id);
        }
    }
}
