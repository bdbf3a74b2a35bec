/*
 * Groups child objects of one type and drives them as a single object. Rendering, lighting,
 * animation updates and clearing are passed to each child in list order. The render area combines
 * the children's areas, each computed at a position relative to the composite. Width and Height
 * read that area, so they only hold meaningful values after CalculateRenderArea has run.
 */
using System.Collections.Generic;
using AllaLin;
using Microsoft.Xna.Framework;

namespace Calranix.LanviVio
{
    public class Composite<T> : LanviVioObject where T : LanviVioObject
    {
        protected List<T> _Objects;

        public T this[int index]   // Indexer declaration 
        {
            get { return _Objects[index]; }
            set { _Objects[index] = value; }
        }
        public int Count { get { return _Objects.Count; } }

        internal override float Width { get { return _RenderArea.Width; } }
        internal override float Height { get { return _RenderArea.Height; } }

        public Composite(int objects)
        {
            _Objects = new List<T>(objects);
        }

        public void AddObject(T obj)
        {
            _Objects.Add(obj);
        }

        /// <summary>
        /// The base render runs first, then each visible child is drawn with ShadedColor rather
        /// than the color argument.
        /// </summary>
        internal override void Render(Camera camera, Color color)
        {
            // Generic render method, for looping through sub-objects -- Unbatched
            base.Render(camera, color);
            for (int i = 0; i < Count; ++i)
            {
                if (!_Objects[i].Hidden)
                {
                    T obj = _Objects[i];
                    ((LanviVioObject)obj).Render(camera, ShadedColor);
                }
            }
        }

        /// <summary>
        /// Unlike Render, the base is not called, and the color is passed unchanged to the visible
        /// children.
        /// </summary>
        internal override void RenderLight(Camera camera, Color color, Vector2 offset)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (!_Objects[i].Hidden)
                {
                    T obj = _Objects[i];
                    ((LanviVioObject)obj).RenderLight(camera, color, offset);
                }
            }
        }

        /// <summary>
        /// Each non-null child is placed at the composite's position plus its own Position. The
        /// area at index 0 seeds _RenderArea and later areas are merged into it with +.
        /// </summary>
        internal override void CalculateRenderArea(Camera camera, Vector2 position)
        {
            // Generic render method, for calculating render area of sub-objects
            for (int i = 0; i < Count; ++i)
            {
                if (_Objects[i] != null)
                {
                    T obj = _Objects[i];
                    ((LanviVioObject)obj).CalculateRenderArea(camera, position + _Objects[i].Position);
                    if (i == 0)
                    {
                        _RenderArea = _Objects[i].RenderArea;
                    }
                    else
                    {
                        _RenderArea += _Objects[i].RenderArea;
                    }
                }
            }
        }

        /// <summary>
        /// Children are updated before the composite's own base animation.
        /// </summary>
        public override void UpdateAnimation(int timeElapsed, LanviVioWorld world)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (_Objects[i] != null)
                {
                    T obj = _Objects[i];
                    obj.UpdateAnimation(timeElapsed, world);
                }
            }
            base.UpdateAnimation(timeElapsed, world);
        }

        /// <summary>
        /// Clears each child; the list itself keeps its entries.
        /// </summary>
        internal override void Clear()
        {
            foreach (T obj in _Objects)
            {
                LanviVioObject fObj = (LanviVioObject)obj;
                fObj.Clear();
            }
        }
    }
}
