/*
 * A placed level object that pairs a particle-emitter visual with a small circular body whose
 * collisions are reported to UpdateObjectCollision, where characters take damage. Load reads its
 * fields from a level stream and builds it through the full constructor. Return releases both the
 * base object and the emitter visual.
 */
using RenraLor;
using AllaLin;
using Calranix.Pool;
using Calranix.LanviVio;
using Calranix.BMaxStream;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rasternauts.Engine
	{
	#region RoseEmitter
	internal class RoseEmitter:RoseObject
		{
		#region Constants
		private const float SizeProjection = 160.0f/1024.0f;
		private const int ParticleDamage = 1;
		#endregion

		#region Fields
		private EmitterType _EmitterType;
		private Color _Color;
		private float _Size;
		private Angle _Angle;
		private float _SpawnDistance;
		private float _TravelDistance;
		#endregion

		#region Constructor
		/// <summary>
		/// Defaults: a Fire emitter at the origin in orange (255,180,0), with size 1 and zero angle
		/// and distances.
		/// </summary>
		internal RoseEmitter():this(Vector2.Zero,EmitterType.Fire,new Color(255,180,0))
			{
			}
		
		internal RoseEmitter(Vector2 position,EmitterType type,Color color,float size = 1.0f,double angle = 0.0,float spawnDistance = 0.0f,float travelDistance = 0.0f)
			{
			Physical = new PlatformObject(this);
			Physical.CollisionSupport = CollisionSupport.Report;
			_EmitterType = type;
			_Color = color;
			_Size = size;
			_Angle = (Angle)angle;
			_SpawnDistance = spawnDistance;
			_TravelDistance = travelDistance;
			// The visual is the emitter that Return hands back; a Sun burns fire particles, the
			// other types the particles of the same name.
			ParticleType particle = (type == EmitterType.Sun) ? ParticleType.Fire : (ParticleType)System.Enum.Parse(typeof(ParticleType), type.ToString());
			Visual = RoseParticle.CreateEmitter(position,type,particle,_Size,_Angle,_Color,_SpawnDistance);
			
			SetPosition(position,Z_Emitter,0);
			// The collision radius scales with size: size 1 gives 160/1024 = 0.15625, size 2 gives
			// 0.3125.
			Physical.BoundingArea = new BoundingCircle(SizeProjection * _Size);
			}
		#endregion

		#region RoseObject Implementation
		public override void Return()
			{
			base.Return();
			((Emitter)Visual).Return();
			}

		internal override void UpdateObjectCollision(RoseObject obj,ObjectCollisionEvent collision,RoseEngine engine)
			{
			// Each RoseCharacter in a reported collision takes ParticleDamage (1), hit at the
			// collision's angle relative to this body. Other objects are ignored.
			if (obj is RoseCharacter)
				((RoseCharacter)obj).Hit(new HitPoints(ParticleDamage),collision.Angle(Physical),engine);
			}

		/// <summary>
		/// Reads in level-format order: x, y, layer, type byte, color, size, angle in degrees,
		/// spawn distance, travel distance. Reading out of order shifts every later value.
		/// </summary>
		internal static RoseEmitter Load(BMaxStream stream)
			{
			Angle angle;
			float x = stream.ReadFloat();
			float y = stream.ReadFloat();
			int layer = stream.ReadInt();
			EmitterType emitterType = (EmitterType)stream.ReadByte();
			Color color = stream.ReadColor();
			float size = stream.ReadFloat();
			angle = Angle.FromDegrees(stream.ReadFloat());
			float spawnDistance = stream.ReadFloat();
			float travelDistance = stream.ReadFloat();

			RoseEmitter emitter = new RoseEmitter(new Vector2(x,y),emitterType,color,size,(double)angle,spawnDistance,travelDistance);
			// The layer from the file is applied after construction; the constructor does not take
			// one.
			emitter.SetLayer(layer);
			return emitter;
			}
		#endregion
		}
	#endregion
	}
