/*
 * A rectangular area that only reports collisions. When a RosePlayer touches it while it is off,
 * it switches on and queues its on-script. With a positive reset time it then counts back down,
 * switches off and queues its off-script. With a reset time of zero or less it stays on until
 * SetState, ToggleState or Reset changes it. Load reads position, layer, size, initial state and
 * reset time, then the two script IDs.
 */
using RenraLor;
using Calranix.BMaxStream;

using Microsoft.Xna.Framework;

namespace Rasternauts.Engine
{
	class RoseTrigger : RoseObject
	{
		#region --- Fields ---

		/// <summary>
		/// Reset restores _State from _DefaultState.
		/// </summary>
		private bool _State, _DefaultState;
		private int _Timer, _ResetTime;

		private int _OnScript = -1, _OffScript = -1;

		#endregion

		#region --- Constructors ---

		internal RoseTrigger() : this(Vector2.Zero, false, 1, 1, 0) { }

		internal RoseTrigger(Vector2 position, bool state, float width, float height, int resetTime)
		{
			Physical = new PlatformObject(this);
			Physical.CollisionSupport = CollisionSupport.Report;
			Physical.BoundingArea = new BoundingRect(width, height);
			SetPosition(position);
			_ResetTime = resetTime;
			_State = _DefaultState = state;
		}

		#endregion

		#region --- Methods ---

		/// <summary>
		/// Switching on arms the countdown, and switching off disarms it. Scripts are queued only
		/// by a collision or by the timer running out, never by this method.
		/// </summary>
		internal override void SetState(bool state)
		{
			_State = state;

			if (state)
			{
				_Timer = _ResetTime;
			}
			else
			{
				_Timer = 0;
			}
		}

		internal override void ToggleState()
		{
			SetState(!_State);
		}

		internal override void Update(int time, RoseEngine engine)
		{
			if (_State && _Timer > 0)
			{
				_Timer -= time;

				// Example: with a reset time of 2000 and steps of 16, the timer reaches 0 after
				// 125 updates and the trigger switches off.
				if (_Timer <= 0)
				{
					SetState(false);
					engine.AddScript(_OffScript);
				}
			}
		}

		internal override void UpdateObjectCollision(RoseObject obj, RenraLor.ObjectCollisionEvent collision, RoseEngine engine)
		{
			if (obj is RosePlayer && _State == false)
			{
				SetState(true);
				engine.AddScript(_OnScript);
			}
		}

		internal override void Reset()
		{
			base.Reset();

			_State = _DefaultState;
			_Timer = 0;
		}

		#endregion

		#region --- Loader ---

		internal static RoseTrigger Load(BMaxStream stream)
		{
			float x = stream.ReadFloat();
			float y = stream.ReadFloat();
			int layer = stream.ReadInt();
			float width = stream.ReadFloat();
			float height = stream.ReadFloat();
			bool state = stream.ReadBool();
			int resetTime = stream.ReadInt();

			RoseTrigger trigger = new RoseTrigger(new Vector2(x, y), state, width, height, resetTime);

			trigger.SetLayer(layer);

			trigger._OnScript = stream.ReadInt();
			trigger._OffScript = stream.ReadInt();

			return trigger;
		}

		#endregion
	}
}
