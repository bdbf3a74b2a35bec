/*
 * Drives the player character on top of the shared biped behaviour. Each frame, UpdatePlayer
 * either reads the pad through Control or falls back to BasicAI. Control turns stick and button
 * state into a movement action and an aim or fire attack. Hits are absorbed in order by the pickup
 * shield, the token count, the bubble and finally death. Token count, the hit-shield and aim
 * countdown timers and the gun-arm sprite are shared by the control, hit and weapon code.
 * LoadContent must run before any player is built, because SetCharacter indexes the static texture
 * table it fills.
 */
namespace Rasternauts.Engine
{
    using System;
    using Calranix.BMaxStream;
    using Calranix.LanviVio;
    using AllaLin;
    using Calranix.Pad;
    using RenraLor;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    internal class RosePlayer : RoseBiped
    {
        /// <summary>
        /// Global switch read only by UpdateMomentum, so changing it affects a player only after
        /// that player's UpdateMomentum runs again.
        /// </summary>
        public static bool UseHighMomentum = DefaultHighMomentum;

        private const float CharTopSpeed = 8;
        private const float CharSprintSpeed = 12;
        /// <summary>
        /// Acceleration used when high momentum is on; with it off the larger CharLMAcceleration is
        /// passed instead.
        /// </summary>
        private const float CharAcceleration = 8;
        private const float CharLMAcceleration = 20;
        private const float CharJumpHeight = 3.5f;

        private const float CharMass = 1;

        private const bool DefaultHighMomentum = false;

        /// <summary>
        /// Length of the post-hit invulnerability, used both as the red flash duration and as the
        /// starting value of _ShieldTimer.
        /// </summary>
        private const int CharHitShield = 2500;

        private const int CharShield = 3000;
        private const int CharShieldRecharge = 10000;

        /// <summary>
        /// Caps how many token objects each of the dropped and lost groups spawns; the count
        /// subtracted from Tokens is not capped.
        /// </summary>
        private const int MaxTokenScatter = 32;
        private const float TokenScatterSpeed = 2;

        /// <summary>
        /// Value the aim timer is reset to whenever the player aims or fires; aiming stays on until
        /// UpdateAction counts it down to zero.
        /// </summary>
        private const int AimTime = 1000;

        /// <summary>
        /// Used as the uniform scale of the light sprite that pad-driven players carry.
        /// </summary>
        private const float VisibleRadius = 12;
        private const float VisibilityOffset = -1;

        private const int PlayerDeathTimer = 1500;

        private const int ShieldFlashInterval = 1000;

        private const int HurtVibrationTime = 200;

        /// <summary>
        /// Shoulder offset above Position, used for mouse aiming by characters without analogue
        /// aiming.
        /// </summary>
        private const float ShoulderHeight = 0.8125f;

        /// <summary>
        /// Distance from the shoulder to the muzzle along the aim angle when an analogue-aiming
        /// character fires.
        /// </summary>
        private const float GunArmRadius = 0.8125f;

        /// <summary>
        /// When null the player never runs Control, so it moves only through BasicAI or a script,
        /// and no vibration or flushing is done.
        /// </summary>
        internal RosePad Pad;

        /// <summary>
        /// Backing count for Tokens; writes through the property also recalculate the weapon
        /// upgrade level.
        /// </summary>
        private int _Tokens;

        /// <summary>
        /// Remaining hit invulnerability; Hit ignores damage while it is above zero, and
        /// UpdateAction lowers it by the elapsed time.
        /// </summary>
        private int _ShieldTimer;

        /// <summary>
        /// Counts down in UpdateAction; while above zero the player keeps the aiming attack even
        /// without aim input.
        /// </summary>
        private int _AimTimer;

        /// <summary>
        /// Index into the Pain sound category, chosen per character in SetCharacter.
        /// </summary>
        private int _PainSfx;

        /// <summary>
        /// True while a shield pickup is active; the next damaging hit clears it instead of costing
        /// tokens or life.
        /// </summary>
        private bool _Shielded;

        /// <summary>
        /// Index into RoseWeaponModifier.Modifiers, set by a weapon power-up and cleared by Reset.
        /// </summary>
        private int _WeaponPowerUp;
        /// <summary>
        /// True when the character's sprite has at least six parts, which gives it a separate
        /// rotatable gun arm.
        /// </summary>
        private bool _AnalogueAiming;

        /// <summary>
        /// On-camera shoulder position, refreshed only while the pad uses mouse controls.
        /// </summary>
        private Vector2 _AimingShoulderPosition;

        private CollisionSupport _DefaultCollisionSupport;

        private static AnimTexture[] _Texture;
        private static RoseCharScript _LevelEndScript;

        public static RosePlayerData[] CharacterData;

        private enum GunAnim
        {
            /// <summary>
            /// Gun-arm animation ids; Firing and Extended follow on as 502 and 503.
            /// </summary>
            Retracted = 501,
            Firing,
            Extended
        }

        /// <summary>
        /// The weapon state a script's Weapon instruction passes to SetWeapon.
        /// </summary>
        private enum HideWeapon
        {
            Always = 0,
            Never,
            /// <summary>
            /// Hides the weapon and also sets _HideGunArm, unlike Always, which leaves the gun arm
            /// shown.
            /// </summary>
            AlwaysWithGunArm
        }

        /// <summary>
        /// Part 4 of the composite sprite is the gun arm only for analogue-aiming characters;
        /// otherwise there is no arm and this returns null.
        /// </summary>
        protected Sprite GunArm
        {
            get
            {
                if (_AnalogueAiming)
                    return ((CompositeSprite)Visual)[4];

                return null;
            }
        }

        /// <summary>
        /// The bubble sits after the gun arm, so it is part 5 when a gun arm exists and part 4 when
        /// none does.
        /// </summary>
        protected override Sprite Bubble
        {
            get
            {
                if (_AnalogueAiming)
                    return ((CompositeSprite)(Visual))[5];

                return ((CompositeSprite)(Visual))[4];
            }
        }

        /// <summary>
        /// Setting the count also has the weapon recompute its upgrade level from the new total.
        /// </summary>
        public int Tokens
        {
            get { return _Tokens; }
            set
            {
                _Tokens = value;
                _Weapon.CalculateUpgradeLevel(_Tokens);
            }
        }

        public int Character
        {
            get { return _SubType; }
        }

        public int WeaponPowerUp
        {
            get { return _WeaponPowerUp; }
        }

        public Vector2 AimingShoulderPosition
        {
            get { return _AimingShoulderPosition; }
        }

        public bool AnalogueAiming
        {
            get { return _AnalogueAiming; }
        }

        internal RosePlayer(int character)
            : this(null, character)
        { }

        /// <summary>
        /// SetCharacter must run first, since it creates the Visual and weapon that the rest of the
        /// constructor and SetBubble use.
        /// </summary>
        internal RosePlayer(RosePad pad, int character)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            SetCharacter(character);
            UpdateMomentum();
            SetAnimation((int)AnimType.Stand, BodyPart.Legs, false, 0);
            SetAnimation((int)TorsoAnim.Stand, BodyPart.Torso, false, 0);
            SetAction((int)RoseLand.ActionType.Stand, (double)Angle.Right, false);

            // Only vertical world boundaries apply, so UpdateBoundary sees the bottom edge when
            // the player falls out.
            physical.WorldBoundary = PlatformBoundary.Vertical;
            // Captured here, so Reset restores the collision support the player starts with.
            _DefaultCollisionSupport = physical.CollisionSupport;
            physical.FocusRules = FocusRules.AlwaysInFocus;

            // Only a player driven by a pad is drawn in front, is held in a script's temporary lock
            // area and carries its own light. Players built without a pad skip all of this.
            if (pad != null)
            {
                Visual.ZIndex = -1;
                physical.WorldBoundary |= PlatformBoundary.UseTempLockArea;

                Light = RoseLight.CreateLight(RoseLight.LightGraphics.Raster, RoseLight.LightType.Point, RoseLight.LightSize.Small);
                ((Sprite)Light).Scale = new Vector2(VisibleRadius);
                Light.Mode = LanviVioObject.RenderMode.Light;
                // Half-strength grey light, drawn in the light render mode.
                Light.Color = new Color(128, 128, 128, 128);
                LightOffset = new Vector2(0, VisibilityOffset);
            }

            // Starts outside the bubble, which also settles which sprite part is shown as the
            // bubble.
            SetBubble(false);

            physical.Mass = CharMass;

            Pad = pad;
        }

        /// <summary>
        /// Builds a new composite sprite and weapon from CharacterData for the given id, replacing
        /// any previous ones.
        /// </summary>
        internal void SetCharacter(int character)
        {
            bool unarmed = false;
            // Ids of 100 and above select the same character as id minus 100, but unarmed. For
            // example, 103 gives character 3 with unarmed true.
            if (character >= 100)
            {
                unarmed = true;
                character -= 100;
            }
            _SubType = (byte)character;

            // The character's TextureID selects one of the seven textures loaded in LoadContent.
            CompositeSprite sprite = new CompositeSprite(_Texture[(int)CharacterData[character].TextureID], BlendState.AlphaBlend, SamplerState.PointClamp);
            sprite.SetScale(new Vector2(3));
            Visual = sprite;
            Visual.ForcePixelSnap = true;
            SetZ(-29);

            _Weapon = new RoseWeapon(WeaponGroup.Raster, CharacterData[character].Weapon);

            // Ids below 100 start with _HasWeapon true, and ids of 100 and above start with it
            // false.
            _HasWeapon = !unarmed;

            // A six-part sprite marks the character as having a gun arm; with fewer parts the
            // Bubble and GunArm lookups use the shorter layout.
            _AnalogueAiming = sprite.Count >= 6;

            // Players start invincible; damage is handled through the shield and token rules in
            // Hit rather than health points.
            _Health = HitPoints.Invincible;

            if (_SubType == 0 || _SubType == 3)
                _PainSfx = 1; // Pain/Woman
            else
                _PainSfx = 0; // Pain/Man
        }

        /// <summary>
        /// Fills the static texture table that SetCharacter indexes by TextureID, and builds the
        /// shared level-end script.
        /// </summary>
        internal static void LoadContent(ContentManager content)
        {
            _Texture = new AnimTexture[7];
            _Texture[0] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/Rose.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Rose"));
            // Several characters share the same animation file and differ only in texture.
            _Texture[1] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/base gun.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Joe"));
            _Texture[2] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/base gun.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Clyde"));
            _Texture[3] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/Erica.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Erica"));
            _Texture[4] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/base gun.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Frank"));
            _Texture[5] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/arnor.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Arnor"));
            _Texture[6] = AnimTexture.Load(TitleContainer.OpenStream("Data/Animations/miko.anim"), content.Load<Texture2D>("Graphics/Characters/Rasternauts/Miko"));

            _LevelEndScript = new RoseCharScript("Level End");
            // A single STAND instruction; RunLevelEndScript assigns this script to the player.
            _LevelEndScript.AddInstruction(new RoseCharInstruction("STAND", new float[1], 1000));
        }

        /// <summary>
        /// Both flags are cleared before input so Control and the AI start each frame with no
        /// action or attack chosen.
        /// </summary>
        internal void UpdatePlayer(int time, RoseEngine engine)
        {
            _ActionSet = false;
            _AttackSet = false;

            // Control runs only for an enabled player with no script, with a pad, and not
            // teleporting; any one of these failing hands the frame to BasicAI.
            if (!State || Script != null || Pad == null || _TeleportTimer > 0)
                BasicAI(time, engine);
            else
                Control(engine);

            // These updates run after the action and attack are chosen, so the weapon and action
            // timers see this frame's choices.
            UpdateDustTimer(time);
            UpdateAction(time, engine);
            UpdateWeapon(time, engine);
            UpdateTeleport(time, engine);

            RefreshSpeech();

            // Cleared at the end of the frame, so it must be set again during the next frame to
            // apply.
            _MeleeTarget = null;
        }

        internal override void Update(int time, RoseEngine engine)
        {
            _AttackSet = false;
            
            base.Update(time, engine);
        }

        /// <summary>
        /// Re-applies movement values; call again after changing UseHighMomentum. For example, with
        /// UseHighMomentum false the acceleration passed is 20, with it true it is 8.
        /// </summary>
        public void UpdateMomentum()
        {
            if (UseHighMomentum)
                SetCharacteristics(UseHighMomentum, CharTopSpeed, CharSprintSpeed, CharAcceleration, CharJumpHeight);
            else
                SetCharacteristics(UseHighMomentum, CharTopSpeed, CharSprintSpeed, CharLMAcceleration, CharJumpHeight);
        }

        /// <summary>
        /// Path used when this object is updated as an ordinary AI character rather than through
        /// UpdatePlayer.
        /// </summary>
        protected override void UpdateAI(int time, RoseEngine engine)
        {
            _AttackSet = false;
            BasicAI(time, engine);
            UpdateWeapon(time, engine);
        }

        protected override void BasicAI(int time, RoseEngine engine)
        {
            // While in the bubble, action 301 is set before the base AI runs.
            if (_InBubble)
                SetAction(301, (double)_Orientation, false);

            base.BasicAI(time, engine);
        }

        /// <summary>
        /// Maps pad state to one movement action per frame by platform mode, then picks the attack.
        /// Only runs for an active, enabled, living player.
        /// </summary>
        private void Control(RoseEngine engine)
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            if (Active && State && !_Health.IsDead)
            {
                RoseLand.ActionType moveType;

                // Movement input is read only while the current action can be interrupted;
                // otherwise the running action keeps control.
                if (_Action.CanInterrupt)
                {
                    if (physical.PlatformMode == PlatformMode.Floor)
                    {
                        moveType = RoseLand.ActionType.Move;
                        // Holding run upgrades every plain move chosen below to a sprint.
                        if (Pad.Run())
                            moveType = RoseLand.ActionType.Sprint;

                        if (!physical.FloorSliding)
                        {
                            // Crouching on a normal or spiked floor crouches. Crouching on top of
                            // a climbing mesh, or pressing up with a mesh around, starts a climb
                            // instead.
                            if (Pad.Crouch() && (physical.FloorType == FloorType.Normal ||
                                                physical.FloorType == FloorType.Spikes))
                                SetAction((int)RoseLand.ActionType.Crouch, 0, false);
                            else if (Pad.Crouch() && physical.FloorType == FloorType.Mesh ||
                                    physical.NearbyMesh == NearbyMesh.Around && Pad.Move(StickDirection.Up))
                                SetAction((int)RoseLand.ActionType.Climb, (double)Pad.MoveAngle(false), false);
                            else if (Pad.Move(StickDirection.Left))
                            {
                                RoseLand.ActionType actionType;
                                // Pressing left while still moving right gives a skid instead of a
                                // move. For example, FloorVelocity 0.5 skids, but 0.0005 is inside
                                // the 0.001 dead band and moves or sprints.
                                if (physical.FloorVelocity > 0.001f)
                                    actionType = RoseLand.ActionType.Skid;
                                else
                                    actionType = moveType;
                                SetAction((int)actionType, (double)Angle.Left, false);
                            }
                            else if (Pad.Move(StickDirection.Right))
                            {
                                RoseLand.ActionType actionType;
                                if (physical.FloorVelocity < -0.001f)
                                    actionType = RoseLand.ActionType.Skid;
                                else
                                    actionType = moveType;
                                SetAction((int)actionType, (double)Angle.Right, false);
                            }
                            else if (_Action.ID == (int)RoseLand.ActionType.Slide && !Float.NearZero(physical.FloorVelocity) ||
                                 Math.Abs(physical.FloorVelocity) > _Speed)
                                SetAction((int)RoseLand.ActionType.Slide, (double)_Orientation, false);
                            else
                                SetAction((int)RoseLand.ActionType.Stand, (double)_Orientation, true);
                        }
                        else
                            SetAction((int)RoseLand.ActionType.Trip, 0, false);

                        // Jump is checked after the move choice, and _Jumped records it so a later
                        // release in the air can cut the jump short.
                        if (Pad.Jump())
                        {
                            SetAction((int)RoseLand.ActionType.Jump, 0, false);
                            _Jumped = true;
                        }
                        else
                            _Jumped = false;
                    }
                    else if (physical.PlatformMode == PlatformMode.Climbing &&
                        physical.NearbyMesh != NearbyMesh.None)
                    {
                        Angle moveAngle;
                        // The bubble flag is passed on to Pad.Move, so climbing input can be read
                        // differently while in the bubble.
                        if (Pad.Move(out moveAngle, _InBubble))
                            SetAction((int)RoseLand.ActionType.Climb, (double)moveAngle, false);
                        else
                            SetAction((int)RoseLand.ActionType.ClimbStop, (double)_Orientation, false);

                        if (Pad.Jump())
                        {
                            SetAction((int)RoseLand.ActionType.Jump, 0, false);
                            _Jumped = true;
                        }
                        else
                            _Jumped = false;

                    }
                    else if (_InBubble)
                    {
                        Angle moveAngle;
                        // In the bubble the stick gives free flight in any direction; no input
                        // hovers.
                        if (Pad.Move(out moveAngle, true))
                            SetAction((int)BubbleAction.Fly, (double)moveAngle, false);
                        else
                            SetAction((int)BubbleAction.Hover, (double)_Orientation, false);
                        _Jumped = false;
                    }
                    else
                    {
                        if (Pad.Move(StickDirection.Left))
                            SetAction((int)RoseLand.ActionType.MoveAir, (double)Angle.Left, false);
                        else if (Pad.Move(StickDirection.Right))
                            SetAction((int)RoseLand.ActionType.MoveAir, (double)Angle.Right, false);
                        else if (physical.NearbyMesh != NearbyMesh.None && Pad.Move(StickDirection.Up))
                            SetAction((int)RoseLand.ActionType.Climb, (double)Pad.MoveAngle(false), false);
                        else
                            SetAction((int)RoseLand.ActionType.Fall, 0, false);

                        // A jump in the air is allowed only while floor leeway remains, and the
                        // leeway is removed so it cannot be used twice.
                        if (physical.HasFloorLeeway && Pad.Jump())
                        {
                            SetAction((int)RoseLand.ActionType.Jump, 0, false);
                            _Jumped = true;
                            physical.RemoveFloorLeeway();
                        }

                        // Releasing jump early only stops jumps the player started, not falls.
                        if (_Jumped && Pad.JumpCancelled())
                            SetAction((int)RoseLand.ActionType.JumpStop, 0, false);
                    }
                }

                if (Pad.Interact() && InteractiveObject != null)
                    SetAction(15, 0, false);

                // Aiming and firing are skipped during actions 16 and 19 and during actions that
                // cannot be interrupted.
                bool aimCondition = _Action.ID != 16 && _Action.ID != 19 &&
                    _Action.CanInterrupt;

                if (aimCondition)
                {
                    if (_Attack == null || _Attack.CanInterrupt)
                    {
                        Angle aimAngle;
                        bool aiming;

                        if (Pad.Controls == RosePad.ControlMethod.Mouse)
                        {
                            Vector2 shoulderPosition;
                            if (_AnalogueAiming)
                            {
                                // Analogue-aiming characters take the shoulder from the torso's
                                // second alt handle, turned into world coordinates.
                                Vector2 shoulderHandle = ((CompositeSprite)Visual).GetAltHandle((int)BodyPart.Torso, 1);
                                Vector2 shoulderOffset = engine.World.Visual.GetLayer(0).GetWorldCoordinates(shoulderHandle);
                                shoulderPosition = Position + shoulderOffset;
                            }
                            else
                                shoulderPosition = Position - new Vector2(0, ShoulderHeight);

                            // Mouse aiming is measured from the shoulder's on-camera position, and
                            // is stored so the property can expose it.
                            _AimingShoulderPosition = engine.World.Camera.GetOnCameraPosition(shoulderPosition, Visual.Layer);

                            aimAngle = Pad.MouseAimAngle(_AimingShoulderPosition, _AnalogueAiming);

                            // With the mouse there is no aim stick, so aiming lasts only while the
                            // timer set by firing is still running.
                            aiming = _AimTimer > 0;
                        }
                        else
                        {
                            aiming = Pad.Aim(out aimAngle, _AnalogueAiming);
                            if (aiming)
                                _AimTimer = AimTime;
                            else
                            {
                                // With no aim stick, the move stick gives the aim; with no
                                // movement or during action 2, the aim falls back to straight
                                // right or left by facing.
                                if (!Pad.Move(out aimAngle, _AnalogueAiming) ||
                                    _Action.ID == 2)
                                {
                                    aimAngle = Math.Abs((float)_Orientation) <= (float)Angle.Down ? Angle.Right : Angle.Left;
                                }

                                // Holding the aim button keeps renewing the timer, so aiming
                                // continues for AimTime after release.
                                if (Pad.IsAimButtonHeld())
                                    _AimTimer = AimTime;

                                if (_AimTimer > 0)
                                    aiming = true;
                            }
                        }

                        // Firing has priority over aiming and renews the aim timer; it is ignored
                        // while climbing. Attack 102 fires, 101 aims and 100 is the idle pose in
                        // the facing direction.
                        if (Pad.Fire() && _Action.ID != (int)RoseLand.ActionType.Climb)
                        {
                            SetAttack(102, (double)aimAngle, true);
                            _AimTimer = AimTime;
                        }
                        else if (aiming)
                            SetAttack(101, (double)aimAngle, true);
                        else
                            SetAttack(100, (double)_Orientation, true);
                    }
                }
            }
        }

        internal override void SetState(bool state)
        {
            base.SetState(state);

            // Padless players have nothing to flush.
            if (Pad != null)
                Pad.Flush();
        }

        internal override void SetWeapon(int weaponState)
        {
            switch (weaponState)
            {
                case (int)HideWeapon.Always:
                    _HasWeapon = false;
                    _HideGunArm = false;
                    break;
                case (int)HideWeapon.Never:
                    _HasWeapon = true;
                    _HideGunArm = false;
                    break;
                case (int)HideWeapon.AlwaysWithGunArm:
                    _HasWeapon = false;
                    _HideGunArm = true;
                    break;
            }

            // Applies the new gun-arm visibility at once; characters without a gun arm skip this.
            Sprite gunArm = GunArm;
            if (gunArm != null)
                gunArm.Hidden = _HideGunArm;
        }

        /// <summary>
        /// Both countdowns drop by the elapsed time each frame and may end below zero; every check
        /// treats zero or less as expired.
        /// </summary>
        internal override void UpdateAction(int time, RoseEngine engine)
        {
            base.UpdateAction(time, engine);

            if (_ShieldTimer > 0)
                _ShieldTimer -= time;

            if (_AimTimer > 0)
                _AimTimer -= time;
        }

        protected override void ActionAim(Angle angle)
        {
            base.ActionAim(angle);

            // Shows the arm, points it along the aim and plays the firing animation while the
            // weapon is kicking.
            if (_AnalogueAiming)
            {
                GunArm.Hidden = false;
                GunArm.Rotation = angle;
                if (_Weapon.Kicking)
                    GunArm.SetAnimation((int)GunAnim.Firing, false);
                else
                    GunArm.SetAnimation((int)GunAnim.Extended, false);
                GunArm.Orientation = Torso.Orientation;
            }
        }

        protected override void ActionNoAttack(Angle angle)
        {
            base.ActionNoAttack(angle);

            // Without a weapon the arm is hidden. With one, each torso animation has a resting arm
            // angle, mirrored when facing left except while climbing.
            if (_AnalogueAiming)
            {
                GunArm.Hidden = !_HasWeapon;
                if (_HasWeapon)
                {
                    Angle gunAngle;
                    bool flip = true;
                    switch ((TorsoAnim)Torso.AnimationId)
                    {
                        case TorsoAnim.GunStand:
                            gunAngle = Angle.Down;
                            break;
                        case TorsoAnim.GunRun:
                            gunAngle = Angle.FromDegrees(75);
                            break;
                        case TorsoAnim.GunJump:
                            gunAngle = Angle.DownRight;
                            break;
                        case TorsoAnim.GunFall:
                            gunAngle = Angle.UpLeft;
                            break;
                        case TorsoAnim.GunReel:
                            gunAngle = Angle.DownLeft;
                            break;
                        case TorsoAnim.GunClimb:
                            gunAngle = Angle.FromDegrees(30);
                            flip = false;
                            break;
                        case TorsoAnim.GunClimbStop:
                            gunAngle = Angle.DownRight;
                            break;
                        case TorsoAnim.GunCrouch:
                            gunAngle = Angle.Right;
                            break;
                        case TorsoAnim.GunReelFly:
                            gunAngle = Angle.Down;
                            break;
                        case TorsoAnim.GunDead:
                            gunAngle = Angle.Right;
                            break;
                        default:
                            gunAngle = Angle.Down;
                            break;
                    }

                    if (_Orientation.FacesLeft())
                    {
                        if (flip)
                            gunAngle = gunAngle.Flip();
                    }

                    GunArm.Rotation = gunAngle;
                    GunArm.SetAnimation((int)GunAnim.Retracted, false);
                    GunArm.Orientation = Torso.Orientation;
                }
            }
        }

        internal override void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine)
        {
            bool spikes;
            // Any spike contact deals one point of damage pushed along the collision's projection
            // angle.
            if (collision.HitSpikes(out spikes))
                Hit(new HitPoints(1f), collision.Projection.Angle(), engine);

            base.UpdateTerrainCollision(collision, engine);
        }

        internal override void UpdateBoundary(BoundaryEvent boundaryEvent, RoseEngine engine)
        {
            // Falling out through the bottom destroys the player and clears horizontal velocity
            // and the token field.
            if ((boundaryEvent.Boundary & PlatformBoundary.Bottom) != 0)
            {
                Destroy(engine);

                ((AdvancedPlatformObject)Physical).Velocity.X = 0;
                _Tokens = 0;
            }
        }

        internal override void Hit(HitPoints damage, Angle angle, RoseEngine engine)
        {
            // Hits are ignored when dead, inactive or teleporting, and damage is ignored while the
            // hit shield timer runs.
            if (!Health.IsDead && Active && _TeleportTimer <= 0)
            {
                AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;
                // The reel or death faces against the current horizontal velocity: moving left
                // faces right.
                Angle hurtFacing = physical.Velocity.X < 0 ? Angle.Right : Angle.Left;
                if (damage != HitPoints.None && _ShieldTimer <= 0)
                {
                    bool knockback;
                    float strength;
                    // In the bubble, knockback is half strength and only happens when tokens
                    // remain; outside it knockback always applies.
                    if (_InBubble)
                    {
                        knockback = _Tokens > 0;
                        strength = 0.5f;
                    }
                    else
                    {
                        knockback = true;
                        strength = 1; 
                    }

                    if (knockback)
                        KnockBack(angle, strength, false);

                    if (Pad != null)
                        Pad.SetVibration(HurtVibrationTime, CalranixPad.VibrationSpeed.High);

                    // Damage is absorbed in order: pickup shield, then tokens, then the bubble,
                    // and only then death. Losing the shield or tokens starts a CharHitShield
                    // period through SetInvulnerable(false).
                    if (_Shielded)
                    {
                        Visual.StopFlash();
                        _Shielded = false;
                        SetInvulnerable(false);
                        SetAction((int)RoseLand.ActionType.Reel, (double)hurtFacing, false);

                        engine.World.Audio.PlaySound(RoseSoundCategory.Pain, _PainSfx, Position);
                    }
                    else if (_Tokens > 0)
                    {
                        LoseTokens(engine);
                        SetAction((int)RoseLand.ActionType.Reel, (double)hurtFacing, false);

                        engine.World.Audio.PlaySound(RoseSoundCategory.Pain, _PainSfx, Position);

                        SetInvulnerable(false);
                    }
                    else if (_InBubble)
                        SetAction((int)BubbleAction.Pop, 0, false);
                    else
                    {
                        // The final knockback passes true as its last argument, unlike the earlier
                        // call.
                        KnockBack(angle, 1, true);

                        Kill(engine, PlayerDeathTimer, hurtFacing, CharacterDefeated.Explode);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the pain sound unless NoSound is set, and zeroes tokens through the property so
        /// the weapon upgrade level is recalculated.
        /// </summary>
        internal override void Kill(RoseEngine engine, int deathTimer, Angle angle,
            CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            base.Kill(engine, deathTimer, angle, defeatFlags);

            SetAction((int)RoseLand.ActionType.Dead, (double)angle, false);
            ClearAttack();

            if ((defeatFlags & CharacterDefeated.NoSound) == 0)
                engine.World.Audio.PlaySound(RoseSoundCategory.Pain, _PainSfx, Position);

            Tokens = 0;
        }

        internal override void SetDefeated(RoseEngine engine, CharacterDefeated defeatFlags = CharacterDefeated.None)
        {
            base.SetDefeated(engine, defeatFlags);

            // Defeat takes the player out of the world and returns the weapon to its reset state.
            engine.World.RemoveObject(this);

            _Weapon.Reset();
        }

        /// <summary>
        /// True starts an indefinite green flash and marks the pickup shield; false starts the
        /// timed red flash and hit shield instead.
        /// </summary>
        internal void SetInvulnerable(bool shield)
        {
            if (shield)
            {
                Visual.IndefiniteFlash(Color.LimeGreen, ShieldFlashInterval);
                _Shielded = true;
            }
            else
            {
                Visual.Flash(Color.Red, CharHitShield, 100);
                _ShieldTimer = CharHitShield;
            }
        }

        protected override bool FireWeapon(RoseEngine engine, Angle angle)
        {
            bool fired;
            if (_AnalogueAiming)
            {
                // Fires only when the current torso frame has at least two alt handles, because
                // the shoulder comes from handle index 1; otherwise nothing fires.
                if (Torso.Texture.Frames[Torso.Frame].AltHandles.Count >= 2)
                {
                    // The render area is updated first so the alt handle position matches the
                    // sprite as currently drawn.
                    engine.World.Camera.UpdateObjectRenderArea(Visual);

                    Vector2 shoulderHandle = ((CompositeSprite)Visual).GetAltHandle((int)BodyPart.Torso, 1);
                    Vector2 shoulderOffset = engine.World.Visual.GetLayer(0).GetWorldCoordinates(shoulderHandle);
                    Vector2 shoulderPosition = Position + shoulderOffset;

                    // Muzzle is GunArmRadius from the shoulder along the aim angle.
                    Vector2 armOffset = VectorExtensions.CreateMagnitude(GunArmRadius, angle);

                    Vector2 weaponPosition = shoulderPosition + armOffset;
                    fired = _Weapon.Fire(engine, weaponPosition, angle, this, false);
                }
                else
                    fired = false;
            }
            else
                fired = base.FireWeapon(engine, angle);

            if (fired)
            {
                // A short low vibration on every successful shot by a pad-driven player.
                if (Pad != null)
                    Pad.SetVibration(100, CalranixPad.VibrationSpeed.Low);
            }
            
            return fired;
        }

        internal void PowerUp(RoseEngine engine, RoseItem.PowerUp powerUp)
        {
            switch (powerUp)
            {
                case RoseItem.PowerUp.Shield:
                    SetInvulnerable(true);
                    break;
                case RoseItem.PowerUp.Bubble:
                    // Entering the bubble halves velocity; a second bubble pickup while already
                    // inside does nothing.
                    if (!_InBubble)
                    {
                        SetBubble(true);
                        AdvancedPlatformObject physical = Physical as AdvancedPlatformObject;
                        physical.Velocity /= 2;
                    }
                    break;
                case RoseItem.PowerUp.Pop:
                    if (_InBubble)
                    {
                        SetAction((int)BubbleAction.Pop, 0, false);
                    }
                    break;
                default:
                    // Any other power-up value is used directly as the weapon modifier index.
                    _WeaponPowerUp = (int)powerUp;
                    _Weapon.Modifier = RoseWeaponModifier.Modifiers[_WeaponPowerUp];
                    break;
            }

            // The power-up sound plays for every power-up, even when it changes nothing.
            engine.World.Audio.PlaySound(RoseSoundCategory.Token, 2, Position); // power up
        }

        internal void CollectToken(RoseEngine engine, RoseToken token)
        {
            Tokens += 1;

            engine.World.Audio.PlaySound(RoseSoundCategory.Token, 0, Position); // Token 1
        }

        /// <summary>
        /// Difficulty splits the loss into dropped and lost tokens. For example, 40 dropped and 5
        /// lost take 45 from Tokens but spawn only 32 scattered and 5 lost tokens.
        /// </summary>
        internal void LoseTokens(RoseEngine engine)
        {
            int droppedTokens;
            int lostTokens;
            RoseDifficulty.CalculateTokenLoss(_Tokens, out droppedTokens, out lostTokens);

            Tokens -= droppedTokens + lostTokens;

            int maxDroppedTokens = Math.Min(droppedTokens, MaxTokenScatter);
            for (int i = 0; i < maxDroppedTokens; i++)
            {
                // Each spawned token flies from the bound centre at a random angle between
                // Angle.Left and Angle.Right at the same speed.
                Angle angle = (Angle)RandomNumber.Double((double)Angle.Left, (double)Angle.Right);
                engine.ObjectManager.AddToken(RoseToken.Get(Physical.Bound.Centre, angle, TokenScatterSpeed,
                    RoseToken.TokenType.Scattered));
            }

            int maxLostTokens = Math.Min(lostTokens, MaxTokenScatter);
            for (int i = 0; i < maxLostTokens; i++)
            {
                Angle angle = (Angle)RandomNumber.Double((double)Angle.Left, (double)Angle.Right);
                engine.ObjectManager.AddToken(RoseToken.Get(Physical.Bound.Centre, angle, TokenScatterSpeed,
                    RoseToken.TokenType.Lost));
            }
        }

        /// <summary>
        /// Returns the player to invincible health with no shield, no weapon power-up and the
        /// collision support captured in the constructor.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();

            _Health = HitPoints.Invincible;

            _ShieldTimer = 0;
            _Shielded = false;
            Visual.StopFlash();

            SetHidden(false);

            _WeaponPowerUp = 0;

            Physical.CollisionSupport = _DefaultCollisionSupport;
        }

        /// <summary>
        /// Only acts on an enabled player. It assigns the level-end script and disables the player,
        /// so UpdatePlayer then takes the BasicAI path.
        /// </summary>
        internal void RunLevelEndScript()
        {
            if (State)
            {
                Script = _LevelEndScript;
                State = false;
            }
        }

        /// <summary>
        /// Zeroes both air and floor velocity before disabling, so the player does not keep
        /// drifting after the state change.
        /// </summary>
        internal void StopPlayer()
        {
            AdvancedPlatformObject physical = (AdvancedPlatformObject)Physical;

            physical.Velocity = Vector2.Zero;
            physical.FloorVelocity = 0;
            SetState(false);
        }

        /// <summary>
        /// Builds a padless player of the given sub-type that starts disabled.
        /// </summary>
        internal static RosePlayer Load(BMaxStream stream, byte subType, Angle orientation)
        {
            RosePlayer character = new RosePlayer((int)subType);

            character.State = false;

            return character;
        }

        internal override bool Teleport(RoseEngine engine, bool teleportingIn, bool vibration = false)
        {
            // Any pickup shield and its flash end when teleporting.
            _Shielded = false;
            Visual.StopFlash();

            // The base always gets false for vibration; the pad vibration below is handled here.
            bool success = base.Teleport(engine, teleportingIn, false);

            // With vibration false, a pad-driven player vibrates for the teleport timer's length.
            if (!vibration)
            {
                if (Pad != null)
                    Pad.SetVibration(_TeleportTimer, CalranixPad.VibrationSpeed.Low);
            }
            
            return success;
        }
    }
}
