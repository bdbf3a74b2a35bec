/*
 * Joins the visual world, the physics world, audio, speech and the camera behind one object. Each
 * frame it copies the camera's focus position into the other parts. Objects are added to and
 * removed from the visual and physical worlds together. The physics step starts when UpdateStart
 * signals ThreadStart and is awaited when UpdateSynchronise waits on ThreadFinish, so the work
 * between them runs alongside physics. CreateCamera must run before SetupSpeech, the update
 * methods and camera calls. SetupSpeech must run before Clear or any speech call, because those
 * fields stay null until then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Calranix;
using Calranix.LanviVio;
using RenraLor;
using Calranix.Speech;
using Calranix.Pad;
using AllaLin;
using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
	class RoseWorld
	{
		#region --- Constants ---

		private const int LargeCellSize = 6;
		private const int SmallCellSize = 1;

		/* The size of the mega cells must be larger than the focus area. It will take up to 4 cells when the area covers the boundries of all 4 cells. */
		private const int MegaCellSize = 20;

		private const float MinSpeed = 0.16f;
		internal const float Gravity = 9.81f * 3;
		/// <summary>
		/// The same focus size goes to both the visual and physical worlds, so their focus areas
		/// agree.
		/// </summary>
		private const int FocusW = 20, FocusH = 15;

		/// <summary>
		/// Layer 0 uses Project, while layers 1 and 2 use half and a quarter of it (24 and 12).
		/// These are the ratios held by ProjectNear and ProjectFar.
		/// </summary>
		internal const int Project = 48;
		internal const float ProjectNear = 1f / 2f;
		internal const float ProjectFar = 1f / 4f;
		private const PixelSnap SnapPixels = 0;

		private const int FadeInTime = 500;
		private const int FadeOutTime = 500;

		private const bool ParticlesOn = true;
		private const int LightMapZ = -55;
		private const float AmbientForegroundMultiplier = 2.0f;

		private const int BackgroundParticleZ = LightMapZ;

		private const float FocusBorderX = 5f;
		private const float FocusBorderY = 2f;

		private const float CameraTrackMinSpeed = 2f;
		private const float CameraTrackMaxSpeed = 30f;

		private const float OnScreenBorderX = 3;
		private const float OnScreenBorderY = 1.5f;

		private const float TitleSafeX = 0.8f;
		private const float TitleSafeY = 0.8f;

		private const int Backgrounds = 2;
		private const int Foregrounds = 0;

		/// <summary>
		/// These are the slot indices passed to Speech: Talk and SetSpeechScript choose 1 for
		/// level-specific content and 0 otherwise.
		/// </summary>
		private const int LevelAgnostic = 0;
		private const int LevelSpecific = 1;

		#endregion

		#region --- Properties ---

		private RoseAudioManager _Audio;
		private LanviVioWorld _Visual;
		private PlatformWorld _Physical;
		private Speech _Speech;
		private Camera _Camera;

		public RoseAudioManager Audio { get { return _Audio; } }
		public LanviVioWorld Visual { get { return _Visual; } }
		public Camera Camera { get { return _Camera; } }
		public PlatformWorld Physical { get { return _Physical; } }

		#endregion

		#region --- Methods ---

		internal RoseWorld(GraphicsDevice graphicsDevice)
		{
			_Visual = new LanviVioWorld(graphicsDevice, Backgrounds, 0);
			_Visual.Layer[0].Projection = new Vector2(Project);
			_Visual.Layer[1].Projection = new Vector2(Project / 2);
			_Visual.Layer[2].Projection = new Vector2(Project / 4);
			_Visual.FocusHeight = FocusH;
			_Visual.FocusWidth = FocusW;		
			_Visual.ParticlesOn = ParticlesOn;
			_Visual.LightMapZ = LightMapZ;
			_Visual.SetAmbientLightForeground(AmbientForegroundMultiplier);
			_Visual.BackgroundParticleZ = BackgroundParticleZ;
			
			_Physical = new PlatformWorld(LargeCellSize, SmallCellSize);
			_Physical.MinSpeed = MinSpeed;
			_Physical.FocusHeight = FocusH;
			_Physical.FocusWidth = FocusW;
			// Gravity is 9.81 × 3 ≈ 29.43 along positive y.
			_Physical.Gravity = new Vector2(0, Gravity);			

			_Audio = new RoseAudioManager();
		}

		internal void AddObject(RoseObject obj)
		{
			_Visual.AddObject(obj.Visual);
			_Visual.AddObject(obj.Light);
			_Physical.AddObject(obj.Physical);
		}

		internal void RemoveObject(RoseObject obj)
		{
			_Visual.RemoveObject(obj.Visual);
			_Visual.RemoveObject(obj.Light);
			_Physical.RemoveObject(obj.Physical);

			// When the removed object's visual was the camera's secondary track target, the camera
			// stops tracking it.
			if (obj.Visual == Camera.SecondaryTrackObject)
			{
				Camera.SetSecondaryTrackObject(null, false, false);
			}
		}

		internal void Clear()
		{
			// Requires that both CreateCamera and SetupSpeech have run.
			_Visual.ClearObjects();
			_Visual.ClearFocusAreas();
			_Visual.ClearParticles();
			_Physical.Clear();
			_Speech.Clear();
			_Camera.ClearTrackObjects();
			_Camera.ClearManualLook();
		}

		internal void SetDimensions(Bound dimensions)
		{
			_Visual.SetBound(dimensions, false);
			_Physical.Bound = dimensions;
		}

		/// <summary>
		/// Narrows both the visual bound and the physics bound to the same rectangle.
		/// ClearTempLockArea restores both from the physical Bound that SetDimensions set.
		/// </summary>
		internal void SetTempLockArea(float x, float y, float width, float height)
		{
			Bound bound = new Bound(x, y, width, height);

			_Visual.SetBound(bound, true);
			_Physical.TempLockBound = bound;
		}

		internal void ClearTempLockArea()
		{
			_Visual.SetBound(_Physical.Bound, false);
			_Physical.TempLockBound = _Physical.Bound;
		}

		#region Camera Stuff

		internal void CreateCamera(int width, int height, bool lowQuality, CameraBoundary boundary)
		{
			// A static camera setting read from the game ini before the camera is built.
			Camera.ForceRenderToTexture = GameIni.Settings.ReadBool("display.forcerendertotexture");
			
			_Camera = new Camera(width, height, lowQuality, _Visual);
			_Camera.PixelSnap = SnapPixels;
			_Camera.Boundary = boundary;
			_Camera.FocusBorder = new Vector2(FocusBorderX, FocusBorderY);
			_Camera.CameraBorder = new Vector2(OnScreenBorderX, OnScreenBorderY);
			_Camera.SetSpeedLimits(CameraTrackMinSpeed, CameraTrackMaxSpeed);
			_Camera.SetTitleSafeArea(TitleSafeX, TitleSafeY);

			_Camera.ClsColor = Color.Black;
			_Camera.Color = Color.White;
		}

		internal void AddVisual(LanviVioObject obj)
		{
			_Visual.AddObject(obj);
		}

		internal void RemoveVisual(LanviVioObject obj)
		{
			_Visual.RemoveObject(obj);
		}

		internal void SetCameraTrack(RoseObject trackObject, bool snap)
		{
			_Camera.SetTrackObject(trackObject.Visual, snap);
			// The track point is shifted by half the object's physical height along negative y.
			// For example, a height of 2 gives an offset of (0, -1).
			_Camera.TrackOffset = new Vector2(0, trackObject.Physical.Bound.Height * -0.5f);
		}
	
		internal void SetManualLook(Vector2 manualLook)
		{
			_Camera.SetManualLook(manualLook);
		}

		internal void ClearManualLook()
		{
			_Camera.ClearManualLook();
		}

		internal void SetCameraOffset(float x, float y)
		{
			// Replaces any offset set by SetCameraTrack.
			_Camera.TrackOffset = new Vector2(x, y);
		}

		#endregion

		#region Wrappers

		public void AddTerrain(Terrain terrain)
		{
			_Physical.AddTerrain(terrain);
		}

		public void RemoveTerrain(Terrain terrain)
		{
			_Physical.RemoveTerrain(terrain);
		}

		public void AddPhysical(PlatformObject obj)
		{
			_Physical.AddObject(obj);
		}

		public void RemovePhysical(PlatformObject obj)
		{
			_Physical.RemoveObject(obj);
		}

		#endregion

		#region Speech Code

		internal void SetupSpeech(BubbleDisplay display)
		{
			_Speech = new Speech(display);
			// Uses the camera's size, so CreateCamera must come first.
			display.SetWorldProjection(_Camera.Width, _Camera.Height, Project, Project);
		}

		internal void AssignSpeechPad(CalranixPad pad)
		{
			_Speech.Pad = pad;
		}

		internal SpeechObject Talk(bool levelSpecific, int id, int characterId, SpeechInfo info, Vector2 position)
		{
			if (levelSpecific)
			{
				return _Speech.Talk(LevelSpecific, id, characterId, info, position);
			}
			else
			{
				return _Speech.Talk(LevelAgnostic, id, characterId, info, position);
			}
		}

		internal void SetSpeechSpeed(SpeechInfo speed)
		{
			_Speech.Speed = speed;
		}

		internal void SetSpeechScript(bool levelSpecific, SpeechScript script)
		{
			if (levelSpecific)
			{
				_Speech.SetScript(LevelSpecific, script);
			}
			else
			{
				_Speech.SetScript(LevelAgnostic, script);
			}
		}

		internal void HideSpeech(bool hide)
		{
			_Speech.HideSpeech(hide);
		}

		#endregion

		#region Update/Render

		internal void Update(GameTime time)
		{
			// Focus positions are taken from the camera before physics is stepped, so every part
			// works on the same area this frame.
			_Visual.FocusPosition = _Camera.FocusPosition;
			_Physical.FocusPosition = _Camera.FocusPosition;
			_Speech.FocusPosition = _Camera.FocusPosition;
			
			// ElapsedGameTime.Milliseconds is the millisecond component (0 to 999), not
			// TotalMilliseconds.
			_Audio.Update((int)time.ElapsedGameTime.Milliseconds, _Camera.Position);

			UpdateStart(time);
			// The visual update runs while physics is stepping. UpdateSynchronise then blocks
			// until physics has finished.
			_Visual.Update(time.ElapsedGameTime.Milliseconds);
			UpdateSynchronise();
			
			// Update the focus areas after physics update
			_Physical.UpdateFocusObjectOwners();
			_Speech.Update((float)time.ElapsedGameTime.TotalSeconds);

			// The camera updates last, after physics and visuals have moved this frame.
			_Camera.Update(time.ElapsedGameTime.Milliseconds);
		}

		internal void UpdateAndRender(GameTime time, int x, int y)
		{
			// This path renders before waiting for physics, so drawing overlaps the physics step.
			// It also passes the camera's FocusPosition to audio, where Update passes Position.
			_Physical.FocusPosition = _Camera.FocusPosition;
			UpdateStart(time);
			_Visual.FocusPosition = _Camera.FocusPosition;
			_Speech.FocusPosition = _Camera.FocusPosition;
			_Audio.Update(time.ElapsedGameTime.Milliseconds, _Camera.FocusPosition);
			
			_Visual.Update(time.ElapsedGameTime.Milliseconds);
			_Speech.Update((float)time.ElapsedGameTime.TotalSeconds);
			
			_Camera.Update(time.ElapsedGameTime.Milliseconds);
			_Camera.Render(x, y);
			UpdateSynchronise();
			// Update the focus areas after physics update
			_Physical.UpdateFocusObjectOwners();
		}

		internal void Pause()
		{
			// Stops animation and audio only. Physics is not paused here.
			_Visual.AnimationSpeed = 0;
			_Audio.AudioWorld.Pause();
		}

		internal void Resume()
		{
			_Visual.AnimationSpeed = 1;
			_Audio.AudioWorld.Resume();
		}

		internal void Render(float x, float y)
		{
			_Camera.Render(x, y);
		}
		
		#endregion

		public RoseEngineMetrics GetMetrics()
		{
			return new RoseEngineMetrics()
			{
				CameraWidth = _Camera.Width,
				CameraHeight = _Camera.Height,
				PhysicalItems = _Physical.ObjectCount,
				VisualItems = _Visual.Objects,
				Sounds = _Audio.AudioWorld != null ? _Audio.AudioWorld.Sounds : 0,
				FocusItems = _Physical.FocusObjects,
				CameraPosition = _Camera.FocusPosition,
			};
		}

		#region Physical Threading Code

		private void UpdateStart(GameTime time)
		{
			// The frame time must be set before the signal, so physics reads this frame's value.
			_Physical.UpdateSeconds = (float)time.ElapsedGameTime.TotalSeconds;
			_Physical.ThreadStart.Set();
		}

		private void UpdateSynchronise()
		{
			// Blocks until physics signals ThreadFinish. Both update paths call this once after
			// UpdateStart.
			_Physical.ThreadFinish.WaitOne();
		}

		#endregion

		#endregion
	}
}
