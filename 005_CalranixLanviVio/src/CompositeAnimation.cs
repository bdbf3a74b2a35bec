/*
 * Holds an ID and an ordered list of sequences, each tied to a sprite by an integer index, and
 * keeps those indices consistent when sprites are deleted, inserted or swapped. Save writes the
 * ID, the sequence count and then each sequence. Load reads them back in exactly that order, so
 * the two must change together.
 */
#region

using System.Collections.Generic;
using System.IO;
using AllaLin;
using Microsoft.Xna.Framework;

#endregion

namespace Calranix.LanviVio
{
    public class CompositeAnimation
    {
        public int ID;

        public int SequenceCount
        {
            get { return Sequences.Count; }
        }

        public List<CompositeAnimationSequence> Sequences = new List<CompositeAnimationSequence>();

        public CompositeAnimation(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Removes every sequence that uses the deleted sprite and decrements the indices above it;
        /// e.g. deleting 2 from sprites [1,2,3] leaves [1,2]. The loop index only advances when
        /// nothing was removed, because RemoveAt shifts the next item into the current slot.
        /// </summary>
        internal void DeleteTextureSprite(int index)
        {
            var sequenceIndex = 0;
            while (sequenceIndex < SequenceCount)
            {
                if (Sequences[sequenceIndex].Sprite == index)
                    Sequences.RemoveAt(sequenceIndex);
                else
                {
                    if (Sequences[sequenceIndex].Sprite > index)
                        Sequences[sequenceIndex].Sprite--;
                    sequenceIndex++;
                }
            }
        }

        /// <summary>
        /// Adds shift to every sprite index at or above index; e.g. index 2 with shift 1 turns
        /// [1,2,3] into [1,3,4], and lower indices stay put.
        /// </summary>
        internal void ShiftTextureSprites(int index, int shift)
        {
            for (int sequenceIndex = 0; sequenceIndex < SequenceCount; sequenceIndex++)
                if (Sequences[sequenceIndex].Sprite >= index)
                    Sequences[sequenceIndex].Sprite += shift;
        }

        /// <summary>
        /// Exchanges the two indices in every sequence; the else-if stops a just-swapped sequence
        /// from being swapped straight back.
        /// </summary>
        internal void SwapTextureSprites(int firstIndex, int secondIndex)
        {
            for (int sequenceIndex = 0; sequenceIndex < SequenceCount; sequenceIndex++)
                if (Sequences[sequenceIndex].Sprite == firstIndex)
                    Sequences[sequenceIndex].Sprite = secondIndex;
                else if (Sequences[sequenceIndex].Sprite == secondIndex)
                    Sequences[sequenceIndex].Sprite = firstIndex;
        }

        public void ClearSequences()
        {
            Sequences.Clear();
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} Sequence(s)", ID, SequenceCount);
        }

        internal void Save(BinaryWriter stream)
        {
            stream.Write(ID);
            // Write the number of sequences
            stream.Write(SequenceCount);
            // Loop and save each one
            for (int sequenceIndex = 0; sequenceIndex < SequenceCount; sequenceIndex++)
                Sequences[sequenceIndex].Save(stream);
        }

        internal static CompositeAnimation Load(BinaryReader stream)
        {
            var id = stream.ReadInt32();
            var returnValue = new CompositeAnimation(id);

            var sequenceCount = stream.ReadInt32();
            // Presizing from the stored count avoids regrowing the list; a negative count read
            // from the stream makes setting Capacity throw.
            returnValue.Sequences.Capacity = sequenceCount;
            for (int sequenceIndex = 0; sequenceIndex < sequenceCount; sequenceIndex++)
                returnValue.Sequences.Add(CompositeAnimationSequence.Load(stream));
            return returnValue;
        }
    }
}
