using System;
using Calranix;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts.Engine
{
    /// <summary>
    /// A door that either leads to another door in an area or ends the level; while locked it
    /// cannot be used.
    /// </summary>
    internal class RoseDoor : RoseObject
    {
        #region Constants

        // Door width and height
        private const float DoorWidth = 1.5f;
        private const float DoorHeight = 2f;

        #endregion // Constants

        #region Enumerations

        internal enum DoorType
        {
            Area,
            LevelExit
        }

        /// <summary>
        /// First value of the Door event: Open while the player stands at an unlocked door.
        /// </summary>
        internal enum DoorState
        {
            Closed = 0,
            Open = 1
        }

        internal enum DoorLight
        {
            Red,
            Green,
            Raster,
        }

        #endregion // Enumerations

        #region Instance Fields

        // Door type and door info
        private DoorType _DoorType;
        private byte _DoorInfo;
        private byte _TargetDoor;

        // This is true if the door is locked
        private bool _Locked;
        private DoorLight _Light;

        // Default settings
        private bool _DefaultLocked;
        private DoorLight _DefaultLight;

        // Orientation and scripts
        internal readonly Angle Orientation = Angle.Right;
        internal int EnterScript = -1;
        internal int ExitScript = -1;

        #endregion // Instance Fields

        #region Class Fields

        // Door texture
        private static AnimTexture _Texture;

        // Bounding area
        private static BoundingArea _BoundArea;

        #endregion // Class Fields

        #region Properties

        internal DoorType Type
        {
            get { return _DoorType; }
        }

        internal byte DoorInfo
        {
            get { return _DoorInfo; }
        }

        internal byte TargetDoor
        {
            get { return _TargetDoor; }
        }

        #endregion // Properties

        #region Constructors

        internal RoseDoor(float orientation = 0f)
            : this(Vector2.Zero, orientation)
        {
        }

        #endregion // Constructors

        #region Instance Methods

        // Constructor
        internal RoseDoor(Vector2 position, float orientation = 0f)
            : base()
        {
            // Create a PlatformObject
            Physical = new PlatformObject(this);
            Physical.CollisionSupport = CollisionSupport.Report;

            // Set the bounding area
            Physical.BoundingArea = _BoundArea;

            // Visual object
            CompositeSprite anim = new CompositeSprite(_Texture);

            // The door
            anim.AddObject(new Sprite(_Texture, BlendState.AlphaBlend, SamplerState.LinearClamp));

            // Green light
            anim.AddObject(new Sprite(_Texture, BlendState.Additive, SamplerState.LinearClamp));

            // Red light
            anim.AddObject(new Sprite(_Texture, BlendState.AlphaBlend, SamplerState.LinearClamp));

            // Hide the lights and set defaults
            anim[1].DefaultFrame = 1;
            // Sprite 0 is the door, 1 the additive green light and 2 the red light; frames 1 and 2
            // select each light's image in the texture.
            anim[2].DefaultFrame = 2;
            // Visual must be set before UpdateGraphics, which casts it back to a CompositeSprite.
            Visual = anim;

            // Update the graphics (hide the lights)
            UpdateGraphics();

            // Set position and orientation
            SetPosition(position, Z_Door, 0);
        }

        /// <summary>
        /// Must run before any door is constructed, since the constructor reads the shared texture
        /// and bounding area.
        /// </summary>
        internal static void LoadContent(ContentManager content)
        {
            // Create the bounding area
            _BoundArea = new BoundingRect(DoorWidth, DoorHeight, BoundingAutoHandle.Bottom);

            // Load the texture
            _Texture = new AnimTexture(content.Load<Texture2D>(@"Graphics/Objects/Door"), 96, 128, false);
            // Frames are 96x128 pixels and the handle at (48, 109) sits near the bottom centre, to
            // match the bottom-anchored bounding rect.
            _Texture.SetAllHandles(48, 109);
        }

        internal void SetAreaDoor(byte area, byte targetDoor)
        {
            _DoorType = DoorType.Area;
            _DoorInfo = area;
            _TargetDoor = targetDoor;
        }

        /// <summary>
        /// The target door is left unchanged, since a level exit has no destination door.
        /// </summary>
        internal void SetLevelExitDoor(byte exitCode)
        {

            _DoorType = DoorType.LevelExit;
            _DoorInfo = exitCode;
        }

        #region Call back methods

        // Set the locked state of this door
        internal override void SetState(bool state)
        {
            _Locked = state;
            UpdateGraphics();
        }

        // Toggle the locked state of the door
        internal override void ToggleState()
        {
            SetState(!_Locked);
        }

        #endregion // Call back methods

        // Set the light (red, green, or raster mode)
        internal void SetLight(DoorLight light)
        {
            // Set the light
            _Light = light;
            UpdateGraphics();
        }

        internal void ToggleLight()
        {
            // Raster has no partner, so toggling leaves it as it is; the graphics are then
            // refreshed.
            switch (_Light)
            {
                case DoorLight.Red:
                    _Light = DoorLight.Green;
                    break;

                case DoorLight.Green:
                    _Light = DoorLight.Red;
                    break;
            }

            UpdateGraphics();
        }

        // Perform additional tasks required to update the graphics
        private void UpdateGraphics()
        {
            // Hide or display the lights
            CompositeSprite anim = Visual as CompositeSprite;
            // The red light sprite is shown only while the door is locked.
            anim[2].Hidden = !_Locked;

            // Update the colors
            switch (_Light)
            {
                case DoorLight.Green:
                    Visual.Color = Color.Green;
                    Visual.Mode = LanviVioObject.RenderMode.Object;
                    break;

                case DoorLight.Red:
                    Visual.Color = Color.Red;
                    Visual.Mode = LanviVioObject.RenderMode.Object;
                    break;

                case DoorLight.Raster:
                    // Raster mode replaces the tint, moves the green light sprite to frame 3 and
                    // draws pixel-snapped.
                    Visual.Color = new Color(196, 75, 0);
                    anim[1].DefaultFrame = 3;
                    Visual.Mode = LanviVioObject.RenderMode.Object;
                    Visual.ForcePixelSnap = true;
                    break;
            }
        }

        // Callback method for the call to UpdateCollision
        internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
        {
            // See if the object is a character
            RoseCharacter character = obj as RoseCharacter;

            if (character != null)
            {
                // We need to respond, so make the character aware that this object is interactive
                character.InteractiveObject = this;

                // Any character becomes aware of the door, but only the player at an unlocked door
                // queues the open event.
                if (obj == engine.Player && !_Locked)
                {
                    // Add an event to open the door
                    engine.AddEvent(RoseEventId.Door, (int)DoorState.Open, 0);
                }
            }
        }

        // Interact with the object
        internal override void Interact(RoseEngine engine)
        {
            // Use the door
            if (!_Locked)
            {
                // A locked door ignores the interaction.
                engine.UseDoor(this);
            }
        }

        // Callback method for level reload
        internal override void Reset()
        {
            // Restores the values captured by SetResetPoint, so a level reload undoes in-level
            // lock and light changes.
            base.Reset();

            // Restore default settings
            _Locked = _DefaultLocked;
            _Light = _DefaultLight;

            // Update the graphics
            UpdateGraphics();
        }

        /// <summary>
        /// Captures the current lock and light as the state Reset returns to; Load calls it once
        /// the state has been read.
        /// </summary>
        public void SetResetPoint()
        {
            _DefaultLocked = this._Locked;
            _DefaultLight = _Light;
        }

        // Load from file
        internal static RoseDoor Load(BMaxStream stream)
        {
            // Read position
            float x = stream.ReadFloat();
            float y = stream.ReadFloat();

            // Get the layer
            int layer = stream.ReadInt();

            // Read orientation
            Angle orientation = Angle.FromDegrees(stream.ReadFloat());

            // Create the door
            RoseDoor door = new RoseDoor(new Vector2(x, y), (float)orientation);

            // Set the layer
            door.SetLayer(layer);

            // Read door type
            DoorType type = (DoorType)stream.ReadByte();
            // The target byte is always read, even for level exits, so the following fields stay
            // aligned in the stream.
            byte doorInfo = stream.ReadByte();
            byte targetDoor = stream.ReadByte();

            // Set the door type
            switch (type)
            {
                case DoorType.Area:
                    door.SetAreaDoor(doorInfo, targetDoor);
                    break;

                case DoorType.LevelExit:
                    door.SetLevelExitDoor(doorInfo);
                    break;

                // An unknown type keeps the defaults: an area door with info and target of 0.
                default:
                    break;
            }

            // Field order after the type bytes: enter script, exit script, locked flag, light
            // byte.
            door.EnterScript = stream.ReadInt();
            door.ExitScript = stream.ReadInt();

            // Read state
            door.SetState(stream.ReadBool());

            // Read mode
            door.SetLight((DoorLight)stream.ReadByte());

            // Set the default settings
            door.SetResetPoint();

            return door;
        }

        #endregion Instance Methods
    }
}
