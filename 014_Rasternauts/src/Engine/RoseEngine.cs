/*
 * Runs one game level. It owns the world, the object, effects and script managers and the player,
 * loads a level from its data, and swaps areas and checkpoints. A caller loads shared content once
 * through the static LoadContent, builds an engine, assigns Pad and calls SetPlayer. It then calls
 * LoadLevel followed by LoadCheckpoint, which populates the spawn area. Each UpdateAndRender steps
 * the world, feeds the physics collision and boundary events to their objects, and updates
 * scripts, player, level and objects before settling level ending and player death into _State.
 * Game events raised during a frame are read out with GetNextEventInfo and are discarded at the
 * start of the next frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Calranix.BMaxStream;
using Calranix.Action;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Calranix.Speech;
using Calranix.Log;
namespace Rasternauts.Engine
{
    public class RoseEngine
    {
        #region Constant Variables

        /// <summary>
        /// Prefix for content asset names; the border textures below and the pulsar texture are
        /// built from it.
        /// </summary>
        internal const string GraphicsPath = "Graphics/";
        internal const string ConfigPath = "RoseEngine/Config/";

        #region Level Ending Delay Times

        /// <summary>
        /// Default countdowns in milliseconds before a finished level reports LevelComplete.
        /// CompleteLevel picks one by end method when no delay is given, and UpdateLevelComplete
        /// subtracts each frame's elapsed milliseconds from it.
        /// </summary>
        private const int TargetLevelEndTime = 500;
        private const int DoorLevelEndTime = 0;
        private const int SwitchLevelEndTime = 500;
        private const int ScriptLevelEndTime = 0;

        #endregion

        #region Target Speech Variables

        /// <summary>
        /// Bounds handed to RandomNumber.Int to choose the speech the player gives when reaching
        /// the last target ends the level.
        /// </summary>
        private const int MinTargetSpeech = 0;
        private const int MaxTargetSpeech = 4;

        #endregion

        #endregion

        #region Core Variables

        private RoseWorld _World;
        private RoseLevel _Level;
        /// <summary>
        /// Id of the area currently populated in the world; ClearLevel sets it back to 0.
        /// </summary>
        private int _Area;
        private RoseObjectManager _ObjectManager;
        private RoseEffectsManager _EffectsManager;
        private RosePlayer _Player;
        public RosePad Pad;
        private RoseScriptManager _ScriptManager;
        /// <summary>
        /// Set by LoadCheckpoint and consumed by the next unpaused UpdateAndRender, which reports
        /// Checkpoint for that one frame.
        /// </summary>
        private bool _CheckpointLoaded;
        public bool Paused;
        /// <summary>
        /// Frame result for the caller; UpdateAndRender returns true whenever a frame changes it.
        /// </summary>
        private RoseEngineState _State;
        /// <summary>
        /// Taken from ElapsedGameTime.Milliseconds at the start of every UpdateAndRender, paused or
        /// not, and passed to scripts, player, level, objects and score as their time step.
        /// </summary>
        internal int LastUpdateTime;
        /// <summary>
        /// Raised by UseDoor after an area door move and lowered at the start of each
        /// UpdateAndRender, so the caller sees it between the frame that used the door and the next
        /// one.
        /// </summary>
        private bool _InitiateFadeIn;
        /// <summary>
        /// When true, loading a checkpoint or using an area door leaves the camera track unchanged.
        /// </summary>
        private bool _IgnorePlayer;
        public CharacterColorGroup ColorGroup;
        /// <summary>
        /// True once SetArea has populated an area; ClearLevel lowers it.
        /// </summary>
        private bool _AreaSet;
        /// <summary>
        /// Kept so that SetArea reapplies it to the tilemaps of each area it populates.
        /// </summary>
        private BackgroundDetail _Detail;

        #endregion

        #region Score Variables

        /// <summary>
        /// Zeroed by LoadLevel and by loading checkpoint 0; it only advances while the level is in
        /// progress and the player's State is true.
        /// </summary>
        public RoseScore Score = RoseScore.Zero;
        /// <summary>
        /// Cleared by LoadLevel and ClearLevel; the property hands out this same list, so callers
        /// add to it or read it directly.
        /// </summary>
        private List<int> _CharacterUnlocks = new List<int>(4);

        #endregion

        #region Target Variables

        /// <summary>
        /// Targets still to reach; recounted from the level on each checkpoint load and decremented
        /// by DecreaseTargetCount.
        /// </summary>
        private int _TargetCount;
        /// <summary>
        /// Copy of _TargetsMet taken when a checkpoint is set; reloading a later checkpoint replays
        /// it so those scientists stay reached.
        /// </summary>
        private List<RoseScientist> _TargetsMetLastCheckpoint = new List<RoseScientist>(8);
        private List<RoseScientist> _TargetsMet = new List<RoseScientist>(8);

        #endregion

        #region Level Ending Variables

        /// <summary>
        /// Bit flags tested with &amp; in CompleteLevel and UpdateLevelComplete; several can be
        /// combined.
        /// </summary>
        private LevelEndAction _LevelAction;
        /// <summary>
        /// InProgress while the level runs; any other value routes each frame through
        /// UpdateLevelComplete.
        /// </summary>
        private LevelEndMethod _LevelEndMethod;
        private byte _ExitCode;
        /// <summary>
        /// Countdown in milliseconds once the level ends. It may go negative, and
        /// UpdateLevelComplete relies on that to start the teleport only once.
        /// </summary>
        private int _LevelEndDelayTimer;

        #endregion

        #region Other Variables

        /// <summary>
        /// Static, so every engine shares it; LoadContent creates it, and UnloadContent releases
        /// everything it loaded.
        /// </summary>
        private static ContentManager _Content;

        /// <summary>
        /// Pooled events raised during a frame; each is handed back with Return when it is read or
        /// cleared.
        /// </summary>
        private Queue<RoseEvent> _Events = new Queue<RoseEvent>(10);

        private static Logger _Logger = new Logger("RoseEngine");
        /// <summary>
        /// Recreated on each unpaused frame by GetCollisionMetrics; GetObjectMetrics fills in the
        /// remaining pool counts.
        /// </summary>
        private PoolMetrics _PoolMetrics;

        #endregion

        #region Properties

        #region Level Ending Properties

        public byte ExitCode
        {
            get { return _ExitCode; }
        }

        public int LevelEndDelayTime
        {
            get { return _LevelEndDelayTimer; }
        }

        public LevelEndMethod LevelEndMethod
        {
            get { return _LevelEndMethod; }
        }

        #endregion

        #region Target Properties

        public int Targets
        {
            get { return _TargetCount; }
        }

        #endregion

        #region Character Unlock Properties

        public List<int> CharacterUnlocks
        {
            get { return _CharacterUnlocks; }
        }

        #endregion

        public bool InitiateFadeIn
        {
            get { return _InitiateFadeIn; }
        }

        /// <summary>
        /// Number of events still unread this frame.
        /// </summary>
        public int Events
        {
            get { return _Events.Count; }
        }

        public bool AreaSet
        {
            get { return _AreaSet; }
        }

        #region Internal Properties

        internal RoseObjectManager ObjectManager
        {
            get { return _ObjectManager; }
        }

        internal RoseScriptManager ScriptManager
        {
            get { return _ScriptManager; }
        }

        internal RoseEffectsManager EffectsManager
        {
            get { return _EffectsManager; }
        }

        internal RoseEngineState State
        {
            get { return _State; }
        }

        internal LevelEndAction LevelAction
        {
            get { return _LevelAction; }
        }

        internal RosePlayer Player
        {
            get { return _Player; }
        }

        internal RoseLevel Level
        {
            get { return _Level; }
        }

        internal int Area
        {
            get { return _Area; }
        }

        internal RoseWorld World
        {
            get { return _World; }
        }

        /// <summary>
        /// True until CompleteLevel stores another end method; LoadCheckpoint sets it back.
        /// </summary>
        internal bool InProgress
        {
            get { return (_LevelEndMethod == LevelEndMethod.InProgress); }
        }

        #endregion

        #endregion

        #region RoseEngine

        #region Constructors / Destructors

        /// <summary>
        /// The world is built first because the camera, both managers and the particle setup all
        /// take it or its Visual.
        /// </summary>
        public RoseEngine(GraphicsDevice graphicsDevice, int cameraWidth, int cameraHeight, bool lowQuality, CameraBoundary cameraBoundary)
        {
            _World = new RoseWorld(graphicsDevice);
            _World.CreateCamera(cameraWidth, cameraHeight, lowQuality, cameraBoundary);
            _ObjectManager = new RoseObjectManager(_World);
            _EffectsManager = new RoseEffectsManager(_World);
            RoseParticle.SetupParticles(_World.Visual);
            _ScriptManager = new RoseScriptManager();
        }

        #endregion

        #region Public Methods

        #region Setup and Content Methods

        /// <summary>
        /// Loads shared assets for all engines through a ContentManager rooted at Content, handing
        /// that manager to each type that loads its own assets from it.
        /// </summary>
        public static void LoadContent(Rasternauts game, string backgroundPath)
        {
            _Content = new ContentManager(game.Services, "Content");

            RoseAudioManager.LoadContent(_Content);
            RoseSpawnProfile.LoadContent(_Content);
            RoseWeapon.LoadContent(_Content);
            RoseCharacter.LoadContent(_Content);
            RoseTerrain.LoadContent(_Content);
            RoseTilemap.LoadContent(_Content);
            RoseParticle.LoadContent(_Content);
            RoseObject.LoadContent(_Content);

            // Border textures for the LanviVio world, passed on in this order.
            Texture2D[] borderTextures = {
                _Content.Load<Texture2D>(GraphicsPath + "2D/Neon"),
                _Content.Load<Texture2D>(GraphicsPath + "2D/DirtOutline"),
                _Content.Load<Texture2D>(GraphicsPath + "2D/Raster Mesh Border"),
                _Content.Load<Texture2D>(GraphicsPath + "2D/Raster Crate Border") };
            LanviVioWorld.Initialise(borderTextures);

            RoseBackground.LoadBackgrounds(backgroundPath);
        }

        public static void UnloadContent()
        {
            _Content.Unload();
        }

        /// <summary>
        /// Replaces the player, handing the old one back with Return first. A non-negative index
        /// builds a player driven by Pad and makes the camera follow it. A negative value, for
        /// example -1, builds one with the single-argument constructor and leaves the camera track
        /// alone.
        /// </summary>
        public void SetPlayer(int player)
        {
            if (_Player != null)
            {
                _Player.Return();
            }
            if (player >= 0)
            {
                _Player = new RosePlayer(Pad, player);
                _World.SetCameraTrack(_Player, true);
            }
            else
            {
                _Player = new RosePlayer(0);
            }
        }

        #endregion

        #region Level Manipulation Methods

        /// <summary>
        /// Reads a level from gameLevel.Data and resets per-level state. It returns false when the
        /// stream can't be read or an IOException is caught; other exceptions pass through after
        /// the finally closes the stream. No area is populated here: SetArea does that, directly or
        /// through LoadCheckpoint.
        /// </summary>
        internal bool LoadLevel(GameLevel gameLevel, CharacterColorGroup colorGroup)
        {
            bool success = false;
            BMaxStream stream = null;

            // Unlocks are cleared even when loading fails.
            _CharacterUnlocks.Clear();

            try
            {
                stream = BMaxStream.Read(gameLevel.Data);

                if (stream != null)
                {
                    // The static colour group is set before RoseLevel.Load runs.
                    RoseCharacter.ColorGroup = colorGroup;
                    _Level = RoseLevel.Load(stream);

                    Score = RoseScore.Zero;
                    RoseDifficulty.ResetLowestDifficulty();

                    success = true;

                    _TargetsMet.Clear();
                    _TargetsMetLastCheckpoint.Clear();

                    _LevelEndDelayTimer = 0;
                    GC.Collect();

                    _World.SetSpeechScript(true, gameLevel.Script);
                }
            }
            catch (System.IO.IOException e)
            {
                _Logger.Error(String.Format("Failed to load level: {0}", e));
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }

            return success;
        }

        /// <summary>
        /// Empties the world and managers, drops the level, returns the player and resets the area,
        /// leaving the engine ready for another LoadLevel.
        /// </summary>
        public void ClearLevel()
        {
            _World.Clear();
            _ObjectManager.Clear();
            _ScriptManager.Clear();
            _CharacterUnlocks.Clear();

            if (_Level != null)
            {
                _Level.Clear();
                _Level = null;
            }
            _Area = 0;
            _AreaSet = false;

            if (_Player != null)
            {
                _Player.Return();
                _Player = null;
            }
        }

        /// <summary>
        /// Starts the level ending. Player flags take effect at once, and the method, flags and
        /// exit code are stored for UpdateLevelComplete and the ExitCode property. A delayTime
        /// below zero, as with the default -1, takes the method's default (Door 0, Switch 500 ms),
        /// while 0 or more is used as given.
        /// </summary>
        public void CompleteLevel(LevelEndMethod method, LevelEndAction action, byte exitCode, int delayTime = -1)
        {
            if (_Player != null)
            {
                if ((action & LevelEndAction.PlayerStop) != 0)
                {
                    _Player.StopPlayer();
                }
                if ((action & LevelEndAction.PlayerOff) != 0)
                {
                    _Player.SetState(false);
                }
                if ((action & LevelEndAction.PlayerTargetTalk) != 0)
                {
                    _Player.Talk(this, false, RandomNumber.Int(MinTargetSpeech, MaxTargetSpeech), false);
                }
            }
            _LevelAction = action;
            _LevelEndMethod = method;
            _ExitCode = exitCode;

            if (delayTime <= -1)
            {
                switch (method)
                {
                    case LevelEndMethod.Door:
                        _LevelEndDelayTimer = DoorLevelEndTime;
                        break;
                    case LevelEndMethod.Script:
                        _LevelEndDelayTimer = ScriptLevelEndTime;
                        break;
                    case LevelEndMethod.Switch:
                        _LevelEndDelayTimer = SwitchLevelEndTime;
                        break;
                    case LevelEndMethod.Targets:
                        _LevelEndDelayTimer = TargetLevelEndTime;
                        break;
                    default:
                        _LevelEndDelayTimer = 0;
                        break;
                }
            }
            else
            {
                _LevelEndDelayTimer = delayTime;
            }
        }

        #endregion

        #region Area and Checkpoint Methods

        /// <summary>
        /// Hands Pad to the level's control tilemaps; does nothing before a level is loaded.
        /// </summary>
        public void UpdateControlTilemaps()
        {
            if (_Level != null)
            {
                _Level.UpdateControlTilemaps(Pad);
            }
        }

        /// <summary>
        /// Rebuilds the world for one area of the loaded level, so _Level must be set. An unknown
        /// id returns false and leaves the current area untouched.
        /// </summary>
        internal bool SetArea(int areaID)
        {
            bool success = false;
            RoseArea area = _Level.GetArea(areaID);

            if (area != null)
            {

                _Area = areaID;
                success = true;

                // Everything from the previous area is cleared before the new bounds, camera
                // limits, light and objects are applied.
                _World.Clear();
                _ObjectManager.Clear();
                _ScriptManager.Clear();

                _World.SetDimensions(area.Bound);
                _World.Camera.Boundary = area.CameraBoundary;

                _World.Visual.SetAmbientLightColor(area.AmbientLight);

                area.PopulateEngine(_ObjectManager);

                _ObjectManager.UpdateTilemapDetail(_Detail);

                // The world was cleared above, so the player is added again to be present in the
                // new area.
                if (_Player != null)
                {
                    _World.AddObject(_Player);
                }

                _AreaSet = true;
            }

            return success;
        }

        /// <summary>
        /// Null when the area id is unknown.
        /// </summary>
        internal RoseLiquid GetLiquid(int areaId, int terrainId, int liquidId)
        {
            RoseArea area = _Level.GetArea(areaId);
            return (area != null) ? area.GetLiquid(terrainId, liquidId) : null;
        }

        /// <summary>
        /// Marks a checkpoint as current. On success, the scientists reached so far are copied as
        /// the restore set for later reloads, and the checkpoint's SetScript is queued.
        /// </summary>
        internal bool SetCurrentCheckpoint(int checkpoint)
        {
            bool success = _Level.SetCurrentCheckpoint(checkpoint);

            if (success)
            {
                _TargetsMetLastCheckpoint.Clear();
                foreach (RoseScientist target in _TargetsMet)
                {
                    _TargetsMetLastCheckpoint.Add(target);
                }

                RoseCheckpoint c = _Level.GetCheckpoint(checkpoint);
                if (c != null)
                {
                    AddScript(c.SetScript);
                }
            }

            return success;
        }

        /// <summary>
        /// Reloads the current checkpoint with a full reset.
        /// </summary>
        internal bool LoadCheckpoint()
        {
            return LoadCheckpoint(_Level.CurrentCheckpoint, true);
        }

        /// <summary>
        /// Restores play from checkpoint id, returning false if it doesn't exist. Id 0 counts as
        /// the level start, so the score and the restore set are emptied. With reset false, the
        /// player and level keep their state and only position, area, targets and scripts are
        /// redone.
        /// </summary>
        internal bool LoadCheckpoint(int id, bool reset = true)
        {
            bool success = false;

            RoseCheckpoint c = _Level.GetCheckpoint(id);
            if (c != null)
            {
                success = true;

                if (id == 0)
                {
                    Score = RoseScore.Zero;
                }

                RoseArea area = _Level.GetArea(c.SpawnArea);

                if (_Player != null)
                {
                    if (reset)
                    {
                        _Player.Reset();
                    }

                    if (area != null)
                    {
                        // If the checkpoint's spawn object isn't a spawn point, the spawn point of
                        // checkpoint 0 is used instead.
                        RoseSpawnPoint spawn = area.GetObject(c.SpawnPoint) as RoseSpawnPoint;
                        if (spawn == null)
                        {
                            RoseCheckpoint cp = _Level.GetCheckpoint(0);
                            if (cp != null)
                            {
                                RoseArea a = _Level.GetArea(cp.SpawnArea);
                                spawn = a.GetObject(cp.SpawnPoint) as RoseSpawnPoint;
                            }
                        }
                        _Player.SetPosition(spawn.Position);
                        _Player.Orientation = spawn.Orientation;

                    }
                    _Player.SetHidden(c.HidePlayer);
                }

                // The level reset runs before SetArea, so the population below follows the reset.
                if (reset)
                {
                    _Level.Reset();
                }
                SetArea(c.SpawnArea);
                if (!_IgnorePlayer && _Player != null)
                {
                    _World.SetCameraTrack(_Player, true);
                }

                // Targets from the last checkpoint's copy are switched off and counted as met
                // again; targets reached after that checkpoint are forgotten.
                _TargetsMet.Clear();
                if (id == 0)
                {
                    _TargetsMetLastCheckpoint.Clear();
                }
                else
                {
                    foreach (RoseScientist target in _TargetsMetLastCheckpoint)
                    {
                        target.Active = false;
                        _TargetsMet.Add(target);
                    }
                }

                // The count is taken after the restored targets were deactivated.
                _TargetCount = _Level.CountTargets();

                // Static counters shared by all instances of these types start over for the
                // reload.
                RoseAsteroid.ResetTokenCounter();
                RoseVectornaut.ResetStatic();
                RoseGeometry.ResetTokenCounter();

                _LevelAction = LevelEndAction.None;
                _LevelEndMethod = LevelEndMethod.InProgress;

                // Makes the next unpaused frame report Checkpoint.
                _CheckpointLoaded = true;

                // Any scripts left running are dropped; then speech is shown again and only the
                // checkpoint's ReloadScript is queued.
                _ScriptManager.Clear();
                _World.HideSpeech(false);
                AddScript(c.ReloadScript);
            }

            return success;
        }

        /// <summary>
        /// False when no level is loaded.
        /// </summary>
        public bool HasCheckpoint(int checkpoint)
        {
            return _Level != null && _Level.HasCheckpoint(checkpoint);
        }

        #endregion

        #region Misc. Methods

        /// <summary>
        /// Area doors move the player to the door TargetDoor in area DoorInfo, repopulating only
        /// when that area differs from the current one. Any other door type ends the level with
        /// DoorInfo as the exit code and the Door delay. The used door's EnterScript is queued in
        /// both cases, after the destination's ExitScript.
        /// </summary>
        internal void UseDoor(RoseDoor door)
        {
            if (door.Type == RoseDoor.DoorType.Area)
            {
                RoseArea area = Level.GetArea(door.DoorInfo);
                if (area != null)
                {
                    RoseObject target = area.GetObject(door.TargetDoor);
                    if (target is RoseDoor)
                    {
                        RoseDoor toDoor = (RoseDoor)target;
                        if (toDoor != null)
                        {
                            if (_Area != door.DoorInfo)
                            {
                                SetArea(door.DoorInfo);
                            }

                            _Player.SetPosition(toDoor.Position);
                            _Player.Orientation = toDoor.Orientation;
                            if (!_IgnorePlayer && _Player != null)
                            {
                                _World.SetCameraTrack(_Player, true);
                            }

                            AddScript(toDoor.ExitScript);

                            // Tells the caller to fade in after the move.
                            _InitiateFadeIn = true;
                        }
                    }
                }
            }
            else
            {
                CompleteLevel(LevelEndMethod.Door, (LevelEndAction.PlayerStop | LevelEndAction.DestroyEnemies), door.DoorInfo);
            }
            AddScript(door.EnterScript);
        }

        /// <summary>
        /// Looks the script up by id in the loaded level and queues it with the script manager.
        /// </summary>
        internal void AddScript(int id)
        {
            RoseScript script = _Level.GetScript(id);
            _ScriptManager.Add(script);
        }

        /// <summary>
        /// Cancels the level's script object directly rather than through the script manager.
        /// </summary>
        internal void CancelScript(int id)
        {
            RoseScript script = _Level.GetScript(id);
            script.Cancel();
        }

        #endregion

        #region Update and Render Methods

        /// <summary>
        /// Runs one frame and returns true when _State differs from the previous frame. Events and
        /// the fade flag are cleared first even when paused; a paused frame updates nothing and
        /// returns false. After a checkpoint load, the first frame reports Checkpoint and the next
        /// reports Running, so both return true.
        /// </summary>
        internal bool UpdateAndRender(GameTime time, int x, int y)
        {
            _InitiateFadeIn = false;
            ClearEvents();

            RoseEngineState prevState = _State;

            LastUpdateTime = time.ElapsedGameTime.Milliseconds;

            if (!Paused)
            {
                if (_CheckpointLoaded)
                {
                    _CheckpointLoaded = false;
                    _State = RoseEngineState.Checkpoint;
                }
                else
                {
                    _State = RoseEngineState.Running;
                }

                _World.UpdateAndRender(time, x, y);
                // Pool counts are sampled before the queued collision and boundary events are
                // drained and returned.
                GetCollisionMetrics();
                UpdateCollisions();
                UpdateBoundaryEvents();

                // Order after physics: scripts, player, level, objects, then level ending or
                // score, then health.
                _ScriptManager.Update(LastUpdateTime, this);

                if (_Player != null)
                {
                    _Player.UpdatePlayer(LastUpdateTime, this);
                }
                _Level.Update(LastUpdateTime, this);

                _ObjectManager.Update(LastUpdateTime, this);

                // Once ending starts, the countdown replaces score updates.
                if (_LevelEndMethod != LevelEndMethod.InProgress)
                {
                    UpdateLevelComplete(time);
                }
                else if (Player.State)
                {
                    Score.Update(LastUpdateTime);
                }
                // Health is checked last, so PlayerDead replaces Running, Checkpoint or
                // LevelComplete set earlier in the same frame.
                ManageHealth(LastUpdateTime);
            }

            return !(prevState == _State);
        }

        /// <summary>
        /// Counts the ending delay down only while the player isn't speaking. The frame that takes
        /// the timer to zero or below starts the teleport, if flagged; later frames see a negative
        /// timer and skip it. Example: Targets with 500 ms and 16 ms frames teleports on the 32nd
        /// frame, and the state becomes LevelComplete once IsTeleporting is false. A delay of 0 can
        /// complete on the first frame even during speech.
        /// </summary>
        private void UpdateLevelComplete(GameTime time)
        {
            if (!_Player.Speaking)
            {
                _World.HideSpeech(true);

                if (_LevelEndDelayTimer >= 0)
                {
                    _LevelEndDelayTimer -= time.ElapsedGameTime.Milliseconds;
                    if (_LevelEndDelayTimer <= 0)
                    {
                        if (_Player != null && (_LevelAction & LevelEndAction.PlayerTeleport) != 0)
                        {
                            _Player.Teleport(this, false);
                        }
                    }
                }
            }
            if (_LevelEndDelayTimer <= 0 && !_Player.IsTeleporting)
            {
                _State = RoseEngineState.LevelComplete;
            }
            // Enemies are destroyed on every frame of the ending while the flag is set.
            if ((_LevelAction & LevelEndAction.DestroyEnemies) != 0)
            {
                _ObjectManager.DestroyAllEnemies(this);
            }
        }

        /// <summary>
        /// Drains the physics collision queue, dispatching by the owner's type, and returns each
        /// event to its pool whether or not anything handled it.
        /// </summary>
        internal void UpdateCollisions()
        {
            while (_World.Physical.CollisionEvents > 0)
            {
                CollisionEvent col = _World.Physical.NextCollisionEvent();
                RoseObject obj = col.Object.Owner.Target as RoseObject;
                if (obj != null)
                {
                    // Both objects are told: first the event's own object, then the other.
                    if (col is ObjectCollisionEvent)
                    {
                        RoseObject oth = ((ObjectCollisionEvent)col).SecondObject.Owner.Target as RoseObject;
                        if (oth != null)
                        {
                            obj.UpdateObjectCollision(oth, (ObjectCollisionEvent)col, this);
                            oth.UpdateObjectCollision(obj, (ObjectCollisionEvent)col, this);
                        }
                        else
                        {
                            // When the far side is a boss part, only the part gets the event; the
                            // first object is not told.
                            RoseBossPart bodyObj = ((ObjectCollisionEvent)col).SecondObject.Owner.Target as RoseBossPart;
                            if (bodyObj != null)
                            {
                                bodyObj.UpdateObjectCollision(obj, (ObjectCollisionEvent)col, this);
                            }
                        }
                    }
                    else if (col is TerrainCollisionEvent)
                    {
                        obj.UpdateTerrainCollision((TerrainCollisionEvent)col, this);
                    }
                    else if (col is LiquidCollisionEvent)
                    {
                        LiquidCollisionEvent lCol = col as LiquidCollisionEvent;
                        obj.UpdateLiquidCollision(lCol, this);

                        // Splashes only when the surface is crossed. The colour comes from the
                        // liquid and is remembered on the object; with no liquid, the remembered
                        // colour is used and damage stays None.
                        if (lCol.BrokeSurface)
                        {
                            LiquidDamage damage = LiquidDamage.None;
                            Color colColor;
                            if (lCol.Liquid != null)
                            {
                                colColor = RoseTerrain.GetTerrainVectorColor(lCol.Liquid);
                                obj.LiquidColour = colColor;
                                damage = lCol.Liquid.Damage;
                            }
                            else
                            {
                                colColor = obj.LiquidColour;
                            }

                            // Only a crossing back to no submersion is treated as leaving the liquid.
                            bool exit = lCol.Submersion == LiquidSubmersion.None;
                            EffectsManager.CreateSplash(lCol.Surface, colColor, true, obj.Physical.Z, exit, damage);
                        }
                    }
                }
                else
                {
                    // When the owner isn't a RoseObject, boss parts take object and terrain
                    // events, and liquid events for them are dropped.
                    RoseBossPart part = col.Object.Owner.Target as RoseBossPart;
                    if (part != null)
                    {
                        if (col is ObjectCollisionEvent)
                        {
                            RoseObject otherObj = ((ObjectCollisionEvent)col).SecondObject.Owner.Target as RoseObject;
                            
                            if (otherObj != null)
                            {
                                part.UpdateObjectCollision(otherObj, (ObjectCollisionEvent)col, this);
                            }
                        }
                        else if (col is TerrainCollisionEvent)
                        {
                            part.UpdateTerrainCollision((TerrainCollisionEvent)col, this);
                        }
                    }
                }
               col.Return();
            }
        }

        /// <summary>
        /// Drains boundary events the same way as UpdateCollisions; only RoseObject owners are
        /// notified.
        /// </summary>
        internal void UpdateBoundaryEvents()
        {
            while (_World.Physical.BoundaryEvents > 0)
            {
                BoundaryEvent col = _World.Physical.NextBoundaryEvent();
                RoseObject obj = col.Object.Owner.Target as RoseObject;
                if (obj != null)
                {
                    obj.UpdateBoundary(col, this);
                }
                col.Return();
            }
        }

        /// <summary>
        /// Draws the world at the given offset without updating anything.
        /// </summary>
        public void Render(float x, float y)
        {
            _World.Render(x, y);
        }

        /// <summary>
        /// Sets PlayerDead when the player has died; with no player, the state is left alone.
        /// </summary>
        internal void ManageHealth(int time)
        {
            if (_Player != null)
            {
                if (_Player.Health.IsDead)
                {
                    _State = RoseEngineState.PlayerDead;
                }
            }
        }

        #endregion

        #region Target Methods

        /// <summary>
        /// Counts a reached scientist when the level uses targets and records it for the next
        /// checkpoint copy. Example: with 3 targets, the third call reaches 0 and ends the level by
        /// Targets with teleport, enemy destruction and talk, exit code 0 and the default 500 ms
        /// delay.
        /// </summary>
        internal void DecreaseTargetCount(RoseScientist target)
        {
            if (_Level.UseTargets)
            {
                _TargetCount--;
                _TargetsMet.Add(target);
                if (_TargetCount <= 0)
                {
                    CompleteLevel(LevelEndMethod.Targets, (LevelEndAction.PlayerTeleport | LevelEndAction.DestroyEnemies | LevelEndAction.PlayerTargetTalk), 0);
                }
            }
        }

        #endregion

        #region Metric Methods

        public RoseEngineMetrics GetEngineMetrics()
        {
            return World.GetMetrics();
        }

        /// <summary>
        /// Adds object pool counts to the metrics started by the last unpaused frame's
        /// GetCollisionMetrics and returns them.
        /// </summary>
        public PoolMetrics GetObjectMetrics()
        {
            _PoolMetrics.Projectiles    = RoseProjectile.GetPoolMetrics();
            _PoolMetrics.Geoms          = RoseGeometry.GetPoolMetrics();
            _PoolMetrics.Asteroids      = RoseAsteroid.GetPoolMetrics();
            _PoolMetrics.Tanks          = RoseTank.GetPoolMetrics();
            _PoolMetrics.Tokens         = RoseToken.GetPoolMetrics();
            _PoolMetrics.Items          = RoseItem.GetPoolMetrics();
            _PoolMetrics.Actions        = ActionInstance.GetPoolMetrics();
            _PoolMetrics.Vectornauts    = RoseVectornaut.GetPoolMetrics();
            _PoolMetrics.Emitters       = Emitter.GetPoolMetrics();
            _PoolMetrics.Sounds         = Calranix.Audio.AudioSound.GetPoolMetrics();
            _PoolMetrics.GridCells      = PlatformWorld.GetCellPoolMetrics();
            _PoolMetrics.Speeches       = SpeechObject.GetPoolMetrics();

            return _PoolMetrics;
        }

        /// <summary>
        /// Starts a fresh metrics value each frame, holding the collision and event pool counts.
        /// </summary>
        private void GetCollisionMetrics()
        {
            _PoolMetrics = new PoolMetrics();
            
            _PoolMetrics.Boundaries         = BoundaryEvent.GetPoolMetrics();
            _PoolMetrics.LiquidCollisions   = LiquidCollisionEvent.GetPoolMetrics();
            _PoolMetrics.ObjectCollisions   = ObjectCollisionEvent.GetPoolMetrics();
            _PoolMetrics.TerrainCollisions  = TerrainCollisionEvent.GetPoolMetrics();
            _PoolMetrics.RoseEvents         = RoseEvent.GetPoolMetrics();
        }

        #endregion

        /// <summary>
        /// The int is cast straight to BackgroundDetail; it is stored for later areas and applied
        /// to the current tilemaps now.
        /// </summary>
        public void SetBackgroundDetail(int detail)
        {
            _Detail = (BackgroundDetail) detail;
            _ObjectManager.UpdateTilemapDetail(_Detail);
        }

        /// <summary>
        /// Does nothing when GetArea or GetObject returns null.
        /// </summary>
        public void SetObjectState(int areaIndex, int objIndex, bool state)
        {
            RoseArea area = _Level.GetArea(areaIndex);
            if (area != null)
            {
                RoseObject obj = area.GetObject(objIndex);
                if (obj != null)
                {
                    obj.SetState(state);
                }
            }
        }

        /// <summary>
        /// Looks the object up in the current area; returns null if the area lookup fails.
        /// </summary>
        internal RoseObject GetAreaObject(int objIndex)
        {
            RoseArea area = _Level.GetArea(_Area);
            
            return (area != null) ? area.GetObject(objIndex) : null;
        }

        /// <summary>
        /// Takes a pooled event; if RoseEvent.Get returns null, the event is dropped.
        /// </summary>
        internal void AddEvent(RoseEventId id, int var1 = 0, int var2 = 0)
        {
            RoseEvent e = RoseEvent.Get(id, var1, var2);

            if (e != null)
            {
                _Events.Enqueue(e);
            }
        }

        /// <summary>
        /// Returns every unread event to the pool. This runs at the start of each frame, so events
        /// last until the next UpdateAndRender.
        /// </summary>
        internal void ClearEvents()
        {
            while (_Events.Count > 0)
            {
                RoseEvent e = _Events.Dequeue();
                e.Return();
            }
        }

        /// <summary>
        /// Reads and recycles the oldest event. Callers loop until id comes back None, which also
        /// sets both values to 0.
        /// </summary>
        public void GetNextEventInfo(out RoseEventId id, out int var1, out int var2)
        {
            if (_Events.Count > 0)
            {
                RoseEvent e = _Events.Dequeue();
                id = e.Id;
                var1 = e.Var1;
                var2 = e.Var2;
                e.Return();
            }
            else
            {
                id = RoseEventId.None;
                var1 = var2 = 0;
            }
        }

        #endregion
        #endregion
    }
}
