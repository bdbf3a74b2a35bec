using Calranix;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Calranix.Pool;
using System.Linq;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts.Engine
{
    #region RoseObject
    /// <summary>
    /// This class represents an object that is being used by the
    /// currently loaded level.
    /// 
    /// Level objects are specified in the object section of the fileformat.
    /// </summary>
    abstract class RoseObject : IPhysicsUpdateable, IPoolable
    {
        #region Constants
        /// <summary>
        /// Draw order for placeable objects. Several types share a value (Z_Object and Z_BlackHole
        /// are both 0, Z_Pickup and Z_Token are both -40), so their relative order comes from
        /// elsewhere.
        /// </summary>
        protected const int Z_Object = 0;

        protected const int Z_Character = -20;
        protected const int Z_Pickup = -40;
        protected const int Z_Projectile = -50;
        protected const int Z_LightFixture = 50;
        protected const int Z_Light = -55;

        protected const int Z_BlackHole = 0;
        protected const int Z_Pulsar = -1;

        protected const int Z_Door = -2;
        protected const int Z_Switch = -3;
        protected const int Z_Platform = -4;

        protected const int Z_Token = -40;

        protected const int Z_Item = -41;

        protected const int Z_Emitter = -49;

        protected const int Z_Target = 51;

        /// <summary>
        /// The path to read RoseObject files from.
        /// </summary>
        internal const string Path = "Objects/";

        /// <summary>
        /// Used on liquid entry to scale velocity: X is halved and Y is quartered (0.5 * 0.5). On
        /// leaving a gravity-driven body, Y is divided by 0.5, which doubles it.
        /// </summary>
        protected const float LiquidMovementModifier = 0.5f;
        #endregion

        #region Variables

        /// <summary>
        /// Whether this object is being used or not. There will
        /// often be points in the game where we may want to remove
        /// an object from the missions execution in order to trigger
        /// an event. We can just set this value to false to accomplish this.
        /// </summary>
        internal bool Active = true;

        /// <summary>
        /// The CalranixObject open to use!
        /// </summary>
        internal LanviVioObject Visual;

        /// <summary>
        /// The PlatformObject open to use!
        /// </summary>
        internal PlatformObject Physical;

        /// <summary>
        /// The CalranixObject of a light source
        /// </summary>
        internal LanviVioObject Light;

        /// <summary>
        /// Has this object been specified in a level?
        /// </summary>
        internal bool Loaded;

        /// <summary>
        /// The Liquid Visual Modifier
        /// </summary>
        internal Color LiquidColour = Color.Transparent;

        /// <summary>
        /// The current position of this object
        /// </summary>
        internal Vector2 Position;

        /// <summary>
        /// Light Offset
        /// </summary>
        protected Vector2 LightOffset = Vector2.Zero;
        #endregion

        #region Constructor
        /// <summary>
        /// Instances come from Load, Create or the type-specific pools, never from outside the
        /// hierarchy.
        /// </summary>
        protected RoseObject() { }
        #endregion

        #region IPoolable Methods
        public bool InPool { get; set; }
        public bool BelongsToPool { get; set; }

        /// <summary>
        /// Pool hook; the base holds nothing pooled, so there is nothing to hand back here.
        /// </summary>
        public virtual void Return() { }

        /// <summary>
        /// Called when an instance is taken for reuse. Loaded is cleared so that only Load can mark
        /// it as coming from a level file.
        /// </summary>
        public virtual void Initialise()
        {
            Active = true;
            Loaded = false;

            if (Physical != null) { Physical.Initialise(); }
        }
        #endregion

        #region Content
        /// <summary>
        /// Per-type content must be loaded before the light setup below, since the token and item
        /// lights may depend on it.
        /// </summary>
        internal static void LoadContent(ContentManager content)
        {
            // Initialise all the objects.
            RoseDoor.LoadContent(content);
            RoseItem.LoadContent(content);
            RoseSpawnPoint.LoadContent(content);
            RoseSwitch.LoadContent(content);
            RoseToken.LoadContent(content);
            RoseBlackHole.LoadContent(content);
            RosePulsar.LoadContent(content);
            RoseLight.LoadContent(content);
            RoseTarget.LoadContent(content);

            // Item Pools
            RoseToken.SetupTokenLights();
            // Tokens and items are pooled, so their lights are prepared once up front.
            RoseItem.SetupItemLights();
        }
        #endregion

        #region Set Methods
        /// <summary>
        /// Moves the physics body, sprite and light together, so that the next UpdatePhysics does
        /// not pull the sprite back to an old body position.
        /// </summary>
        internal void SetPosition(Vector2 position)
        {
            // Initialise Physical Position
            if (Physical != null) { Physical.SetPosition(position); }

            // and the Position of the CalranixObject.
            if (Visual != null) { Visual.Position = position; }

            // as well as the light
            if (Light != null) { Light.Position = (position + LightOffset); }

            // Finally, initialise the Position.
            Position = position;
        }
        /// <summary>
        /// Same as the single-argument overload, but also places every part on the same draw depth
        /// and layer. Unlike SetZ, this gives the light the object's own z.
        /// </summary>
        internal void SetPosition(Vector2 position, int z, int Layer)
        {
            // Initialise Physical Position
            if (Physical != null)
            {
                Physical.SetPosition(position);
                Physical.Z = z;
                Physical.Layer = Layer;
            }

            // and the Position of the CalranixObject.
            if (Visual != null)
            {
                Visual.Position = position;
                Visual.Z = z;
                Visual.Layer = Layer;
            }

            // as well as the light
            if (Light != null)
            {
                Light.Position = (position + LightOffset);
                Light.Z = z;
                Light.Layer = Layer;
            }

            // Finally, initialise the Position.
            Position = position;
        }
        /// <summary>
        /// The light always goes to Z_Light rather than the given z, so it keeps its own draw
        /// depth.
        /// </summary>
        internal void SetZ(int z)
        {
            // Initialise Physical Position
            if (Physical != null)
            {
                Physical.Z = z;
            }

            // and the Position of the CalranixObject.
            if (Visual != null)
            {
                Visual.Z = z;
            }

            // as well as the light
            if (Light != null)
            {
                Light.Z = Z_Light;
            }
        }
        internal void SetLayer(int layer)
        {
            // Initialise Physical Position
            if (Physical != null)
            {
                Physical.Layer = layer;
            }

            // and the Position of the CalranixObject.
            if (Visual != null)
            {
                Visual.Layer = layer;
            }

            // as well as the light
            if (Light != null)
            {
                Light.Layer = layer;
            }
        }
        /// <summary>
        /// Physical is hidden as well as the visuals, so a hidden object can be told apart by the
        /// physics side too.
        /// </summary>
        internal void SetHidden(bool hidden)
        {
            if (Physical != null)
                Physical.Hidden = hidden;
            if (Visual != null)
                Visual.Hidden = hidden;
            if (Light != null)
                Light.Hidden = hidden;
        }
        #endregion

        #region Update Methods
        internal virtual void Update(int time, RoseEngine engine) { }

        internal virtual void FinalUpdate(int time, RoseEngine engine) { }

        /// <summary>
        /// Physics drives position. Position, sprite and light are copied from the body after each
        /// physics step; without a body nothing moves here.
        /// </summary>
        public void UpdatePhysics()
        {
            if (Physical != null)
            {
                Position = Physical.Position;

                if (Visual != null) { Visual.Position = Position; }

                // Light keeps a fixed offset from the body, for example (10,0) on a body at
                // (100,50) puts the light at (110,50).
                if (Light != null) { Light.Position = Position + LightOffset; }
            }
        }
        internal virtual void Interact(RoseEngine engine) { }
        internal virtual void Destroy(RoseEngine engine) { Active = false; }
        #endregion

        #region Collisions
        internal virtual void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine) { }
        internal virtual void UpdateTerrainCollision(TerrainCollisionEvent collision, RoseEngine engine) { }
        internal virtual void UpdateLiquidCollision(LiquidCollisionEvent collision, RoseEngine engine)
        {
            // Only applies when the collision asks for a velocity fix, and only to bodies that
            // have a velocity.
            if (collision.UseVelocityFix)
            {
                MovingPlatformObject platform = Physical as MovingPlatformObject;

                if (platform != null)
                {
                    // Entering liquid from outside damps motion, for example (4,8) becomes (2,2).
                    if (collision.InitialSubmersion <= LiquidSubmersion.None)
                    {
                        platform.Velocity.X *= LiquidMovementModifier;
                        platform.Velocity.Y *= LiquidMovementModifier * 0.5f;
                    }
                    else if (collision.InitialSubmersion >= LiquidSubmersion.Bottom)
                    {
                        // Leaving liquid restores vertical speed only for airborne bodies (no
                        // platform mode); other bodies keep the damped value.
                        AdvancedPlatformObject advanced = Physical as AdvancedPlatformObject;

                        if (advanced != null && advanced.PlatformMode == PlatformMode.None)
                        {
                            platform.Velocity.Y /= LiquidMovementModifier;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Destroys the object when it is moving out through the boundary it touched. Assumes
        /// Physical is a MovingPlatformObject and throws otherwise.
        /// </summary>
        internal virtual void UpdateBoundary(BoundaryEvent boundaryEvent, RoseEngine engine)
        {
            bool destroy = false;
            MovingPlatformObject movingPlat = (MovingPlatformObject)Physical;

            // A body under gravity is not destroyed at the top, so it can fall back in.
            if ((boundaryEvent.Boundary & PlatformBoundary.Top) != 0)
            {
                destroy = movingPlat.Velocity.Y <= 0 && !movingPlat.UseGravity;
            }
            // With combined flags, later checks overwrite earlier ones: a Bottom+Right hit is
            // decided only by the X velocity.
            if ((boundaryEvent.Boundary & PlatformBoundary.Bottom) != 0)
            {
                destroy = movingPlat.Velocity.Y >= 0;
            }
            if ((boundaryEvent.Boundary & PlatformBoundary.Left) != 0)
            {
                destroy = movingPlat.Velocity.X <= 0;
            }
            if ((boundaryEvent.Boundary & PlatformBoundary.Right) != 0)
            {
                destroy = movingPlat.Velocity.X >= 0;
            }
            if (destroy)
            {
                Destroy(engine);
            }
        }
        #endregion

        #region Lights, Switches and other circumstances
        internal virtual void SetState(bool state) { }

        internal virtual void ToggleState () { }
        #endregion

        #region Reset Methods
        /// <summary>
        /// Returns the level object to the defualt settings.
        /// </summary>
        internal virtual void Reset()
        {
            // Active is restored so that objects destroyed during play come back on reset.
            Active = true;

            if (Physical != null)
                Physical.Reset();
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Loads a RoseObject from a .bmax file.
        /// </summary>
        /// <param name="Stream">The bmax_file</param>
        /// <returns>A new level object</returns>
        internal static RoseObject Load(BMaxStream Stream)
        {
            // The first int selects the subtype. The rest of the stream is read by that subtype's
            // loader, so the field order must match the file writer.
            RoseObjectType type = (RoseObjectType)Stream.ReadInt();
            RoseObject obj = null;

            switch (type)
            {
                case RoseObjectType.Door: obj = RoseDoor.Load(Stream); break;
                case RoseObjectType.Emitter: obj = RoseEmitter.Load(Stream); break;
                case RoseObjectType.Item: obj = RoseItem.Load(Stream); break;
                case RoseObjectType.Laser: obj = RoseLaser.Load(Stream); break;
                case RoseObjectType.Platform: obj = RosePlatform.Load(Stream); break;
                case RoseObjectType.SpawnPoint: obj = RoseSpawnPoint.Load(Stream); break;
                case RoseObjectType.Spitter: obj = RoseSpitter.Load(Stream); break;
                case RoseObjectType.Switch: obj = RoseSwitch.Load(Stream); break;
                case RoseObjectType.Token: obj = RoseToken.Load(Stream); break;
                case RoseObjectType.Trigger: obj = RoseTrigger.Load(Stream); break;
                case RoseObjectType.BlackHole: obj = RoseBlackHole.Load(Stream); break;
                case RoseObjectType.Pulsar: obj = RosePulsar.Load(Stream); break;
                case RoseObjectType.Light: obj = RoseLight.Load(Stream); break;
                case RoseObjectType.Target: obj = RoseTarget.Load(Stream); break;

                // An unknown type reads nothing further and returns null, so the stream position
                // is left just after the type id.
                default: break;
            }

            // Loaded marks the object as specified by the level, as opposed to made at runtime.
            if (obj != null)
                obj.Loaded = true;

            return obj;
        }
        /// <summary>
        /// Creates a RoseObject of the given type
        /// </summary>
        /// <returns>A new level object</returns>
        internal static RoseObject Create(RoseObjectType type, params float[] vars)
        {
            RoseObject obj = null;

            switch (type)
            {
                case RoseObjectType.Door:
                    obj = new RoseDoor(0f);
                    break;

                case RoseObjectType.Emitter:
                    obj = new RoseEmitter();
                    break;

                case RoseObjectType.Item:
                    // Items and tokens come from pools, while other types are constructed fresh.
                    obj = RoseItem.Get(Vector2.Zero, 0);
                    break;

                case RoseObjectType.Laser:
                    obj = new RoseLaser();
                    break;

                case RoseObjectType.Platform:
                    obj = new RosePlatform();
                    break;

                case RoseObjectType.SpawnPoint:
                    obj = new RoseSpawnPoint();
                    break;

                case RoseObjectType.Spitter:
                    obj = new RoseSpitter();
                    break;

                case RoseObjectType.Switch:
                    obj = new RoseSwitch();
                    break;

                case RoseObjectType.Token:
                    obj = RoseToken.Get(true, RoseToken.TokenType.Stable, Vector2.Zero);
                    break;

                case RoseObjectType.Trigger:
                    obj = new RoseTrigger();
                    break;

                case RoseObjectType.BlackHole:
                    obj = new RoseBlackHole();
                    break;

                case RoseObjectType.Pulsar:
                    obj = new RosePulsar();
                    break;

                case RoseObjectType.Light:
                    obj = new RoseLight();
                    break;

                case RoseObjectType.Target:
                    obj = new RoseTarget();
                    break;
            }

            return obj;
        }
        #endregion
    }
    #endregion
}
