/*
 * A scientist character that is either a captive waiting to be rescued or a freed worker walking
 * between two stations. Load reads its state from a level stream, in this order: freed flag,
 * working flag, two station x positions. Load stores the working state as the default that Reset
 * restores. Each update, UpdateAI either keeps a captive facing the player and starts a Teleport
 * action from time to time, or moves a worker between stations with a randomised work timer at
 * each one. Touching the player also starts Teleport. UpdateAction passes each stage of that
 * action to ActionTeleport, which marks the scientist saved, jumps, and teleports. TeleportOut
 * then deactivates the scientist, runs its defeated script and, for a scientist placed as a
 * captive, drops tokens.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Calranix;
using Calranix.Action;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Rasternauts.Engine {
    internal class RoseScientist : RoseBiped {
        // Character Attributes
        //
        private const float CharTopSpeed = 3.0f;
        private const float CharSprintSpeed = 7.0f;
        private const float CharAcceleration = 8.0f;
        private const float CharJumpHeight = 2.0f;
        private const float CharChargeSpeed = 5.0f;
        /// <summary>
        /// The number of tokens TeleportOut drops for a scientist that started as a captive.
        /// </summary>
        private const int FreedTokens = 5;
        private const float ReelSpeed = 5.0f;
        private const float ReelJumpVelocity = -8.0f;
        private const int TeleportTime = 250;

        // Character Appearance
        //
        private const int BlackSkin = 40;
        private const int FemaleGender = 20;
        /// <summary>
        /// Used as the scale of the light sprite, which sets the size of the lit area.
        /// </summary>
        private const float VisibleRadius = 2.0f;
        /// <summary>
        /// The vertical offset used for LightOffset.
        /// </summary>
        private const float VisibilityOffset = -1.0f;

        // Shared character data
        //
        private static AnimTexture _Texture;
        /// <summary>
        /// Filled in CreateActions with the names dictionary of AttackType.
        /// </summary>
        private static Dictionary<string, int> _ActionNames;

        // Variables Required For Script Functions
        internal bool Freed;
        /// <summary>
        /// The freed state given at construction. Reset restores Freed from it, and TeleportOut
        /// drops tokens only when it is false.
        /// </summary>
        private bool _DefaultFreed;

        /// <summary>
        /// True while the scientist moves between stations under UpdateAI. UpdateAI checks it only
        /// when Freed is true.
        /// </summary>
        private bool _Working;
        /// <summary>
        /// The working state taken from the level. Reset restores _Working from it.
        /// </summary>
        private bool _DefaultWorking;
        /// <summary>
        /// Counts down by the update time. Above zero, the scientist is working at the current
        /// station. At zero or below, it is walking towards that station.
        /// </summary>
        private int _WorkTimer;
        /// <summary>
        /// The x positions of the two work stations. SetWorkingStations replaces this array with
        /// the array it is given.
        /// </summary>
        private float[] _Stations = new float[2];
        /// <summary>
        /// Copies of the level's station positions, which Reset writes back into _Stations.
        /// </summary>
        private float[] _DefaultStations = new float[2];
        /// <summary>
        /// The index (0 or 1) of the station currently being worked at or walked to.
        /// </summary>
        private int _Station;

        // Captive AI
        //
        private int _CaptiveTimer;

        // Rescue Stuff
        //
        private bool _Saved;

        /// <summary>
        /// Sets movement characteristics, visuals, light and physics flags for one scientist.
        /// Working state is not set here; Load sets it afterwards through SetWorkingStations.
        /// </summary>
        public RoseScientist/*Member Function*/(bool freed, byte subType) {
            // Set Primary Attributes
            SetCharacteristics(true, CharTopSpeed, CharSprintSpeed, CharAcceleration, CharJumpHeight);
            // _SubType must be set before CalculateTorsoOffset runs, because that method switches
            // on it.
            _SubType = subType;
            CalculateTorsoOffset();
            //
            // Platform Object
            var platform = this.Physical as AdvancedPlatformObject;
            //
            // Visual
            var visual = new CompositeSprite(_Texture, BlendState.AlphaBlend, SamplerState.PointClamp);
            // The sprite is drawn at three times its size and snapped to whole pixels.
            visual.SetScale(new Vector2(3.0f));
            this.Visual = visual;
            this.Visual.ForcePixelSnap = true;
            //
            // Light
            this.Light = RoseLight.CreateLight(RoseLight.LightGraphics.Raster, RoseLight.LightType.Point, RoseLight.LightSize.Small);
            ((Sprite)this.Light).Scale = new Vector2(VisibleRadius);
            this.Light.Mode = LanviVioObject.RenderMode.Light;
            // A mid-grey, half-alpha point light.
            this.Light.Color = new Color(128, 128, 128, 128);
            this.LightOffset = new Vector2(0.0f, VisibilityOffset);
            //
            // Boundary
            platform.WorldBoundary = PlatformBoundary.Horizontal;
            // The platform can both carry other objects and be carried by them. It collides with
            // terrain and reports its collisions.
            platform.CarrierSupport = CarrierSupport.Carrier | CarrierSupport.Carried;
            platform.CollisionSupport = CollisionSupport.Terrain | CollisionSupport.Report;

            // Variables Required For Script Functions
            Freed = _DefaultFreed = freed;

            // Character Collision
            // We don't want them to get knocked around
            this.IgnoreProjectiles = true;

            // Captive AI
            if (!Freed) {
                // A captive starts with CaptiveAttentionTime shifted by a random amount with
                // bounds of ±CaptiveRandomElement, so several captives do not all react on the
                // same update.
                _CaptiveTimer = CaptiveAttentionTime + RandomNumber.Int(-CaptiveRandomElement, CaptiveRandomElement);
            }

            // UI
            SetBubble(false);

            // Set Z Order
            SetZ(-28);
        }

        /// <summary>
        /// Picks a torso offset from the subtype: 20, 40 or 60 for the listed subtypes. Any other
        /// subtype keeps the value _TorsoOffset already holds.
        /// </summary>
        private void CalculateTorsoOffset() {
            switch (_SubType) {
            case 3:
            case 4:
            case 7:
            case 19:
            case 29:
            case 30:
            case 31:
            case 32:
            case 42:
                _TorsoOffset = 20;
                break;
            case 6:
            case 10:
            case 26:
            case 36:
            case 39:
                _TorsoOffset = 40;
                break;
            case 22:
            case 33:
                _TorsoOffset = 60;
                break;
            }
        }

        /// <summary>
        /// The base initialisation runs first, and then the scientist starts in a Stand action.
        /// </summary>
        public override void Initialise/*Member Function*/() {
            //
            // Start the character with some idle action
            base.Initialise();
            SetAction((int)RoseLand.ActionType.Stand, 0.0, false);
        }

        // Loading Function
        internal static void LoadContent/*Member Function*/(ContentManager content) {
            //
            // Load all data for characters of this type
            // The animation data
            _Texture = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/scientist.anim"),
                                        content.Load<Texture2D>("Graphics/Characters/Rasternauts/Scientist"));

            // Create character specific character actions
            CreateActions();
        }

        #region Actions
        // Store the character actions
        private static Dictionary<int, ActionSequence> _Actions = new Dictionary<int, ActionSequence>();

        /// <summary>
        /// UpdateAction casts every action ID to this enum. The Teleport value must therefore
        /// differ from any shared action ID that should not run ActionTeleport.
        /// </summary>
        protected enum ScientistAction : int {
            Teleport = 200
        }

        /// <summary>
        /// Looks up the scientist's own actions first, such as Teleport. If the ID is not there, it
        /// falls back to the generic actions from the base class.
        /// </summary>
        internal override ActionSequence GetAction/*Member Function*/(int actionID) {
            ActionSequence action;
            //
            // Try get this characters action
            _Actions.TryGetValue(actionID, out action);
            if (action == null) {
                // Otherwise get any generic action
                action = base.GetAction(actionID);
            }

            return action;
        }

        #endregion

        /// <summary>
        /// The dictionary is static and Dictionary.Add throws on a duplicate key, so it is cleared
        /// first. That lets LoadContent run more than once.
        /// </summary>
        private static void CreateActions() {
            // Remove any potentially stale actions
            _Actions.Clear();
            //
            // Add character action sequences
            _Actions.Add((int)ScientistAction.Teleport, new ActionSequence((int)ScientistAction.Teleport, ActionMode.Timed, ActionState.BeforeEnd, CharHitFlashTime, 300));
            //
            // Create a character friendly dictionary of action names
            _ActionNames = EnumExtension.GetNamesDictionary<AttackType>();
        }

        /// <summary>
        /// Handles the Work script instruction and passes every other instruction to the base
        /// class. With vars[0] &gt; 0 it sets up working between stations vars[1] and vars[2].
        /// Otherwise it stops working and faces the angle vars[1], given in degrees.
        /// </summary>
        internal override bool ExecuteScriptInstruction/*Member Function*/(int actionID, float[] vars, ref bool blocking) {
            bool handled = true;

            switch ((RoseLand.ActionType)actionID) {
            case RoseLand.ActionType.Work:
                if (vars[0] > 0) {
                    // Work at multiple stations
                    SetWorkingStations(true, new float[2] { vars[1], vars[2] });
                } else {
                    _Working = false;

                    // Stop and face in direction
                    Angle angle = Angle.FromDegrees(vars[1]);
                    Angle reverse = angle;
                    reverse.Reverse();
                    // Orientation is set to the reverse of the given angle, and the Stand action
                    // below is given the angle itself.
                    Orientation = reverse;

                    // Idle
                    SetAction((int)RoseLand.ActionType.Stand, angle, true);
                }
                break;
            default:
                handled = base.ExecuteScriptInstruction(actionID, vars, ref blocking);
                break;
            }
            // Returns true for Work. For other instructions it returns whatever the base class
            // returned.
            return handled;
        }

        /// <summary>
        /// setDefault is true only from Load, so only level data becomes the state that Reset
        /// restores. Script calls change the current state alone.
        /// </summary>
        private void SetWorkingStations(bool working, float[] stations, bool setDefault = false) {
            // Continously work
            _Stations = stations;
            // The default working flag is only set when setDefault is true.
            _Working = working;
            if (setDefault) {
                _DefaultWorking = working;
                _DefaultStations[0] = stations[0];
                _DefaultStations[1] = stations[1];
            }

            // Find the first work station
            if (_Working) {
                // Uses exact float equality against the current x. With stations {4, 9} and
                // Position.X = 9, _Station becomes 1 and the work timer starts. If neither station
                // matches, _Station and _WorkTimer keep their old values, and UpdateAI walks the
                // scientist towards _Stations[_Station].
                if (_Stations[0] == this.Position.X) {
                    _Station = 0;
                    _WorkTimer = WorkTime + RandomNumber.Int(-WorkTimeAdjustment, WorkTimeAdjustment);
                } else if (_Stations[1] == this.Position.X) {
                    _Station = 1;
                    _WorkTimer = WorkTime + RandomNumber.Int(-WorkTimeAdjustment, WorkTimeAdjustment);
                }
            }
        }

        #region Update
        /// <summary>
        /// Each stay at a station lasts WorkTime shifted by a random amount with bounds of
        /// ±WorkTimeAdjustment.
        /// </summary>
        private const int WorkTime = 4000;
        private const int WorkTimeAdjustment = 1500;

        /// <summary>
        /// Base indices for head animations. The subtype is added to them, so each subtype has its
        /// own head frame.
        /// </summary>
        private const int HeadWorkAnim = 451;
        private const int HeadForwardAnim = 401;

        /// Captive AI
        //
        private const int CaptiveAttentionTime = 3000;
        private const int CaptiveRandomElement = 1500;
        private const int CaptiveShoutTime = 6000;

        // How far away does the player have to be for the character to notice them
        private const float PlayerMinRange = 2.0f;
        /// <summary>
        /// A captive turns to face the player only when the player is at least PlayerMinRange away.
        /// The attention timer counts down only while the player is at least PlayerAttentionRange
        /// away.
        /// </summary>
        private const float PlayerAttentionRange = 5.0f;

        /// <summary>
        /// A captive that can be interrupted turns towards the player, and while the player is far
        /// away it counts down to a Teleport. A freed worker alternates between working and walking
        /// to the next station. The base AI runs afterwards in every case.
        /// </summary>
        protected override void UpdateAI/*Member Function*/(int time, RoseEngine engine) {
            if (!Freed) {
                // Keep face the player
                if (_Action.CanInterrupt) {
                    //
                    // Find the player horizontal position
                    float playerX = engine.Player.Physical.Bound.Centre.X;
                    //
                    // Get the distance from the player for interactivity
                    float playerDist = Math.Abs(playerX - this.Position.X);
                    //
                    // Is this character already in a bubble?
                    if (_InBubble) {
                        //
                        // Face the player
                        if (_Orientation.FacesLeft() && playerX > this.Position.X) {
                            // In a bubble, the scientist turns with BubbleTurn instead of Stand.
                            SetAction((int)RoseLand.ActionType.BubbleTurn, Angle.Right, false);
                        } else if (_Orientation.FacesRight() && playerX < this.Position.X) {
                            SetAction((int)RoseLand.ActionType.BubbleTurn, Angle.Left, false);
                        }
                    } else if (Visual.Visible) {
                        // Set when a Teleport starts on this update, so the facing check below
                        // does not replace it with a Stand action.
                        bool teleport = false;
                        bool onFloor = (this.Physical as AdvancedPlatformObject).PlatformMode == PlatformMode.Floor;
                        // Periodically look for the player
                        if (playerDist >= PlayerAttentionRange) {
                            // For example, with the player 3 away the timer is left alone, because
                            // 3 < 5. Since 3 >= 2, the turn check below still runs.
                            _CaptiveTimer -= time;
                            if (_CaptiveTimer < 0) {
                                //
                                // Look around
                                if (onFloor && _TeleportTimer <= 0) {
                                    SetAction((int)ScientistAction.Teleport, 0.0, false);
                                    teleport = true;
                                }
                                //
                                // Reset timer
                                _CaptiveTimer = CaptiveAttentionTime + RandomNumber.Int(-CaptiveRandomElement, CaptiveRandomElement);
                            }
                        }
                        //
                        // Does the player seem close enough to turn around
                        if (onFloor && !teleport && playerDist >= PlayerMinRange) {
                            if (_Orientation.FacesLeft() && playerX > this.Position.X) {
                                SetAction((int)RoseLand.ActionType.Stand, Angle.Right, false);
                            } else if (_Orientation.FacesRight() && playerX < this.Position.X) {
                                SetAction((int)RoseLand.ActionType.Stand, Angle.Left, false);
                            }
                        }
                    }
                }
            } else if (_Working) {
                // Working
                if (_WorkTimer > 0) {
                    _WorkTimer -= time;
                    if (_WorkTimer <= 0) {
                        // Find next station
                        int prevStation = _Station;
                        // With two stations the index goes 0 → 1 → 0.
                        ++_Station;
                        if (_Station >= _Stations.Length) {
                            _Station = 0;
                        }
                        // Work if next station same as previous
                        if (_Stations[prevStation] == _Stations[_Station]) {
                            _WorkTimer = WorkTime + RandomNumber.Int(-WorkTimeAdjustment, WorkTimeAdjustment);
                            SetAction((int)RoseLand.ActionType.SpawnWork, 0.0, false);
                        } else if (this.Position.X > _Stations[_Station]) {
                            SetAction((int)RoseLand.ActionType.Move, Angle.Left, false);
                        } else {
                            SetAction((int)RoseLand.ActionType.Move, Angle.Right, false);
                        }
                    } else {
                        // While the timer runs, SpawnWork is issued again on every update.
                        SetAction((int)RoseLand.ActionType.SpawnWork, 0.0, false);
                    }
                } else {
                    // When the scientist comes within NearRange of the target station, it starts
                    // working and restarts the timer. Until then it keeps moving towards the
                    // station.
                    if (Math.Abs(this.Position.X - _Stations[_Station]) <= NearRange) {
                        _WorkTimer = WorkTime + RandomNumber.Int(-WorkTimeAdjustment, WorkTimeAdjustment);
                        SetAction((int)RoseLand.ActionType.SpawnWork, 0.0, false);
                    } else {
                        if (this.Position.X > _Stations[_Station]) {
                            SetAction((int)RoseLand.ActionType.Move, Angle.Left, false);
                        } else {
                            SetAction((int)RoseLand.ActionType.Move, Angle.Right, false);
                        }
                    }
                }
            }
            base.UpdateAI(time, engine);
        }

        /// <summary>
        /// The attack and action flags are cleared before the base update, so each update starts
        /// with neither set.
        /// </summary>
        internal override void Update/*Member Function*/(int time, RoseEngine engine) {
            //
            // Reset action flags
            _AttackSet = false;
            _ActionSet = false;
            //
            // Perform the character's update steps
            base.Update(time, engine);
        }

        /// <summary>
        /// The base action update runs first, then the scientist's own Teleport stages are applied
        /// for the current action. An ID that is not Teleport matches no case.
        /// </summary>
        internal override void UpdateAction/*Member Function*/(int time, RoseEngine engine) {
            base.UpdateAction(time, engine);

            if (_Action != null) {
                switch ((ScientistAction)_Action.ID) {
                case ScientistAction.Teleport:
                    ActionTeleport(engine, _Action.State);
                    break;
                }
            }
        }

        /// <summary>
        /// While _DeathTimer is zero or below, the head frame is chosen from the action. For
        /// subtype 3 it is 451 + 3 = 454 during Work or SpawnWork, and 401 + 3 = 404 otherwise.
        /// </summary>
        internal override void UpdateHeadAnimation() {
            //
            // Player animation
            if (_DeathTimer <= 0) {
                int anim;
                if (_Action.ID == (int)RoseLand.ActionType.Work || _Action.ID == (int)RoseLand.ActionType.SpawnWork) {
                    anim = HeadWorkAnim + _SubType;
                } else {
                    anim = HeadForwardAnim + _SubType;
                }
                SetAnimation(anim, BodyPart.Head, false, 0);
            }
        }

        /// <summary>
        /// _Saved is set in the Started stage of Teleport, so touching the player again does not
        /// restart the action on later updates. Only an active, unfreed scientist reacts.
        /// </summary>
        internal override void UpdateObjectCollision/*Member Function*/(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine) {
            //
            // Rescue the captive when the player reaches them
            if (!Freed && !_Saved && obj is RosePlayer && Active) {
                // Teleport to safety
                SetAction((int)ScientistAction.Teleport, 0.0, false);
            }
            //
            // Call the base implementation
            base.UpdateObjectCollision(obj, collision, engine);

        }
        #endregion
        
        #region Actions
        /// <summary>
        /// The Teleport action runs in stages: Started marks the captive as saved, Time makes a
        /// small jump, PostTime picks the leg animation, and End starts the teleport itself.
        /// </summary>
        protected void ActionTeleport/*Member Function*/(RoseEngine engine, ActionState state) {
            // Started and End each run once for an action. The Time stage makes a small jump.
            switch (state) {
            case ActionState.Started:
                _Saved = true;
                break;
            case ActionState.Time:
                ActionJump(RoseLand.JumpMode.Small);
                break;
            case ActionState.PostTime:
                {
                    // The leg animation is Stand on the floor, Jump while the vertical velocity is
                    // below 0.5, and Fall otherwise.
                    var platform = this.Physical as AdvancedPlatformObject;
                    if (platform.PlatformMode == PlatformMode.Floor) {
                        SetAnimation((int)RoseLand.AnimType.Stand, BodyPart.Legs, false, 0);
                    } else if (platform.Velocity.Y < 0.5f) {
                        SetAnimation((int)RoseLand.AnimType.Jump, BodyPart.Legs, false, 0);
                    } else {
                        SetAnimation((int)RoseLand.AnimType.Fall, BodyPart.Legs, false, 0);
                    }
                }
                break;
            case ActionState.End:
                // Ends the action by calling the engine-facing Teleport with both flags false.
                Teleport(engine, false, false);
                break;
            }
        }

        /// <summary>
        /// During a Jump, the torso plays JumpWave while the vertical velocity is below 0.5, drawn
        /// on top of the base animation.
        /// </summary>
        protected override void ActionNoAttack/*Member Function*/(Angle angle) {
            base.ActionNoAttack(angle);
            //
            if (_Action.ID == (int)RoseLand.ActionType.Jump) {
                var platform = this.Physical as AdvancedPlatformObject;
                if (platform.Velocity.Y < 0.5f) {
                    // Arms in the air waver
                    SetAnimation((int)TorsoAnim.JumpWave, BodyPart.Torso, false, 0);
                }
            }
        }
        #endregion

        #region Death Functions
        /// <summary>
        /// The Active check makes this run once. The scientist is removed from the engine's target
        /// count, then marked inactive.
        /// </summary>
        protected override void TeleportOut/*Member Function*/(RoseEngine engine) {
            if (Active) {
                // Update active objects
                engine.DecreaseTargetCount(this);
                this.Active = false;
                //
                // Run any defeated script rules
                if (DefeatedScript > -1) {
                    // A DefeatedScript of -1 or lower means there is no script to run.
                    engine.AddScript(DefeatedScript);
                }
                //
                // Drop Tokens
                if (!_DefaultFreed) {
                    // Tokens depend on the starting state. A scientist placed as a captive drops
                    // FreedTokens, and one placed as freed drops none.
                    DropTokens(engine, FreedTokens);
                }
            }
        }
        #endregion

        #region Serialisation
        /// <summary>
        /// Restores the level's starting state: the freed flag, the working flag, the station
        /// positions, and not saved. It also turns gravity back on.
        /// </summary>
        internal override void Reset/*Member Function*/() {
            base.Reset();
            //
            // Reset basic data
            Freed = _DefaultFreed;
            //
            // Reset working data
            _Working = _DefaultWorking;
            // The values are copied element by element into the current _Stations array.
            _Stations[0] = _DefaultStations[0];
            _Stations[1] = _DefaultStations[1];
            //
            // Rescue
            _Saved = false;
            //
            // Make sure gravity is back on
            ((AdvancedPlatformObject)this.Physical).UseGravity = true;
        }
        #endregion

        #region Utilities
        /// Create a scientist from a level file stream
        internal static RoseScientist/*Member Function*/ Load(BMaxStream stream, byte subType, Angle orientation) {
            //
            // Create the scientist object based on the serialised data
            bool freed = stream.ReadBool();
            // The fields are read in stream order: freed, then working, then the two station x
            // positions. The level file must write them in that order.
            var character = new RoseScientist(freed, subType);
            //
            bool working = stream.ReadBool();
            float[] stations = new float[2];
            stations[0] = stream.ReadFloat();
            stations[1] = stream.ReadFloat();
            // setDefault is true, so this working state and these stations become what Reset
            // restores.
            character.SetWorkingStations(working, stations, true);
            //
            return character;
        }
        #endregion
    }
}
