using System;
using System.Collections.ObjectModel;

namespace Calranix.LanviVio
{
    /// <summary>
    /// A keyed collection of animation sequences. The key for the collection is ID
    /// </summary>
    public class AnimationCollection : KeyedCollection<int, AnimationSequence>
    {
        /// <summary>
        /// Gets the key for the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The key</returns>
        protected override int GetKeyForItem(AnimationSequence item)
        {
            return item.ID;
        }

        /// <summary>
        /// Gets the specified sequence.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The sequence, or null for an unknown key</returns>
        public AnimationSequence Get(int key)
        {
            if (this.Contains(key))
            {
                return this[key];
            }
            return null;
        }
    }
}
