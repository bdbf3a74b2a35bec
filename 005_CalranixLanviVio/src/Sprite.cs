/*
 * Draws one animated texture frame as a world object, taking its size, handle and flips from the
 * current display frame, or from the defaults when no animation has set one. UpdateAnimation
 * advances the animation, chooses an orientation and stores the resulting display frame, which
 * Frame, SpriteEffects and the draw calls then read. Inside a composite, CalculateRenderArea
 * places the sprite at the composite position or at an anchor on another sprite, and records a
 * corner offset that GetAltHandle uses later. Render and RenderLight draw only when a texture is
 * set and the anchor is not hidden.
 */
#region

using System;
using AllaLin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Calranix.LanviVio
{
    public class Sprite : LanviVioObject
    {
        public AnimTexture Texture;

        private int _Index;

        public int Index
        {
            get { return _Index; }
        }

        /// <summary>
        /// Scaled width of the current frame, or of the whole texture when UseFrames is off; 0
        /// without a texture.
        /// </summary>
        internal override float Width
        {
            get
            {
                if (Texture != null)
                {
                    if (UseFrames)
                        return Texture.FrameRectangle(Frame).Width * Scale.X;
                    return Texture.Texture.Width*Scale.X;
                }
                return 0;
            }
        }

        internal override float Height
        {
            get
            {
                if (Texture != null)
                {
                    if (UseFrames)
                        return Texture.FrameRectangle(Frame).Height * Scale.Y;
                    return Texture.Texture.Height*Scale.Y;
                }
                return 0;
            }
        }

        /// <summary>
        /// The frame handle is scaled, then mirrored for flips; e.g. scaled width 32 with handle X
        /// 8 flipped horizontally gives X 24.
        /// </summary>
        public override Vector2 Handle
        {
            get
            {
                Vector2 handle;
                if (Texture != null)
                {
                    handle = Texture.FrameHandle(Frame) * Scale;
                    if ((SpriteEffects & SpriteEffects.FlipHorizontally) > 0)
                        handle.X = Width - handle.X;
                    if ((SpriteEffects & SpriteEffects.FlipVertically) > 0)
                        handle.Y = Height - handle.Y;
                }
                else
                    handle = Vector2.Zero;
                return handle;
            }
        }

        /// <summary>
        /// Falls back to DefaultFrame whenever no animation has produced a display frame.
        /// </summary>
        public int Frame
        {
            get
            {
                if (_DisplayFrame != null)
                    return _DisplayFrame.Frame;
                return DefaultFrame;
            }
        }

        public SpriteEffects SpriteEffects
        {
            get
            {
                SpriteEffects effect;
                if (_DisplayFrame != null)
                    effect = _DisplayFrame.SpriteEffects;
                else
                    effect = DefaultSpriteEffects;
                return effect;
            }
        }

        public Angle TotalRotation
        {
            get { return Rotation + CompositeRotation; }
        }

        /// <summary>
        /// Returns -1 when there is no animation or it has no sequence.
        /// </summary>
        public int AnimationId
        {
            get
            {
                if (_Animation != null && _Animation.Sequence != null)
                    return _Animation.Sequence.ID;
                return -1;
            }
        }

        /// <summary>
        /// True only for Play or Loop; no animation, Stop or Exit all count as not running.
        /// </summary>
        public bool AnimationRunning
        {
            get
            {
                return _Animation != null && _Animation.Progress != AnimationProgress.Exit &&
                       _Animation.Progress != AnimationProgress.Stop;
            }
        }

        public int AnimationFrame
        {
            get
            {
                if (_Animation != null)
                    return _Animation.Frame;
                return 0;
            }
        }

        public Angle Rotation = Angle.Zero;
        public Vector2 Scale = Vector2.One;

        public Angle? Orientation = null;

        /// <summary>
        /// Added to Rotation in TotalRotation; CalculateRenderArea checks that total, while drawing
        /// passes only Rotation.
        /// </summary>
        internal Angle CompositeRotation = Angle.Right;

        private Animation _Animation;

        public int DefaultFrame;
        private AnimationDisplayFrame _DisplayFrame;
        public bool UseFrames = true;

        public SpriteEffects DefaultSpriteEffects;
        internal SpriteEffects CompositeFlip;

        public int AnchorSprite = -1;
        public int AnchorAltHandle;
        private bool _AnchorHidden;

        private Vector2 _CornerRenderOffset;
        internal bool RenderAreaCalculated = true;

        private Angle _LastUsedOrientation;

        public Sprite(AnimTexture texture, int index = 0)
        {
            Texture = texture;
            _Index = index;
        }

        public Sprite(AnimTexture texture,
            BlendState blendState,
            SamplerState samplerState,
            int index = 0)
            : this(texture, index)
        {
            _BlendState = blendState;
            _SamplerState = samplerState;
        }

        /// <summary>
        /// base.Render runs before the batch is begun with this sprite's blend and sampler states
        /// at Hi resolution, and only then is the texture drawn.
        /// </summary>
        internal override void Render(Camera camera, Color color)
        {
            if (Texture != null)
                if (!_AnchorHidden)
                {
                    base.Render(camera, color);
                    camera.BeginSprites(_BlendState, _SamplerState, ProjectionResolution.Hi);
                    RenderTexture(camera.SpriteBatch);
                }
        }

        /// <summary>
        /// The offset is added to _RenderLocation only for the duration of this call and is
        /// subtracted after drawing into the light map batch, so the stored location is left as it
        /// was.
        /// </summary>
        internal override void RenderLight(Camera camera, Color color, Vector2 offset)
        {
            if (Texture != null)
                if (!_AnchorHidden)
                {
                    _RenderLocation += offset;
                    base.Render(camera, color);
                    RenderTexture(camera.LightMapBatch);
                    _RenderLocation -= offset;
                }
        }

        /// <summary>
        /// With frames, the display frame's frame and flips are used when present, otherwise
        /// DefaultFrame and DefaultSpriteEffects; without frames the whole texture is drawn.
        /// </summary>
        private void RenderTexture(SpriteBatch batch)
        {
            // The render position is the position inside this sprite's render area
            Vector2 handle = Handle;
            if (UseFrames)
            {
                if (_DisplayFrame != null)
                    Texture.Draw(batch, RenderPosition + handle, _DisplayFrame.Frame, ShadedColor, Rotation, Scale,
                        SpriteEffects);
                else
                    Texture.Draw(batch, RenderPosition + handle, DefaultFrame, ShadedColor, Rotation, Scale,
                        DefaultSpriteEffects);
            }
            else
                Texture.DrawTexture(batch, RenderPosition + handle, ShadedColor, Rotation, Scale);
        }

        /// <summary>
        /// Runs only while RenderAreaCalculated is false and sets it true, so each reset of the
        /// flag allows one recalculation.
        /// </summary>
        internal void CalculateRenderArea(Camera camera, Vector2 compositePosition, CompositeSprite compositeSprite)
        {
            if (!RenderAreaCalculated)
            {
                RenderAreaCalculated = true;
                var position = compositePosition;
                // When an anchor sprite is set, the composite supplies the anchor point and
                // whether it is hidden; if the lookup returns false, the composite position is
                // used instead.
                if (AnchorSprite >= 0)
                {
                    Vector2 anchorPosition;
                    if (
                        compositeSprite.GetAnchorPosition(camera, compositePosition, AnchorSprite, AnchorAltHandle,
                            out anchorPosition, out _AnchorHidden))
                        position = anchorPosition;
                }
                else
                    _AnchorHidden = false;
                base.CalculateRenderArea(camera, position + Position);
                // Stores the area's corner relative to the composite position; GetAltHandle adds
                // this offset to its results.
                _CornerRenderOffset = _RenderArea.Location - compositePosition;
            }
        }

        /// <summary>
        /// When the total rotation is non-zero, the area is merged with a zero-size bound at the
        /// position, moved up-left by the sprite's width and height, and doubled in size; e.g. a
        /// 32×16 sprite's area shifts 32 left and 16 up and grows by 32×16.
        /// </summary>
        internal override void CalculateRenderArea(Camera camera, Vector2 position)
        {
            base.CalculateRenderArea(camera, position);
            // Catch the rotations
            if (TotalRotation != Angle.Zero)
            {
                // Find the render position
                _RenderLocation = position - Handle;
                _RenderArea = Bound.Container(_RenderArea, new Bound(position.X, position.Y, 0f, 0f));
                _RenderArea.Location -= new Vector2(Width, Height);
                _RenderArea.Width *= 2f;
                _RenderArea.Height *= 2f;
            }
        }

        /// <summary>
        /// Returns true and the alt handle in render-position space (scaled and mirrored against
        /// Width and Height for flips) when a texture exists and the index is within the current
        /// frame's list; otherwise it returns false with Vector2.Zero.
        /// </summary>
        internal bool GetAltHandlePosition(int altHandle, out Vector2 altHandlePosition)
        {
            var returnValue = false;
            var sequenceFrame = DefaultFrame;
            if (_DisplayFrame != null)
                sequenceFrame = _DisplayFrame.Frame;
            if (Texture == null)
                altHandlePosition = Vector2.Zero;
            else if (altHandle >= 0 && altHandle < Texture.Frames[sequenceFrame].AltHandles.Count)
            {
                // Calculate the anchor point
                altHandlePosition = Texture.Frames[sequenceFrame].AltHandles[altHandle] * Scale;
                // Take into account any sprite flips
                if (SpriteEffects != SpriteEffects.None)
                {
                    if ((SpriteEffects & SpriteEffects.FlipHorizontally) > 0)
                        altHandlePosition.X = Width - altHandlePosition.X;
                    if ((SpriteEffects & SpriteEffects.FlipVertically) > 0)
                        altHandlePosition.Y = Height - altHandlePosition.Y;
                }
                returnValue = true;
                altHandlePosition += RenderPosition;
            }
            else
                altHandlePosition = Vector2.Zero;
            return returnValue;
        }

        /// <summary>
        /// Unlike GetAltHandlePosition, the result is relative to the composite position and flips
        /// mirror against the render area's size; an out-of-range index returns the corner offset
        /// alone.
        /// </summary>
        internal Vector2 GetAltHandle(int altHandle)
        {
            Vector2 handle;
            if (altHandle >= 0 && altHandle < Texture.Frames[Frame].AltHandles.Count)
            {
                // Calculate the anchor point
                handle = Texture.Frames[Frame].AltHandles[altHandle] * Scale;
                // Take into account any sprite flips
                if ((SpriteEffects & SpriteEffects.FlipHorizontally) > 0)
                    handle.X = handle.X*-1 + _RenderArea.Width;
                if ((SpriteEffects & SpriteEffects.FlipVertically) > 0)
                    handle.Y = handle.Y*-1 + _RenderArea.Height;
                handle += _CornerRenderOffset;
            }
            else
                handle = _CornerRenderOffset;
            return handle;
        }

        #region Animation Functions

        /// <summary>
        /// Returns false when there is no texture or the sequence is not found. Assigning a new
        /// sequence advances it by startTime. Re-requesting the current sequence skips that advance
        /// and forces a restart only if it had reached Exit. The display frame is then refreshed
        /// using the last orientation seen by UpdateAnimation.
        /// </summary>
        public bool SetAnimation(int animID, bool restart = false, int startTime = 0)
        {
            var returnValue = false;
            if (Texture != null)
            {
                var sequence = Texture.GetAnimation(_Index, animID);
                if (sequence != null)
                {
                    returnValue = true;
                    bool update = true;
                    if (_Animation == null)
                        _Animation = new Animation(sequence);
                    else if (_Animation.Sequence != sequence)
                        _Animation.Sequence = sequence;
                    else
                    {
                        update = false;
                        if (_Animation.Progress == AnimationProgress.Exit)
                            restart = true;
                    }
                    if (restart)
                        _Animation.Restart();
                    if (update)
                        _Animation.Update(startTime);
                    RefreshAnimationFrame(_LastUsedOrientation);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Clearing the display frame makes Frame and SpriteEffects fall back to their defaults.
        /// </summary>
        public void ClearAnimation()
        {
            _Animation = null;
            _DisplayFrame = null;
        }

        public override void UpdateAnimation(int timeElapsed, LanviVioWorld world)
        {
            UpdateAnimation(timeElapsed, world, null);
        }

        /// <summary>
        /// The sprite's own Orientation overrides the one passed in, and a null orientation means
        /// Angle.Right. The choice is stored so that SetAnimation can refresh with the same
        /// orientation. The base update runs even without an animation.
        /// </summary>
        internal void UpdateAnimation(int timeElapsed, LanviVioWorld world, Angle? orientation)
        {
            if (_Animation != null)
            {
                _Animation.Update(timeElapsed);
                if (Orientation != null)
                    orientation = Orientation;
                RefreshAnimationFrame(orientation);
                _LastUsedOrientation = orientation != null ? orientation.Value : Angle.Right;
            }
            base.UpdateAnimation(timeElapsed, world);
        }

        /// <summary>
        /// Without an animation the previous display frame is left in place.
        /// </summary>
        internal void RefreshAnimationFrame(Angle? orientation)
        {
            if (_Animation != null)
                _DisplayFrame = _Animation.DisplayFrame(orientation != null ? orientation.Value : Angle.Right);
        }

        /// <summary>
        /// Copies the other sprite's total animation time into this animation; nothing happens if
        /// this sprite has no animation.
        /// </summary>
        public void SynchroniseAnimation(Sprite sprite)
        {
            if (_Animation != null)
                _Animation.SetTotalTime(sprite._Animation.GetTotalTime());
        }

        /// <summary>
        /// Has no effect until an animation has been set.
        /// </summary>
        public void SetAnimationSpeed(float speed)
        {
            if (_Animation != null)
                _Animation.Speed = speed;
        }

        #endregion Animation Functions
    }
}
