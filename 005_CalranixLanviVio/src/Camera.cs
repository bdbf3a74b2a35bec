#region Using Directives

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AllaLin;

#endregion

namespace Calranix.LanviVio
{
    /// <summary>
    /// Implements a camera that allows much more comphrehensive scene rendering and post processing than the Monogame camera, including the building of the visible object list and a specialist layer system for including backgrounds.
    /// How to create:
    ///		-Set the resolution of the camera.  All other work is done for you.
    /// </summary>
    public class Camera
    {
        //--------------------
        // Auxiliary Structures
        //--------------------

        //--------------------
        // Refresh/Destroy Vars
        //--------------------

        /// <summary>
        /// Force the engine to render the scene into a texture instead of to the screen.
        /// </summary>
        public static bool ForceRenderToTexture = false;

        /// <summary>
        /// The resolution factor of the LoRes projection.
        /// </summary>
        internal const float LoResFactor = 1.0f / 3.0f;

        private const float MinManualTrackSpeed = 10f;
        private const float LowQualityFactor = 1.0f / 3.0f;
        private const float LightMapFactor = 0.25f;

        //--------------------
        // Private Vars
        //--------------------

        private static List<LanviVioObject> _VisibleObjects = new List<LanviVioObject>();
        private static List<LanviVioObject> _VisibleLights = new List<LanviVioObject>();

        //--------------------
        // Friend Vars
        //--------------------
        #region Public Vars

        #endregion
        #region Friend Vars

        internal SpriteBatch SpriteBatch { get { return _SpriteBatch; } }
        internal SpriteBatch LightMapBatch { get { return _LightMapBatch; } }
        internal Matrix SpriteHiResProjection { get { return _SpriteHiResProjection; } }
        internal Matrix SpriteLoResProjection { get { return _SpriteLoResProjection; } }
        internal BasicEffect HiResProjection { get { return _HiResProjection; } }
        internal BasicEffect LoResProjection { get { return _LoResProjection; } }

        internal GraphicsDevice GraphicsDevice { get { return _World.GraphicsDevice; } }

        internal Bound Bound { get { return _Bound; } }
        internal Bound LoResBound
        {
            get
            {
                return new Bound(_Bound.X * LoResFactor,
                    _Bound.Y * LoResFactor,
                    _Bound.Width * LoResFactor,
                    _Bound.Height * LoResFactor);
            }
        }

        internal Vector2 TilemapResolution
        {
            get
            {
                if (_DisplayTexture == null)
                    return _VirtualResolution;

                return new Vector2(_Bound.Width, _Bound.Height);
            }
        }

        #endregion
        //--------------------
        // Internal Vars
        //--------------------

        #region Private Vars

        #endregion

        #region Public Vars

        private bool _UseManualLook;

		private bool _TrackLockX;
		private bool _TrackLockY;
		/// <summary>
		/// An object that should be tracked while rendering.
		/// </summary>
		public LanviVioObject TrackObject;
        private Vector2 _TrackObjectPreviousPosition;
		private float _MaxTrackSpeed;
		private float _MinTrackSpeed;
		private float _NonTrackSpeed;

		/// <summary>
		/// An object that should be tracked in the middle of all tracked objects while rendering.
		/// </summary>
		public LanviVioObject SecondaryTrackObject;
		private bool _SecondaryTrackLockX;
		private bool _SecondaryTrackLockY;

        /// <summary>
        /// Specify how positions rendered should be snapped to the nearest pixel.
        /// </summary>
        public PixelSnap PixelSnap;

		#endregion
		#region Private Vars

		#endregion

        #region Friend Vars

        private Vector2 _BaseResolution;
		private Vector2 _VirtualResolution;

		private Vector2 _WorldHalfSize;

        private Bound _Bound;
        private Bound _TitleSafeBound;

        private Rectangle _Viewport;

        private BasicEffect _HiResProjection;
		private BasicEffect _LoResProjection;

		private RenderTarget2D _DisplayTexture;

        private bool _UseLowQualityTexture;

        private SpriteBatch _SpriteBatch;
        private Matrix _SpriteHiResProjection;
        private Matrix _SpriteLoResProjection;
        private Matrix _DisplayProjection;

        private BlendState _LastBlendState;
        private SamplerState _LastSamplerState;
        private ProjectionResolution _LastResolution;
        private RasterizerState _RasterizerState;
        private bool _SpriteBatchActive;

        private LanviVioWorld _World;

        private BlendState _MultiplyBlend;
        private RenderTarget2D _LightMap;
        private SpriteBatch _LightMapBatch;

        /// <summary>
        /// Specify whether the light map should be rendered over the scene.
        /// </summary>
        public bool UseLightMap;

        private Vector2 _LightMapOrigin;
        private Matrix _LightMapProjection;
        private Matrix _LightMapFinishProjection;

        private bool _RenderedBackgroundParticles;
        #endregion
        //--------------------
        // Public Vars
        //--------------------
        #region Public Vars

        /// <summary>
        /// Gets the camera's focus position.
        /// </summary>
        public Vector2 FocusPosition { get { return _Position; } }

		/// <summary>
		/// Get the position of the camera.
		/// </summary>
		public Vector2 Position { get { return _Position; } }

		/// <summary>
		/// Returns whether or not the camera has reached its target position.
		/// </summary>
		public bool InPosition { get { return _Position.Equals(_ModifiedTargetPosition); } }

		/// <summary>
		/// Get the width of the camera's resolution.
		/// </summary>
		public float Width { get { return _BaseResolution.X; } }

		/// <summary>
		/// Get the height of the camera's resolution.
		/// </summary>
		public float Height { get { return _BaseResolution.Y; } }

        /// <summary>
        /// Gets the world that the camera uses.
        /// </summary>
        public LanviVioWorld World { get { return _World; } }

        /// <summary>
        /// Get or set the border used when working out the focus area distances.
        /// </summary>
        public Vector2 FocusBorder
        {
            get { return _FocusBorder; }
            set
            {
                _FocusBorder = value;
                RefreshFocusDistances();
            }
        }

        /// <summary>
        /// Get or set the border inside the screen edges that tracked objects are kept within.
        /// </summary>
        public Vector2 CameraBorder
        {
            get { return _CameraBorder; }
            set { _CameraBorder = value; }
        }

        /// <summary>
        /// Gets the pixel coordinates of the top left of the camera on the base layer.
        /// </summary>
        public Vector2 TopLeftPixelCoords { get { return _TopLeftPixelCoords; } }

		private Vector2 _Position = Vector2.Zero;
		private Vector2 _TargetPosition = Vector2.Zero;
		private Vector2 _ModifiedTargetPosition = Vector2.Zero;
        private Vector2 _TopLeftPixelCoords = Vector2.Zero;
		private Vector2 _ManualLook = Vector2.Zero;

		/// <summary>
		/// An offset to move the camera relative to the tracked object.
		/// </summary>
		public Vector2 TrackOffset = Vector2.Zero;

		private bool _UseFocusAreas = true;
        private Vector2 _FocusBorder = Vector2.Zero;
        private Vector2 _CameraBorder = Vector2.Zero;
        /// <summary>
        /// Get or set how much to adjust the camera's position for primary and secondary tracked objects.  Camera positions between tracked objects under this distance in the opposite axis to their realtive movement direction will be corrected to move only in one direction (as if this number was infinite).  For example, if the primary tracked object moves left, the camera will move left.  If it moves up/down as well, the camera won't move vertically.  Use this for precision platforming, for example, where only one axis can be moved at a time.  A large number will have the camera always moving on to the tracked objects, but can cause bad precision rendering effects.
        /// </summary>
        public Vector2 ApproachDistance = Vector2.Zero;
        private Vector2 _MaxScreenDistance = Vector2.Zero;

        /// <summary>
        /// Determines if the camera will use a secondary render target if bigger/smaller than the screen.
        /// </summary>
        public bool AllowRenderToTexture = true;

        /// <summary>
        /// Use the graphics device's scissor testing.
        /// </summary>
        public bool UseScissors = true;

        /// <summary>
        /// Prevent the camera from showing nothing if part of the screen goes out of an axis of the world.
        /// </summary>
        public CameraBoundary Boundary = CameraBoundary.All;

        /// <summary>
        /// The color to draw on top of all visible objects.
        /// </summary>
        public Color Color = Color.White;

        /// <summary>
        /// The background color.
        /// </summary>
        public Color ClsColor = Color.Black;

        /// <summary>
        /// The fade color.
        /// </summary>
        public Color FadeColor = Color.Transparent;

        #endregion
        #region Internal Vars

        #endregion
        //--------------------
        // Constructor/Destructors
        //--------------------

        /// <summary>
        /// Creates an instance of the LanviVioCamera.
        /// </summary>
        /// <param name="w">The horizontal rendering resolution.</param>
        /// <param name="h">The vertical rendering resolution.</param>
        /// <param name="useLowQuality">Use a low quality (1/3 resolution) render target for display.</param>
        /// <param name="world">The world to link the object to.</param>
        public Camera(float w, float h, bool useLowQuality, LanviVioWorld world)
        {
			_World = world;
			_SpriteBatch = new SpriteBatch(_World.GraphicsDevice);
            _LightMapBatch = new SpriteBatch(_World.GraphicsDevice);

            _RasterizerState = new RasterizerState() { ScissorTestEnable = true, CullMode = CullMode.None };

            _UseLowQualityTexture = useLowQuality;

            // Render the screen.
            SetResolution(w, h);

            _MultiplyBlend = new BlendState();
            _MultiplyBlend.AlphaSourceBlend = Blend.One;
            _MultiplyBlend.ColorSourceBlend = Blend.Zero;
            _MultiplyBlend.AlphaDestinationBlend = Blend.SourceColor;
            _MultiplyBlend.ColorDestinationBlend = Blend.SourceColor;
            _MultiplyBlend.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue;
		}
        //--------------------
        // Public Methods
        //--------------------

        #region Set Methods

        /// <summary>
        /// Sets the resolution of the camera.  If the camera's resolution is not the same as the screen resolution, the camera renders to a texture that is squashed or stretched on the screen.
        /// </summary>
        /// <param name="w">The horizontal resolution.</param>
        /// <param name="h">The vertical resolution.</param>
        public void SetResolution(float w, float h)
		{
			_BaseResolution = new Vector2(w, h);
			RefreshVirtualResolution();
		}

        /// <summary>
        /// Refreshes the internal resolution for rendering after it's been changed externally.
        /// </summary>
        public void RefreshVirtualResolution()
        {
            float sw = _World.GraphicsDevice.Viewport.Width;
            float sh = _World.GraphicsDevice.Viewport.Height;
            float bw = _BaseResolution.X;
            float bh = _BaseResolution.Y;
            // Aspect ratios of the base resolution and the current viewport, e.g. 320x240 gives
            // 1.333 and a 1280x720 viewport gives 1.778.
            float br = bw / bh;
            float sr = sw / sh;

            bool renderToTexture = false;

            // If the resolutions correspond on both axis (4x3, 16x9 etc) don't use the resolution.  Only update it if needed.
            if (sr >= br)
            {
                _VirtualResolution = new Vector2(_BaseResolution.Y * sr, _BaseResolution.Y);
                // A texture is needed for the low quality option or when the screen has more rows
                // than the base resolution; shrinking below the base only goes through a texture
                // when ForceRenderToTexture is set.
                renderToTexture = _UseLowQualityTexture || sh > _BaseResolution.Y || (ForceRenderToTexture && sh < _BaseResolution.Y);
			}
			else
            {
                _VirtualResolution = new Vector2(_BaseResolution.X, _BaseResolution.X / sr);
                renderToTexture = _UseLowQualityTexture || sw > _BaseResolution.X || (ForceRenderToTexture && sw < _BaseResolution.X);
            }

			Layer layer = _World.GetLayer(0);
			Vector2 halfResolution = new Vector2(Width / 2, Height / 2);
			// Half the base view size in world units on layer 0, used for focus distances, camera
			// borders, world bounds and GetWorldScreen.
			_WorldHalfSize = layer.GetWorldCoordinates(halfResolution);

            float displayFactorX = sw / _VirtualResolution.X;
            float displayFactorY = sh / _VirtualResolution.Y;

            // Fraction of the virtual size that lies outside the base resolution, e.g. 426.7
            // virtual against 320 base gives 0.25, so 320 screen pixels on a 1280 wide viewport
            // are split between the two sides.
            float factorX = (_VirtualResolution.X - _BaseResolution.X) / _VirtualResolution.X;
            float factorY = (_VirtualResolution.Y - _BaseResolution.Y) / _VirtualResolution.Y;
            int pixelScreenAdjustX = (int)Math.Round(_World.GraphicsDevice.Viewport.Width * factorX);
            int pixelScreenAdjustY = (int)Math.Round(_World.GraphicsDevice.Viewport.Height * factorY);

            // Half the extra virtual size, in virtual pixels, used to centre the base area inside
            // the virtual area.
            float screenAdjustX = (_VirtualResolution.X - _BaseResolution.X) / 2;
            float screenAdjustY = (_VirtualResolution.Y - _BaseResolution.Y) / 2;

            // Render-to-texture path: the scene is drawn into a base sized (or one third sized)
            // target at origin 0,0 and then scaled onto the screen by _DisplayProjection.
            if (renderToTexture && this.AllowRenderToTexture)
            {
                Vector2 resolution;
                if (_UseLowQualityTexture)
                    resolution = _BaseResolution * LoResFactor;
                else
                    resolution = _BaseResolution;

                _Bound = new Bound(0, 0, _BaseResolution.X, _BaseResolution.Y);

                // 1 for a full texture and LoResFactor for the low quality texture, so sprites
                // drawn in base coordinates shrink to fit the smaller target.
                float camFactorX = resolution.X / _BaseResolution.X;
                float camFactorY = resolution.Y / _BaseResolution.Y;

                _SpriteHiResProjection = Matrix.CreateScale(camFactorX, camFactorY, 1f);
                // Dividing by LoResFactor lets sprites given in LoRes coordinates fill the same
                // area as HiRes ones; the Z scale differs from the HiRes matrix.
                _SpriteLoResProjection = Matrix.CreateScale(camFactorX / LoResFactor, camFactorY / LoResFactor, 3f);
                // Undoes camFactor and applies the screen scale, so a one third texture is
                // enlarged back up to full screen size.
                _DisplayProjection = Matrix.CreateScale(displayFactorX / camFactorX, displayFactorY / camFactorY, 1f);

				_HiResProjection = new BasicEffect(_World.GraphicsDevice);
				_HiResProjection.VertexColorEnabled = true;
				_HiResProjection.Projection = Matrix.CreateOrthographicOffCenter(0, _BaseResolution.X, _BaseResolution.Y, 0, 0, 1);

				_LoResProjection = new BasicEffect(_World.GraphicsDevice);
                _LoResProjection.VertexColorEnabled = true;
                _LoResProjection.Projection = Matrix.CreateOrthographicOffCenter(0, _BaseResolution.X * LoResFactor, _BaseResolution.Y * LoResFactor, 0, 0, 1);

				// A new target is made on every refresh; the previous one is not disposed here.
				_DisplayTexture = new RenderTarget2D(_World.GraphicsDevice, (int)resolution.X, (int)resolution.Y);

				// Centres the base area on screen in texture space, scaled by camFactor.
				_DisplayOrigin = new Vector2(screenAdjustX * camFactorX, screenAdjustY * camFactorY);
                _LightMapOrigin = new Vector2(0, 0);
                _LightMapFinishProjection = Matrix.CreateScale(camFactorX / LightMapFactor, camFactorY / LightMapFactor, 1f);

                _Viewport = new Rectangle(0, 0, (int)resolution.X, (int)resolution.Y);
			}
            else
            {
                // Direct path: the base area sits centred inside the virtual area, so _Bound is
                // offset by half the extra size on each axis.
                _Bound = new Bound(screenAdjustX, screenAdjustY, _BaseResolution.X, _BaseResolution.Y);

                _SpriteHiResProjection = Matrix.CreateScale(displayFactorX, displayFactorY, 1f);
                _SpriteLoResProjection = Matrix.CreateScale(displayFactorX / LoResFactor, displayFactorY / LoResFactor, 3f);

                _HiResProjection = new BasicEffect(_World.GraphicsDevice);
                _HiResProjection.VertexColorEnabled = true;
                _HiResProjection.Projection = Matrix.CreateOrthographicOffCenter(0, _VirtualResolution.X, _VirtualResolution.Y, 0, 0, 1);

                _LoResProjection = new BasicEffect(_World.GraphicsDevice);
                _LoResProjection.VertexColorEnabled = true;
                _LoResProjection.Projection = Matrix.CreateOrthographicOffCenter(0, _VirtualResolution.X * LoResFactor, _VirtualResolution.Y * LoResFactor, 0, 0, 1);

                // A null display texture makes Render draw straight to the back buffer and makes
                // TilemapResolution report the virtual resolution.
                _DisplayTexture = null;
                _DisplayOrigin = _Bound.Location;
                _LightMapOrigin = _Bound.Location * LightMapFactor;
                _LightMapFinishProjection = Matrix.CreateScale(displayFactorX / LightMapFactor, displayFactorY / LightMapFactor, 1f);

                // Scissor rectangle in real screen pixels covering only the base area, with the
                // extra pixels split evenly on both sides.
                _Viewport = new Rectangle(pixelScreenAdjustX / 2, pixelScreenAdjustY / 2, _World.GraphicsDevice.Viewport.Width - pixelScreenAdjustX, _World.GraphicsDevice.Viewport.Height - pixelScreenAdjustY);
            }

            // The light map is a quarter of the base resolution per axis; a zero base resolution
            // skips creating it and leaves any previous one in place.
            Vector2 lightResolution = _BaseResolution * LightMapFactor;
            if (lightResolution != Vector2.Zero)
                _LightMap = new RenderTarget2D(_World.GraphicsDevice, (int)lightResolution.X, (int)lightResolution.Y);

            // This overrides the origin set in both branches above; in the texture path _Bound is
            // at 0,0, so the result matches.
            _LightMapOrigin = _Bound.Location * LightMapFactor;

            // Scales base coordinates down to light map pixels, which is LightMapFactor on each
            // axis.
            float factor1 = lightResolution.X / _BaseResolution.X;
            float factor2 = lightResolution.Y / _BaseResolution.Y;
            _LightMapProjection = Matrix.CreateScale(factor1, factor2, 1f);

            // Focus distances depend on _WorldHalfSize, so they are recomputed after every
            // resolution change.
            RefreshFocusDistances();
        }

        private void RefreshFocusDistances()
        {
            // Twice the half view less the border, e.g. half size 10 with border 2 gives 16 world
            // units per axis.
            _MaxScreenDistance = (_WorldHalfSize - _FocusBorder) * 2;
        }

        private Vector2 _DisplayOrigin;

        /// <summary>
        /// Specify whether the lower quality texture should be used if the camera renders to a texture.
        /// </summary>
        public void UseLowQuality(bool useLowQuality)
        {
            _UseLowQualityTexture = useLowQuality;
            RefreshVirtualResolution();
        }

        /// <summary>
        /// Changes the title safe area based on percentage factors of the total screen size.
        /// </summary>
        /// <param name="xFactor">The horizontal factor.</param>
        /// <param name="yFactor">The vertical factor.</param>
        public void SetTitleSafeArea(float xFactor, float yFactor)
        {
            float w = _Bound.Width * xFactor;
            float h = _Bound.Height * yFactor;

            // Centres the smaller safe area inside _Bound, e.g. a width of 320 with factor 0.9
            // gives 288 wide starting 16 in from the left.
            float x = _Bound.X + (_Bound.Width - w) / 2;
            float y = _Bound.Y + (_Bound.Height - h) / 2;

            // Until this is called the title safe bound is empty, so objects are never marked as
            // title safe visible.
            _TitleSafeBound = new Bound(x, y, w, h);
        }

        /// <summary>
        /// Set the target position of the camera.
        /// </summary>
        /// <param name="position">The new target position.</param>
        /// <param name="snap">Whether the camera should snap to the new target position or move towards it.</param>
        /// <param name="speed">The speed at which the camera should progress towards the new target position in units per second.  Only used if snap is false.  Use 0 to move for the maximum speed allowable.</param>
        public void SetTargetPosition(Vector2 position, bool snap, float speed = 0f)
        {
			// Start with the target position.
            _TargetPosition = position;

            // Set the new modified target position.
            _ModifiedTargetPosition = _TargetPosition;
            if (_UseManualLook)
            {
                // Manual look is in normalised axes, so 1 moves the target by a full half screen;
                // focus areas and the secondary object are ignored while it is on.
                _ModifiedTargetPosition += Vector2.Multiply(_ManualLook, _WorldHalfSize);
            }
            else
            {
                if (_UseFocusAreas)
                {
                    FocusArea area = null;

                    // Check each focus area to see if the object is in.
                    foreach (var tmp in _World._FocusAreas)
                    {
                        if (tmp.InFocus(_TargetPosition, _MaxScreenDistance))
                        {
                            // Of all focus areas that take the target, the one with the smallest
                            // squared distance wins.
                            if (area == null || area._DistanceSquared > tmp._DistanceSquared)
                                area = tmp;
                        }
                    }

                    if (area != null)
                    {
                        Vector2 distance = area._NearestPoint - _TargetPosition;
                        // Focus pull is limited to what can fit on screen.
                        Vector2 activeDistance = Vector2.Min(area._ActiveDistance, _MaxScreenDistance);

                        // Within the active distance the camera sits halfway between the target
                        // and the nearest point of the area; beyond it, or when exactly on it, the
                        // axis is left at the target.
                        if (distance.X == 0 || Math.Abs(distance.X) > activeDistance.X)
                        {
                            _ModifiedTargetPosition.X = _TargetPosition.X;
                        }
                        else if (Math.Abs(distance.X) <= activeDistance.X)
                        {
                            _ModifiedTargetPosition.X = (_TargetPosition.X + area._NearestPoint.X) / 2;
                        }

                        if (distance.Y == 0 || Math.Abs(distance.Y) > activeDistance.Y)
                        {
                            _ModifiedTargetPosition.Y = _TargetPosition.Y;
                        }
                        else if (Math.Abs(distance.Y) <= activeDistance.Y)
                        {
                            _ModifiedTargetPosition.Y = (_TargetPosition.Y + area._NearestPoint.Y) / 2;
                        }
                    }
                }

                if (SecondaryTrackObject != null && !SecondaryTrackObject.Hidden)
                {
                    // Nothing changes when both axes are locked.
                    if (!_SecondaryTrackLockX || !_SecondaryTrackLockY)
                    {
                        // Might be larger than the gone off screen amount.
                        Vector2 distance = SecondaryTrackObject.Position - _ModifiedTargetPosition;
                        float borderX = _WorldHalfSize.X - _CameraBorder.X;
                        float borderY = _WorldHalfSize.Y - _CameraBorder.Y;

                        // The secondary object only moves the camera once it is further than the
                        // half view less the camera border; inside that it has no effect on that
                        // axis.
                        if (Math.Abs(distance.X) < borderX || _SecondaryTrackLockX)
                        {
                            distance.X = 0;
                        }
                        else if (distance.X < 0)
                        {
                            // Take amount off of the distance for the border.
                            distance.X += borderX;

                            // Work out the amount that the screen has gone off the map, and stop the distance at that amount.
                            float maxdistanceX = -(borderX + (_ModifiedTargetPosition.X - _TargetPosition.X));

                            // Prevent the screen from going off the map.
                            distance.X = Math.Max(distance.X, maxdistanceX);
                        }
                        else
                        {
                            // Take amount off of the distance for the border.
                            distance.X -= borderX;

                            // Work out the amount that the screen has gone off the map, and stop the distance at that amount.
                            float maxdistanceX = borderX + (_TargetPosition.X - _ModifiedTargetPosition.X);

                            // Prevent the screen from going off the map.
                            distance.X = Math.Min(distance.X, maxdistanceX);
                        }

                        if (Math.Abs(distance.Y) < borderY || _SecondaryTrackLockY)
                        {
                            distance.Y = 0;
                        }
                        else if (distance.Y < 0)
                        {
                            // Take amount off of the distance for the border.
                            distance.Y += borderY;

                            // Work out the amount that the screen has gone off the map, and stop the distance at that amount.
                            float maxdistanceY = -(borderY + (_ModifiedTargetPosition.Y - _TargetPosition.Y));

                            // Prevent the screen from going off the map.
                            distance.Y = Math.Max(distance.Y, maxdistanceY);
                        }
                        else
                        {
                            // Take amount off of the distance for the border.
                            distance.Y -= borderY;

                            // Work out the amount that the screen has gone off the map, and stop the distance at that amount.
                            float maxdistanceY = borderY + (_TargetPosition.Y - _ModifiedTargetPosition.Y);

                            // Prevent the screen from going off the map.
                            distance.Y = Math.Min(distance.Y, maxdistanceY);
                        }

                        // Both axes are applied together after the per axis clamping.
                        _ModifiedTargetPosition += distance;
                    }
                }
            }

            // Adjust modified target position for the boundary so that tracking the primary and secondary objects works.
            _ModifiedTargetPosition = AdjustPositionForWorldBoundary(_ModifiedTargetPosition);

			// Snap to the position.
			if (snap)
            {
                _Position = _ModifiedTargetPosition;
            }

			// Set the non tracked object speed.
			_NonTrackSpeed = speed;
		}

        /// <summary>
        /// Set the primary object for the camera to track.
        /// </summary>
        /// <param name="obj">The object to track (use null to stop tracking anything).</param>
        /// <param name="snap">Specify whether to snap immediately instead of moving towards tracked object.</param>
        public void SetTrackObject(LanviVioObject obj, bool snap)
        {
            TrackObject = obj;

            // Updates the camera's target position so tracking can begin.
            if (obj != null)
            {
                SetTargetPosition(obj.Position + TrackOffset, snap);
                // Stored so the next update can add the object's own movement to the camera's
                // progress.
                _TrackObjectPreviousPosition = obj.Position;
            }

            // A snapped track starts locked, which makes the camera follow the object directly on
            // any axis where the target equals the object position.
            _TrackLockX = snap;
            _TrackLockY = snap;
        }

        /// <summary>
        /// Set the secondary object for the camera to track.
        /// </summary>
        /// <param name="obj">The object to track (use null to stop tracking anything).</param>
        /// <param name="lockX">Track objects ignoring the secondary object X axis.</param>
        /// <param name="lockY">Track objects ignoring the secondary object Y axis.</param>
        public void SetSecondaryTrackObject(LanviVioObject obj, bool lockX = false, bool lockY = false)
        {
            SecondaryTrackObject = obj;

            _SecondaryTrackLockX = lockX;
            _SecondaryTrackLockY = lockY;
        }

        /// <summary>
        /// Clears all tracked objects.
        /// </summary>
        public void ClearTrackObjects()
        {
            TrackObject = null;
            SecondaryTrackObject = null;
        }

        #region Position Methods

        /// <summary>
        /// Updates the camera's position.
        /// </summary>
        /// <param name="timeElapsed">The time elapsed since the last update in milliseconds.</param>
        public void Update(int timeElapsed)
        {
            UpdatePosition(timeElapsed);
        }

        private void UpdatePosition(int timeElapsed)
        {
            bool trackx = true;
            bool tracky = true;
            // Stays zero when nothing is tracked; then the lock checks at the end are skipped.
            Vector2 trackPosition = new Vector2();
            // Update the primary track object.
            if (TrackObject != null)
            {
                trackPosition = TrackObject.Position + TrackOffset;

                // Maintain the offset, to align the camera center with the tracked
                // object.
                SetTargetPosition(trackPosition, false, 0f);

                // A locked axis copies the target directly, with no smoothing, as long as no focus
                // or secondary adjustment has moved the target on that axis.
                if (_TrackLockX && _ModifiedTargetPosition.X == trackPosition.X)
                {
                    trackx = false;
                    _Position.X = _ModifiedTargetPosition.X;
                }
                if (_TrackLockY && _ModifiedTargetPosition.Y == trackPosition.Y)
                {
                    tracky = false;
                    _Position.Y = _ModifiedTargetPosition.Y;
                }
            }

			// With no speeds set the camera always jumps straight to the target.
			if(_NonTrackSpeed <= 0 && _MaxTrackSpeed == 0) // Snap.
            {
				_Position = _ModifiedTargetPosition;
			}
            else if(trackx || tracky)
			{
				Vector2 distance = Vector2.Subtract(_ModifiedTargetPosition, _Position);

				float speed;

                // Choose the speed based on whether there's a tracked object or not.
                if (TrackObject == null && _NonTrackSpeed > 0)
                {
                    speed = _NonTrackSpeed;
                }
                else
                {
                    // With a tracked object the speed is the remaining distance per second, so the
                    // camera closes about the full gap in one second before the limits apply.
                    speed = distance.Length();
                }

                // If _MinTrackSpeed is above _MaxTrackSpeed, the min wins only when the speed is
                // below it.
                if (_MaxTrackSpeed > 0 && speed > _MaxTrackSpeed) // Fast.
				{
                    speed = _MaxTrackSpeed;
				}
                else if (speed < _MinTrackSpeed) // Slow.
				{
                    speed = _MinTrackSpeed;
				}

				// Speed is in units per second and timeElapsed is in milliseconds, e.g. 200
				// units/s over 16 ms gives a 3.2 unit step toward the target.
				Vector2 progress = VectorExtensions.CreateMagnitude(speed * (timeElapsed / 1000f), VectorExtensions.Angle(distance));

				if(TrackObject != null)
                {
                    // Adds the object's movement this frame so the camera keeps pace with it
                    // instead of lagging by that amount.
                    progress += TrackObject.Position - _TrackObjectPreviousPosition;
				}

                if (trackx)
				{
                    // Snaps when this step would reach or pass the target, which prevents
                    // overshoot and jitter.
                    if (Math.Abs(distance.X) <= Math.Abs(progress.X))
                    {
                        _Position.X = _ModifiedTargetPosition.X;
                    }
                    else
                    {
                        _Position.X += progress.X;
                    }
				}

                if (tracky)
                {
                    if (Math.Abs(distance.Y) <= Math.Abs(progress.Y))
                    {
                        _Position.Y = _ModifiedTargetPosition.Y;
                    }
                    else
                    {
                        _Position.Y += progress.Y;
                    }
				}

                // Keeps the tracked target within the camera border after smoothing, so fast
                // objects are never left off screen.
                if (TrackObject != null)
                {
                    distance = Vector2.Subtract(_ModifiedTargetPosition, _Position);

                    float borderX = _WorldHalfSize.X - _CameraBorder.X;
                    float borderY = _WorldHalfSize.Y - _CameraBorder.Y;

                    if (distance.X < -borderX)
                    {
                        _Position.X = _ModifiedTargetPosition.X + borderX;
                    }
                    else if (distance.X > borderX)
                    {
                        _Position.X = _ModifiedTargetPosition.X - borderX;
                    }

                    if (distance.Y < -borderY)
                    {
                        _Position.Y = _ModifiedTargetPosition.Y + borderY;
                    }
                    else if (distance.Y > borderY)
                    {
                        _Position.Y = _ModifiedTargetPosition.Y - borderY;
                    }
                }
			}

            // A temporary world bound skips clamping of the current position, though the target is
            // still clamped.
            if (!_World.IsTemporaryBound)
			{
                _Position = AdjustPositionForWorldBoundary(_Position);
			}

			if(TrackObject != null)
			{
				// Locks are re-evaluated each frame, so tracking locks only while the camera sits
				// exactly on the object.
				_TrackLockX = _Position.X == trackPosition.X;
				_TrackLockY = _Position.Y == trackPosition.Y;
			}

			if(TrackObject != null)
            {
                _TrackObjectPreviousPosition = TrackObject.Position;
			}
		}

        /// <summary>
        /// Set the minimum and maximum tracking speed for calculating the camera's new position.
        /// </summary>
        /// <param name="minSpeed">The minimum speed in units per second.</param>
        /// <param name="maxSpeed">The maximum speed in units per second.</param>
        public void SetSpeedLimits(float minSpeed, float maxSpeed)
		{
			_MinTrackSpeed = minSpeed;
			_MaxTrackSpeed = maxSpeed;
		}

        /// <summary>
        /// Set whether the camera should add the focus area positions onto the camera's location when computing its new location.
        /// </summary>
        /// <param name="use">Whether to use focus areas or not.</param>
        public void SetUseFocusAreas(bool use)
        {
            _UseFocusAreas = use;
            SetTargetPosition(_TargetPosition, false);
        }

        #endregion

        /// <summary>
        /// Get the world position of the camera.
        /// </summary>
        /// <returns>A AllaLin.Bound containing the on-screen world position.</returns>
        public Bound GetWorldScreen()
        {
			Bound bound = new Bound();
			
			bound.X = _Position.X - _WorldHalfSize.X;
			bound.Y = _Position.Y - _WorldHalfSize.Y;
			bound.Width = _WorldHalfSize.X * 2;
			bound.Height = _WorldHalfSize.Y * 2;
			
			return bound;
		}

		private Vector2 AdjustPositionForWorldBoundary(Vector2 position)
        {
            float worldHalfWidth = _World.Bound.Width * 0.5f;
            float worldHalfHeight = _World.Bound.Height * 0.5f;
            
            // If using one of the boundaries forces the world to only show nothing, use the first one.
            
            if ((Boundary & CameraBoundary.Horizontal) > 0)
            {
                // When the world is no wider than the view it is centred; clamping to both edges
                // at once could not be satisfied.
                if ((Boundary & CameraBoundary.Horizontal) != 0 && worldHalfWidth <= _WorldHalfSize.X)
                {
                    position.X = _World.Bound.Left + worldHalfWidth;
                }
                else
                {
                    // See if drawing is off left, or right side of world and adjust accordingly
                    bool overLeft = (position.X - _World.Bound.Left) < _WorldHalfSize.X;
                    bool overRight = (_World.Bound.Right - position.X) < _WorldHalfSize.X;

                    // Left takes priority when both edges would be exceeded.
                    if (overLeft && (Boundary & CameraBoundary.Left) == CameraBoundary.Left)
                        position.X = _World.Bound.Left + _WorldHalfSize.X;
                    else if (overRight && (Boundary & CameraBoundary.Right) == CameraBoundary.Right)
                        position.X = _World.Bound.Right - _WorldHalfSize.X;
                }
            }

            if ((Boundary & CameraBoundary.Vertical) > 0)
            {
                // Unlike the horizontal check, this needs both Top and Bottom set to centre a
                // world that is too short.
                if ((Boundary & CameraBoundary.Vertical) == CameraBoundary.Vertical && worldHalfHeight <= _WorldHalfSize.Y)
                {
                    position.Y = _World.Bound.Top + worldHalfHeight;
                }
                else
                {
                    bool overTop = (position.Y - _World.Bound.Top) < _WorldHalfSize.Y;
                    bool overBottom = (_World.Bound.Bottom - position.Y) < _WorldHalfSize.Y;

                    if (overTop && (Boundary & CameraBoundary.Top) == CameraBoundary.Top)
                        position.Y = _World.Bound.Top + _WorldHalfSize.Y;
                    else if (overBottom && (Boundary & CameraBoundary.Bottom) == CameraBoundary.Bottom)
                        position.Y = _World.Bound.Bottom - _WorldHalfSize.Y;
                }
            }

			return position;
		}

		/// <summary>
		/// Set the camera to a manual look that does not affect tracking of the target position.
		/// </summary>
		/// <param name="manualLook">The manual look in normalized axes.</param>
		public void SetManualLook(Vector2 manualLook)
		{
			_ManualLook = manualLook;
			_UseManualLook = true;
		}

		/// <summary>
		/// Clears all manual look readings.
		/// </summary>
		public void ClearManualLook()
		{
			_ManualLook = Vector2.Zero;
			_UseManualLook = false;
		}

        /// <summary>
        /// Use the camera to render its view of the world onto the screen.
        /// </summary>
        /// <param name="x">Adjusts the camera's view horizontally.</param>
        /// <param name="y">Adjusts the camera's view vertically.</param>
        public void Render(float x, float y)
        {
            Rectangle scissorRectangle = _World.GraphicsDevice.ScissorRectangle;

            _World.GraphicsDevice.SetRenderTarget(null);

            bool renderToScreen = true;

            // Draw the screen in black.
            if (FadeColor.A == 255)
            {
                _World.GraphicsDevice.Clear(FadeColor);
                renderToScreen = false;
            }
            else
            {
                // Null here means drawing goes to the back buffer.
                _World.GraphicsDevice.SetRenderTarget(_DisplayTexture);

                _RenderedLightMap = false;
                _RenderedBackgroundParticles = false;

                CalculateTopLeftPixelCoordinates();

                // Obtain all the visible objects in the world.
                GetVisibleObjects();

                // Reapply effect for detail layer with non-pixel snapping.
                _HiResProjection.CurrentTechnique.Passes[0].Apply();

                // Clear the screen and start rendering objects.
                PrepareLightMap();

                _World.GraphicsDevice.Clear(ClsColor);

                if (this.UseScissors)
                    _World.GraphicsDevice.ScissorRectangle = _Viewport;

                foreach (LanviVioObject obj in _VisibleObjects)
                {
                    // The list is sorted so that when the Z value drops below the light map Z, the
                    // light map is multiplied over everything drawn so far.
                    if (obj.Z < _World._LightMapZ && !_RenderedLightMap)
                    {
                        RenderLightMap();
                    }

                    if (obj.Z < _World._BackgroundParticleZ && !_RenderedBackgroundParticles)
                    {
                        // Particles use their own drawing, so any open sprite batch must be ended
                        // first.
                        EndSprites();

                        _World.RenderParticles(false, this);

                        _RenderedBackgroundParticles = true;
                    }

                    obj.Render(this, Color);
                }

                // When no object is below the light map Z, the light map still goes over the whole
                // scene.
                if (!_RenderedLightMap)
                {
                    RenderLightMap();
                }

                EndSprites();

                // Draw any regular particles.
                if (!_RenderedBackgroundParticles)
                {
                    _World.RenderParticles(false, this);
                }

                // Draw any foreground particles.
                _World.RenderParticles(true, this);

                // A partly transparent fade is blended over the scene within _Bound.
                if (FadeColor != Color.Transparent)
                {
                    _World.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    Primitives.DrawRect(_HiResProjection, _World.GraphicsDevice, _Bound.Location, _Bound.Width, _Bound.Height, FadeColor);
                }
            }

            if (_DisplayTexture != null)
            {
                if (renderToScreen)
                {
                    _World.GraphicsDevice.SetRenderTarget(null);

                    RenderDisplayTexture();
                }
            }

            // Restores the scissor rectangle found on entry, since it was replaced with _Viewport
            // for the scene.
            if (this.UseScissors)
                _World.GraphicsDevice.ScissorRectangle = scissorRectangle;
        }

        private void PrepareLightMap()
        {
            if (UseLightMap)
            {
                _World.GraphicsDevice.SetRenderTarget(_LightMap);
                _World.GraphicsDevice.Clear(_World._AmbientLightColor);

                // Additive blending over the ambient clear, so overlapping lights brighten each
                // other.
                _LightMapBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, _RasterizerState, null, _LightMapProjection);

                foreach (LanviVioObject obj in _VisibleLights)
                {
                    // Lights are offset by the bound location so they land at 0,0 of the light
                    // map, which the finish projection places at _LightMapOrigin.
                    obj.RenderLight(this, Color, -_Bound.Location);
                }

                _LightMapBatch.End();

                _World.GraphicsDevice.SetRenderTarget(_DisplayTexture);
            }
        }

        /// <summary>
        /// Set by RenderLightMap even when the light map is off, so it is never drawn twice in a
        /// frame.
        /// </summary>
        internal bool _RenderedLightMap;

        private void RenderLightMap()
        {
            _RenderedLightMap = true;

            if (UseLightMap)
            {
                EndSprites();

                // Destination times source: the scene colour is multiplied by the light map, and
                // alpha is not written.
                _SpriteBatch.Begin(SpriteSortMode.Deferred, _MultiplyBlend, SamplerState.LinearClamp, DepthStencilState.None, _RasterizerState, null, _LightMapFinishProjection);
                _SpriteBatch.Draw(_LightMap, _LightMapOrigin, Color.White);
                _SpriteBatch.End();
            }
        }

        private void RenderDisplayTexture()
        {
            EndSprites();

            // Clears the bars around the scaled texture.
            _World.GraphicsDevice.Clear(ClsColor);

            // Use a matrix to range between 1024 and the actual screen resolution.
            _SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, _RasterizerState, null, _DisplayProjection);
            _SpriteBatch.Draw(_DisplayTexture, _DisplayOrigin, Color.White);
            _SpriteBatch.End();
        }

        internal Color ShadeWithForegroundAmbience(Color color)
        {
            return color.ShadeColor(_World._AmbientForegroundColor);
        }

        private void GetVisibleObjects()
		{
			// The lists are static, so every camera shares them and each render rebuilds them.
			_VisibleObjects.Clear();
            _VisibleLights.Clear();

            foreach (LanviVioObject obj in _World._Objects)
			{
				if (IsObjectVisible(obj))
				{
					// An object can be in both lists when its mode has both the Object and Light
					// flags.
					if((obj.Mode & LanviVioObject.RenderMode.Object) == LanviVioObject.RenderMode.Object)
				    	_VisibleObjects.Add(obj);
                    if ((obj.Mode & LanviVioObject.RenderMode.Light) == LanviVioObject.RenderMode.Light)
                        _VisibleLights.Add(obj);
				}
			}

			// Sort them by depthHint.  Closest at start.
			_VisibleObjects.Sort();
            _VisibleLights.Sort();
        }

		private bool IsObjectVisible(LanviVioObject obj)
        {
            bool visible = false;
            bool titleSafeVisible = false;

            // Take the object out of the visible list if it doesn't need to be drawn.
			if (!obj.Hidden)
			{
                Layer layer = _World.GetLayer(obj.Layer);
                if (layer != null)
                {
                    if (!layer.Hidden)
					{
						Vector2 position = GetScreenPosition(obj);
						// The render area is computed here every frame before the overlap tests
						// use it.
						obj.CalculateRenderArea(this, position);

                        visible = _Bound.Overlap(obj.RenderArea);
                        if(visible)
                        {
                            titleSafeVisible = _TitleSafeBound.Overlap(obj.RenderArea);
                        }
					}
				}
			}

            // Hidden objects or objects on hidden or missing layers get both flags reset to false.
            obj._Visible = visible;
            obj._TitleSafeVisible = titleSafeVisible;
            return visible;
        }

		/// <summary>
		/// Gets the on-camera position of a given LanviVioObject.
		/// </summary>
		/// <param name="obj">The object to translate.</param>
		/// <returns>The position in the camera.</returns>
		public Vector2 GetScreenPosition(LanviVioObject obj)
        {
            return GetScreenPosition(obj.Position, obj.Layer, obj.ForcePixelSnap);
		}

		internal Vector2 GetScreenPosition(Vector2 worldPosition, int layer, bool forcePixelSnap)
        {
            // Returned as zero when the layer does not exist.
            Vector2 screenPositon = new Vector2();

            Layer renderLayer = World.GetLayer(layer);
            if (renderLayer != null)
            {
                // Convert the world position to a position on the actual camera.
                Vector2 position = worldPosition - _Position;

                // Convert the position on the camera to a position on the camera layer.
                screenPositon = renderLayer.GetPixelCoordinates(position);

                // Translate this camera layer position into a pixel position.
                screenPositon += _Bound.Centre;

                PixelSnap snap = PixelSnap;

                if(forcePixelSnap)
                {
                    // An object's ForcePixelSnap overrides the camera setting with truncation.
                    snap = PixelSnap.Int;
                }

                switch(snap)
                {
                    case PixelSnap.None:
                        break;
                    case PixelSnap.Int:
                        // A cast truncates toward zero, so negative positions move right or down,
                        // unlike Round.
                        screenPositon.X = (int)screenPositon.X;
                        screenPositon.Y = (int)screenPositon.Y;
                        break;
                    case PixelSnap.Round:
                        screenPositon.X = Float.Round(screenPositon.X);
                        screenPositon.Y = Float.Round(screenPositon.Y);
                        break;
                    case PixelSnap.Middle:
                        // Places the position at the centre of a pixel.
                        screenPositon.X = (int)screenPositon.X + 0.5f;
                        screenPositon.Y = (int)screenPositon.Y + 0.5f;
                        break;
                }
            }

			return screenPositon;
		}

        private void CalculateTopLeftPixelCoordinates()
        {
            Layer layer = _World.GetLayer(0);
            // Layer 0 pixel position of the camera centre, shifted so it gives the top left of
            // _Bound.
            _TopLeftPixelCoords = layer.GetPixelCoordinates(FocusPosition) - _Bound.Centre;
        }

		/// <summary>
		/// Forces the render area of an object to be rebuilt.
		/// </summary>
		/// <param name="obj">The object to update the render area of.</param>
		public void UpdateObjectRenderArea(LanviVioObject obj)
		{
			Vector2 position = GetScreenPosition(obj);
			obj.CalculateRenderArea(this, position);
		}

        /// <summary>
        /// Gets the whether a position is on screen.
        /// </summary>
        /// <param name="position">The position to check.</param>
        /// <param name="reverseCameraBorder">Use the opposite camera border.</param>
        /// <returns>Whether the position is on the camera.</returns>
        public bool IsPositionOnScreen(Vector2 position, bool reverseCameraBorder)
        {
            // Convert the position on the camera to a position on the camera layer.
            Vector2 localCoordinates = position - _Position;

            // The normal mode shrinks the area by the camera border and the reverse mode grows it
            // by that amount.
            float x = Math.Abs(localCoordinates.X) + (reverseCameraBorder ? -_CameraBorder.X : _CameraBorder.X);
            float y = Math.Abs(localCoordinates.Y) + (reverseCameraBorder ? -_CameraBorder.Y : _CameraBorder.Y);

            return (x <= _WorldHalfSize.X && y <= _WorldHalfSize.Y);
        }

        /// <summary>
        /// Gets the local origin of a point on a given layer as if on the camera.
        /// </summary>
        /// <param name="worldPosition">The position in the world to translate.</param>
        /// <param name="layer">The layer the point is on.</param>
        /// <returns>The camera position of a point.</returns>
        public Vector2 GetOnCameraPosition(Vector2 worldPosition, int layer)
        {
            Vector2 cameraPosition = GetScreenPosition(worldPosition, layer, false);

            // Translate the position to an on camera position.
            cameraPosition -= _Bound.Location;
            return cameraPosition;
        }
        #endregion
        //--------------------
        // Private Methods
        //--------------------
        #region Methods

        internal void BeginSprites(BlendState blendState, SamplerState samplerState, ProjectionResolution resolution = ProjectionResolution.Hi)
        {
            bool endBatch = false;
            bool beginBatch = false;

            // Only restart the sprite batch when the render state changes.
            if (_SpriteBatchActive)
            {
                // Only a change of blend, sampler or resolution restarts the batch, so objects
                // that share state are drawn as one batch.
                if (blendState != _LastBlendState || samplerState != _LastSamplerState || resolution != _LastResolution)
                {
                    endBatch = true;
                    beginBatch = true;
                }
            }
            else
            {
                beginBatch = true;
            }

            if (endBatch)
            {
                _SpriteBatch.End();
            }

            if (beginBatch)
            {
                if (resolution == ProjectionResolution.Hi)
                    _SpriteBatch.Begin(SpriteSortMode.Deferred, blendState, samplerState, DepthStencilState.None, _RasterizerState, null, _SpriteHiResProjection);
                else
                    _SpriteBatch.Begin(SpriteSortMode.Deferred, blendState, samplerState, DepthStencilState.None, _RasterizerState, null, _SpriteLoResProjection);

                _SpriteBatchActive = true;
                _LastBlendState = blendState;
                _LastSamplerState = samplerState;
                _LastResolution = resolution;
            }
        }

        internal void EndSprites()
        {
            if (_SpriteBatchActive)
            {
                _SpriteBatch.End();
            }

            // Safe to call repeatedly; only an active batch is ended.
            _SpriteBatchActive = false;
        }

        internal void SetProjection(ProjectionResolution res, Texture2D texture)
        {
            if (res == ProjectionResolution.Hi)
            {
                _HiResProjection.Texture = texture;
                // Texturing is switched off for null, so untextured primitives draw with vertex
                // colour only.
                _HiResProjection.TextureEnabled = texture != null;
                _HiResProjection.CurrentTechnique.Passes[0].Apply();
                return;
            }

            _LoResProjection.Texture = texture;
            _LoResProjection.TextureEnabled = texture != null;
            _LoResProjection.CurrentTechnique.Passes[0].Apply();
        }

        #endregion
    }
    //--------------------
    // Auxiliary Structures
    //--------------------
}
