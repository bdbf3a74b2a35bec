/*
 * A target object that can patrol horizontally between two x bounds while active. The first hit
 * deactivates it, switches its sprite frame, and can queue a level script and set a level flag
 * bit. Load builds a target from level-stream fields and keeps the loaded state and direction as
 * defaults for Reset. The texture and bounding circle are static and shared, so LoadContent must
 * run before any target is constructed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Calranix.BMaxStream;
using AllaLin;
using RenraLor;
using Calranix.Pool;
using Calranix.LanviVio;

namespace Rasternauts.Engine
	{
	#region RoseTarget
	internal class RoseTarget:RoseObject
		{
		#region Constants
		private const float TargetRadius = 1.0f / 3.0f;
		private const float MoveSpeed = 3;
		#endregion

		#region Static Fields
		private static AnimTexture _Texture;
		private static BoundingArea _BoundArea;
		#endregion

		#region Fields
		private int _FlagBit;
		/// <summary>
		/// True means active: sprite frame 1, moving if enabled, and able to be hit.
		/// </summary>
		private bool _State = true;
		private bool _Moving;
		/// <summary>
		/// True means heading toward _MinX (negative x); false means heading toward _MaxX.
		/// </summary>
		private bool _Direction;

		/// <summary>
		/// -1 means none; Hit skips the script or flag when its value is -1.
		/// </summary>
		private int _Script = -1;
		private int _Flag = -1;

		private int _MinX;
		private int _MaxX;
		private float _Speed = MoveSpeed;

		private bool _DefaultState = true;
		private bool _DefaultDirection;
		#endregion

		#region Constructor
		public RoseTarget()
			{
			// Gravity is off, so only the horizontal velocity set in Update moves the target.
			MovingPlatformObject physical = new MovingPlatformObject(this);
			Physical = physical;
			physical.UseGravity = false;
			Physical.BoundingArea = _BoundArea;

			Visual = new Sprite(_Texture);
			Visual.BlendState = BlendState.AlphaBlend;
			Visual.SamplerState = SamplerState.PointClamp;
			Visual.ForcePixelSnap = true;
			Setup(Vector2.Zero);
			Physical.CollisionSupport = CollisionSupport.Report;
			}

		private void Setup(Vector2 position)
			{
			SetPosition(position,Z_Target,0);
			}
		#endregion

		#region Internal Methods
		internal override void SetState(bool state)
			{
			_State = state;
			UpdateGraphics();
			}

		private void SetMoving(bool moving,bool direction,float speed,int minX,int maxX)
			{
			_Moving = moving;
			_Direction = direction;
			_Speed = speed;
			_MinX = minX;
			_MaxX = maxX;
			}
		#endregion

		#region Static Methods
		internal static void LoadContent(ContentManager content)
			{
			_BoundArea = new BoundingCircle(TargetRadius);
			_Texture = new AnimTexture(content.Load<Texture2D>(@"Graphics/Objects/Target"),72,72,false);
			_Texture.SetAllHandles(36,36);
			}
		#endregion

		#region Private Methods
		private void UpdateGraphics()
			{
			((Sprite)Visual).DefaultFrame = _State ? 1 : 0;
			}
		#endregion

		#region RoseObject Implementation
		internal override void Update(int time,RoseEngine engine)
			{
			Vector2 velocity;

			// Inactive or non-moving targets get zero velocity, so a hit target stops where it was
			// hit. Example: min 2, max 10, speed 3, heading left at x 1.5 gives velocity +3 and
			// flips the heading to right. It keeps +3 until x reaches 10, then flips back.
			if (_Moving && _State)
				{
				if (_Direction)
					{
					if (Position.X > _MinX)
						velocity = new Vector2(-_Speed,0);
					else
						{
						velocity = new Vector2(_Speed,0);
						_Direction = false;
						}
					}
				else  if (Position.X < _MaxX)
					velocity = new Vector2(_Speed,0);
				else
					{
					velocity = new Vector2(-_Speed,0);
					_Direction = true;
					}
				}
			else
				velocity = Vector2.Zero;
			
			((MovingPlatformObject)Physical).Velocity = velocity;
			}

		internal bool Hit(RoseEngine engine)
			{
			// Returns true only for the hit that deactivates the target. Later hits on an inactive
			// target do nothing and return false, so the script and flag fire at most once until
			// Reset restores the state.
			bool hitState = false;
			if (_State)
				{
				SetState(false);
				hitState = true;

				if (_Script != -1)
					engine.AddScript(_Script);
				if (_Flag != -1)
					engine.Level.SetFlag(_Flag,_FlagBit,true);
				}
			return hitState;
			}

		internal static RoseTarget Load(BMaxStream stream)
			{
			float x;
			float y;
			int layer;
			bool state;
			bool moving;
			bool direction;
			int minX;
			int maxX;
			float speed;
			int script;
			int flag;
			byte flagBit;

			x = stream.ReadFloat();
			y = stream.ReadFloat();
			layer = stream.ReadInt();

			state = stream.ReadBool();
			moving = stream.ReadBool();
			direction = stream.ReadBool();
			minX = stream.ReadInt();
			maxX = stream.ReadInt();
			speed = stream.ReadFloat();

			script = stream.ReadInt();
			flag = stream.ReadInt();
			// The flag bit is stored as a single byte in the level data.
			flagBit = stream.ReadByte();

			// SetState also refreshes the sprite frame. The loaded speed replaces the MoveSpeed
			// default.
			RoseTarget target = new RoseTarget();
			target.SetPosition(new Vector2(x,y));
			target.SetLayer(layer);
			
			target.SetState(state);
			target.SetMoving(moving,direction,speed,minX,maxX);
			target._Script = script;
			target._Flag = flag;
			target._FlagBit = flagBit;
			target._DefaultState = state;
			target._DefaultDirection = direction;

			return target;
			}

		/// <summary>
		/// The loaded state and direction are kept as the defaults, so a reset restores the
		/// ones from the level file.
		/// </summary>
		internal override void Reset()
			{
			base.Reset();
			SetState(_DefaultState);
			_Direction = _DefaultDirection;
			}
		#endregion
		}
	#endregion
	}
