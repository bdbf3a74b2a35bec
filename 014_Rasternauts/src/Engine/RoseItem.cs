/*
 * Manages pooled power-up pickups that a player collects by touching them. LoadContent has to run
 * first, because the constructor reads the static texture and bounding circle and the pool is
 * created there. SetupItemLights then fits a coloured point light to PoolSize pooled items and
 * returns them all. Get and Load hand out an item, place it, and set its sub-type. The sub-type
 * picks both the sprite frame and the light colour. When a RosePlayer collides with an item, the
 * item switches itself off, grants the matching power-up and spawns a spark in its light colour.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Calranix.LanviVio;
using Calranix.Pool;
using RenraLor;
using Calranix.BMaxStream;

namespace Rasternauts.Engine
{
	class RoseItem : RoseObject
	{
		/// <summary>
		/// Radius of the single BoundingCircle that LoadContent creates and every item shares.
		/// </summary>
		private const float ItemRadius = 0.41666666f;

		/// <summary>
		/// Declaration order fixes each value: sub-type 0 is Shield and 4 is Pop. The same number
		/// is also the sprite frame chosen in UpdateGraphics.
		/// </summary>
		internal enum PowerUp
		{
			Shield,
			Speed,
			Power,
			Bubble,
			Pop
		}

		#region Constants
		const int Items = 3;
		/// <summary>
		/// Also the number of items SetupItemLights takes from the pool and fits with a light.
		/// </summary>
		const int PoolSize = 20; // max
		/// <summary>
		/// Uniform scale applied to each item's light sprite.
		/// </summary>
		const float ItemLightRadius = 5f;
		#endregion

		#region Fields
		int _SubType;
		#endregion

		#region Accessors
		public int SubType
		{
			get { return _SubType; }
		}
		#endregion

		#region Static Objects
		static AnimTexture _Texture;
		static BoundingArea _BoundArea;
		#endregion

		#region Pool
		static Pool<RoseItem> _Pool;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Uses the static _BoundArea and _Texture, so these must already be loaded. All items
		/// point at the same bounding-area instance.
		/// </summary>
		public RoseItem()
		{
			//graphics - getting numbered frames from texture - no animation
			Physical = new PlatformObject(this);
			Physical.BoundingArea = _BoundArea;

			Visual = new Sprite(_Texture, 0);
			Visual.BlendState = BlendState.AlphaBlend;
			Visual.SamplerState = SamplerState.PointClamp;
			Visual.ForcePixelSnap = true;

			SetPosition(Vector2.Zero, Z_Item, 0);
			Physical.CollisionSupport = CollisionSupport.Report;
		}

		private void Setup(Vector2 position, int subType)
		{
			// Items are placed again at the item depth, on layer 0, with their new position. Load
			// can override this afterwards.
			SetPosition(position, Z_Item, 0);
			SetItemType(subType);
		}
		#endregion

		#region Factory
		/// <summary>
		/// Returns null when the pool has no free item. Initialise runs before Setup, so its reset
		/// cannot undo the new position and type.
		/// </summary>
		public static RoseItem Get(Vector2 position, int subType = 0)
		{
			RoseItem item = _Pool.Get();
			if (item != null)
			{
				item.Initialise();
				item.Setup(position, subType);
			}
			return item;
		}
		/// <summary>
		/// Runs the base cleanup before handing the item back to the pool for reuse.
		/// </summary>
		public override void Return()
		{
			base.Return();
			_Pool.Return(this);
		}
		public static PoolMetric GetPoolMetrics()
		{
			return _Pool.GetMetrics();
		}

		public override void Initialise()
		{
			base.Initialise(); // reset before daisy chain constructors
		}
		#endregion

		#region Setup Functions
		internal void SetItemType(int subType)
		{
			_SubType = subType;
			UpdateGraphics();
		}
		#endregion

		#region Content
		internal static void LoadContent(ContentManager content)
		{
			_BoundArea = new BoundingCircle(ItemRadius);
			_Texture = new AnimTexture(content.Load<Texture2D>(@"Graphics/Objects/Power Ups"), 72, 72, false);
			_Texture.SetAllHandles(36f, 36f);
			_Pool = new Pool<RoseItem>(PoolSize, false, true, true);
		}

		/// <summary>
		/// Called after LoadContent. UpdateGraphics writes Light.Color, so items need these lights
		/// before Get sets their type.
		/// </summary>
		internal static void SetupItemLights()
		{
			for (int i = 0; i < PoolSize; i++)
			{
				RoseItem item = _Pool.Get();
				LanviVioObject light = RoseLight.CreateLight(RoseLight.LightGraphics.Raster, RoseLight.LightType.Point, RoseLight.LightSize.Small);
				((Sprite)light).Scale = new Vector2(ItemLightRadius);
				light.Mode = LanviVioObject.RenderMode.Light;
				item.Light = light;
			}
			// Returning every item makes later Get calls hand out items that already carry a
			// light.
			_Pool.ReturnAll();
		}
		#endregion

		#region Update
		/// <summary>
		/// The frame is always set. A sub-type outside 0–4 matches no case and keeps the previous
		/// light colour.
		/// </summary>
		private void UpdateGraphics()
		{
			((Sprite)Visual).DefaultFrame = SubType;
			switch ((PowerUp)SubType)
			{
				case PowerUp.Shield:
					Light.Color = new Color(0, 255, 0);
					break;
				case PowerUp.Speed:
					Light.Color = new Color(0, 127, 255);
					break;
				case PowerUp.Power:
					Light.Color = new Color(255, 0, 0);
					break;
				case PowerUp.Bubble:
					Light.Color = new Color(255, 255, 0);
					break;
				case PowerUp.Pop:
					Light.Color = new Color(255, 0, 255);
					break;
			}
		}
		#endregion

		// nothing happening in update at the mo
		internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
		{
			// fall back collision
			if (obj is RosePlayer)
			{
				// Clearing Active takes the item out of play. The spark below reuses the light
				// colour chosen for this sub-type.
				Active = false;
				((RosePlayer)obj).PowerUp(engine, (PowerUp)SubType);
				engine.EffectsManager.CreateTokenCollectSpark(Position, Light.Color);
			}
		}

		/// <summary>
		/// Reads, in this order: X, Y, layer as an int, and sub-type as one byte. SetLayer runs
		/// after Get, so it replaces the layer 0 that Setup assigned.
		/// </summary>
		internal static RoseItem Load(BMaxStream stream)
		{
			float posX = stream.ReadFloat();
			float posY = stream.ReadFloat();
			int itemLayer = stream.ReadInt();
			int subType = stream.ReadByte();

			RoseItem item = RoseItem.Get(new Vector2(posX, posY), subType);
			item.SetLayer(itemLayer);
			return item;
		}
	}
}
