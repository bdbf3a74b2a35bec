/*
 * Builds one Sprite for each sprite an AnimTexture defines and drives them together as one
 * composite. Construction and SetTexture copy each sprite's position, default frame and anchor
 * settings from the texture. Composite-wide settings such as texture, scale, flip and rotation are
 * pushed into every child. SetAnimation looks up a composite animation in the texture and starts
 * the listed animation on each named sprite. UpdateAnimation and the render-area pass hand the
 * shared orientation and this composite to each child.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AllaLin;

namespace Calranix.LanviVio
{
    // Identical functionality to composite, but specialises
    public class CompositeSprite : Composite<Sprite>
    {
        private AnimTexture _Texture;
        private Angle _Orientation;
        private SpriteEffects _Flip;
        private Angle _Rotation;

        /// <summary>
        /// Replaces the texture on every existing child, but does not rerun SetupSprite or add or
        /// hide sprites; SetTexture does that.
        /// </summary>
        public AnimTexture Texture
        {
            get { return _Texture; }
            set
            {
                _Texture = value;
                for (int i = 0; i < Count; ++i)
                {
                    _Objects[i].Texture = value;
                }
            }
        }

        /// <summary>
        /// Sprite i is built for texture index i, so child indices match the sprite indices that
        /// animations and anchors refer to.
        /// </summary>
        public CompositeSprite(AnimTexture texture)
            : base(texture.SpriteCount)
        {
            for (int i = 0; i < texture.SpriteCount; ++i)
            {
                Sprite sprite = new Sprite(texture, i);
                SetupSprite(sprite, texture, i);
                _Objects.Add(sprite);
            }
            // Assigned through the property so that _Texture is stored as well.
            Texture = texture;
        }

        public CompositeSprite(AnimTexture texture, BlendState blendState, SamplerState samplerState)
            : base(texture.SpriteCount)
        {
            for (int i = 0; i < texture.SpriteCount; ++i)
            {
                Sprite sprite = new Sprite(texture, blendState, samplerState, i);
                SetupSprite(sprite, texture, i);
                _Objects.Add(sprite);
            }
            Texture = texture;
            // The blend and sampler states are also kept on the composite itself.
            _BlendState = blendState;
            _SamplerState = samplerState;
        }

        /// <summary>
        /// The sprites start with no texture, so SetAnimation returns false until SetTexture or
        /// Texture supplies one.
        /// </summary>
        public CompositeSprite(int sprites, BlendState blendState, SamplerState samplerState)
            : base(sprites)
        {
            for (int i = 0; i < sprites; ++i)
            {
                _Objects.Add(new Sprite(null, blendState, samplerState, i));
            }
            _BlendState = blendState;
            _SamplerState = samplerState;
        }

        /// <summary>
        /// Only stored here; the children receive it on the next UpdateAnimation or SetAnimation.
        /// </summary>
        public Angle Orientation
        {
            get { return _Orientation; }
            set { _Orientation = value; }
        }

        public SpriteEffects Flip { get { return _Flip; } }
        public Angle Rotation { get { return _Rotation; } }

        /// <summary>
        /// The new sprite's index is the current Count, and it uses the current texture without
        /// SetupSprite.
        /// </summary>
        public Sprite AddSprite()
        {
            Sprite sprite = new Sprite(_Texture, Count);
            _Objects.Add(sprite);
            return sprite;

        }

        private void SetupSprite(Sprite sprite, AnimTexture texture, int index)
        {
            sprite.Position = texture.Sprites[index].Position;
            sprite.DefaultFrame = texture.Sprites[index].DefaultFrame;
            sprite.AnchorSprite = texture.Sprites[index].AnchorSprite;
            sprite.AnchorAltHandle = texture.Sprites[index].AnchorAltHandle;
        }

        /// <summary>
        /// Reuses existing children where it can, fills null slots and appends missing ones, then
        /// applies the texture's per-sprite setup. Example: with 5 children and a texture of 3
        /// sprites, children 0 to 2 are set up and shown, and children 3 and 4 are hidden and lose
        /// their texture.
        /// </summary>
        public void SetTexture(AnimTexture texture)
        {
            _Texture = texture;
            for (int i = 0; i < texture.SpriteCount; ++i)
            {
                if (i < _Objects.Count)
                {
                    if (_Objects[i] == null)
                    {
                        _Objects[i] = new Sprite(texture, i);
                    }
                    else
                    {
                        _Objects[i].Texture = texture;
                    }
                }
                else
                {
                    AddObject(new Sprite(texture, i));
                }

                SetupSprite(_Objects[i], texture, i);
                _Objects[i].Hidden = false;
            }
            for (int i = texture.SpriteCount; i < _Objects.Count; ++i)
            {
                _Objects[i].Hidden = true;
                _Objects[i].Texture = null;
            }
        }

        public void ClearAnimation()
        {
            for (int i = 0; i < Count; ++i)
            {
                _Objects[i].ClearAnimation();
            }
        }

        /// <summary>
        /// Returns true once the texture has an animation with this ID, even if none of its sprite
        /// indices match a child. Indices outside 0 to Count-1 are skipped. Each started sprite is
        /// refreshed at the current orientation.
        /// </summary>
        public bool SetAnimation(int animID, bool restart = false, int startTime = 0)
        {
            bool success = false;
            if (_Texture != null)
            {
                CompositeAnimation comp = _Texture.GetAnimation(animID);
                if (comp != null)
                {
                    success = true;
                    for (int i = 0; i < comp.SequenceCount; ++i)
                    {
                        int sprite = comp.Sequences[i].Sprite;
                        if (sprite >= 0 && sprite < Count)
                        {
                            _Objects[sprite].SetAnimation(comp.Sequences[i].ID, restart, startTime);
                            _Objects[sprite].RefreshAnimationFrame(_Orientation);
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Replaces the base update: sprites get the composite's orientation, the flash advances,
        /// and base.UpdateAnimation is not called.
        /// </summary>
        public override void UpdateAnimation(int timeElapsed, LanviVioWorld world)
        {
            for (int i = 0; i < Count; ++i)
            {
                if (_Objects[i] != null)
                {
                    _Objects[i].UpdateAnimation(timeElapsed, world, _Orientation);
                }
            }
            UpdateFlash(timeElapsed);
        }

        /// <summary>
        /// All flags are cleared before any area is computed, because GetAnchorPosition can compute
        /// an anchor sprite's area before the loop reaches that sprite.
        /// </summary>
        internal override void CalculateRenderArea(Camera camera, Vector2 position)
        {
            // Generic render method, for calculating render area of sub-objects
            for (int i = 0; i < _Objects.Count; ++i)
            {
                _Objects[i].RenderAreaCalculated = false;
            }
            for (int i = 0; i < _Objects.Count; ++i)
            {
                if (_Objects[i] != null)
                {
                    _Objects[i].CalculateRenderArea(camera, position, this);
                    if (i == 0)
                        _RenderArea = _Objects[i].RenderArea;
                    else
                        _RenderArea += _Objects[i].RenderArea;
                }
            }
        }

        /// <summary>
        /// Computes the anchor sprite's render area at the given position, then reads its alternate
        /// handle. A missing handle reports hidden. An out-of-range anchor index also reports
        /// hidden and gives Vector2.Zero.
        /// </summary>
        internal bool GetAnchorPosition(Camera camera, Vector2 position, int anchorSprite, int anchorAltHandle, out Vector2 anchorPosition, out bool anchorHidden)
        {
            bool success = false;
            if (anchorSprite >= 0 && anchorSprite < _Objects.Count)
            {
                _Objects[anchorSprite].CalculateRenderArea(camera, position, this);
                success = _Objects[anchorSprite].GetAltHandlePosition(anchorAltHandle, out anchorPosition);
                anchorHidden = !success;
            }
            else
            {
                anchorPosition = Vector2.Zero;
                anchorHidden = true;
            }
            return success;
        }

        /// <summary>
        /// Scale is pushed to each sprite but not stored, so sprites added later do not receive it.
        /// </summary>
        public void SetScale(Vector2 scale)
        {
            foreach (Sprite sprite in _Objects)
            {
                sprite.Scale = scale;
            }
        }

        /// <summary>
        /// Stored as well as pushed, so the Flip getter reports the last value set; SetRotation
        /// works the same way.
        /// </summary>
        public void SetFlip(SpriteEffects flip)
        {
            _Flip = flip;
            foreach (Sprite sprite in _Objects)
            {
                sprite.CompositeFlip = _Flip;
            }
        }

        public void SetRotation(Angle rotation)
        {
            _Rotation = rotation;
            foreach (Sprite sprite in _Objects)
            {
                sprite.CompositeRotation = _Rotation;
            }
        }

        /// <summary>
        /// An out-of-range sprite index returns Vector2.Zero instead of throwing.
        /// </summary>
        public Vector2 GetAltHandle(int sprite, int altHandle)
        {
            if (sprite >= 0 && sprite < _Objects.Count)
            {
                return _Objects[sprite].GetAltHandle(altHandle);
            }
            else
            {
                return Vector2.Zero;
            }
        }
    }
}
