/*
 * Runs a laser hazard that switches on and off on a timer and hurts the player on contact. The
 * constructor sets the position first, then SetAxis uses it to build the endpoint, bounding box
 * and particle emitter. Update counts _Timer down through an on phase and then an off phase.
 * EnableLaser and DisableLaser switch collision reporting only when the state changes, and
 * UpdateObjectCollision deals damage only while the beam is on.
 */
using System;
using Calranix;
using AllaLin;
using Calranix.LanviVio;
using RenraLor;
using Calranix.BMaxStream;
using Microsoft.Xna.Framework;

namespace Rasternauts.Engine
{
	class RoseLaser : RoseObject
	{
		private const float LaserDamage = 1;
		private const float LaserWidth = 0.2f;
		private const CollisionSupport LaserCollision = CollisionSupport.Report;

		private bool _State;
		private int _OnTime, _OffTime, _Timer;
		private Color _Color;
		private Vector2 _EndPoint;
		private Axis _Axis;

		private float _Length;

		private bool _DefaultState;
		private int _DefaultTimer;

		/// <summary>
		/// Starts true to match the LaserCollision set in the constructor, so the enable and
		/// disable guards write CollisionSupport only on a real change.
		/// </summary>
		private bool _LaserOn = true;

		/// <summary>
		/// These defaults give offTime 0, and Update's test Math.Abs(_Timer) &lt; 0 can never pass,
		/// so such a beam never switches off while its state is true.
		/// </summary>
		internal RoseLaser()
			: this(Axis.X, 1, Color.White, true,  1, 0, 1)
		{
		}

		internal RoseLaser(Axis axis, float length, Color color, bool state, int onTime, int offTime, int startTime)
			: this(Vector2.Zero, axis, length, color, state, onTime, offTime, startTime)
		{
		}

		internal RoseLaser(Vector2 position, Axis axis, float length, Color color, bool state, int onTime, int offTime, int startTime)
		{
			Physical = new PlatformObject(this);
			Physical.CollisionSupport = LaserCollision;

			_Axis = axis;
			_Length = length;

			_Color = color;

			// Must come before SetAxis, which reads Position to place the endpoint and the
			// emitter.
			SetPosition(position, 0, 0);
			_State = _DefaultState = state;
			_OnTime = onTime;
			_OffTime = offTime;
			_Timer = _DefaultTimer = startTime;
			SetAxis(axis);
		}

		public override void Return()
		{
			base.Return();
			((Emitter)Visual).Return();
		}

		private void SetAxis(Axis axis)
		{
			// An X beam runs from Position toward positive X and a Y beam toward positive Y, which
			// the particle setup draws as Angle.Down; any other axis leaves the endpoint and
			// bounding area as they were.
			switch (axis)
			{
				case Axis.X:
					_EndPoint = new Vector2(Position.X + _Length, Position.Y);
					Physical.BoundingArea = new BoundingRect(_Length, LaserWidth, BoundingAutoHandle.Left);
					break;

				case Axis.Y:
					_EndPoint = new Vector2(Position.X, Position.Y + _Length);
					Physical.BoundingArea = new BoundingRect(LaserWidth, _Length, BoundingAutoHandle.Top);
					break;
			}
			SetupParticles();
		}

		private void SetupParticles()
		{
			Vector2 position = Position;
			Angle angle = Angle.Zero;
			switch (_Axis)
			{
				case Axis.Y:
					position.Y += LaserWidth;
					angle = Angle.Down;
					break;

				case Axis.X:
					position.X += LaserWidth;
					angle = Angle.Right;
					break;
			}
			// The beam's particles, the visual that Return hands back.
			Visual = RoseParticle.CreateEmitter(position, EmitterType.Trail, ParticleType.Trail, LaserWidth, angle, _Color);
		}


		#region State Control

		internal override void ToggleState()
		{
			SetState(!_State);
		}

		internal override void SetState(bool state)
		{
			_State = state;
			// Turning off only clears _State, and the next Update drops collision; turning on
			// restarts a full on phase.
			if (state)
			{
				_Timer = _OnTime;
				EnableLaser();
			}
		}

		#endregion

		internal override void Reset()
		{
			base.Reset();

			_State = _DefaultState;
			_Timer = _DefaultTimer;
			// The beam is enabled even when the default state is off; the next Update then
			// disables it.
			EnableLaser();
		}

		internal override void Update(int time, RoseEngine engine)
		{
			if (_State)
			{
				_Timer -= time;
				// Example with onTime 100, offTime 50 and 20 per tick: the beam goes off when
				// _Timer reaches 0 and stays off through -40; at -60 the timer gains 150 to become
				// 90 and the beam turns back on.
				if (_Timer <= 0)
				{
					if (Math.Abs(_Timer) < _OffTime)
					{
						DisableLaser();
					}
					else
					{
						_Timer += _OffTime + _OnTime;
						EnableLaser();
					}
				}
			}
			else
			{
				DisableLaser();
			}
		}

		private void DisableLaser()
		{
			if (_LaserOn)
			{
				Physical.CollisionSupport = CollisionSupport.None;
				_LaserOn = false;
			}
		}

		private void EnableLaser()
		{
			if (!_LaserOn)
			{
				Physical.CollisionSupport = LaserCollision;
				_LaserOn = true;
			}
		}

		internal override void UpdateObjectCollision(RoseObject obj, ObjectCollisionEvent collision, RoseEngine engine)
		{
			if (_LaserOn && obj is RosePlayer)
			{
				((RosePlayer)obj).Hit(new HitPoints(LaserDamage), collision.Angle(Physical), engine);
			}
		}

		internal static RoseLaser Load(BMaxStream stream)
		{
			// The stream must hold position, layer, state, axis byte, length, then the on, off and
			// start times, then the colour.
			float x = stream.ReadFloat();
			float y = stream.ReadFloat();
			int layer = stream.ReadInt();

			bool state = stream.ReadBool();

			Axis axis = (Axis)stream.ReadByte();
			float length = stream.ReadFloat();

			int onTime = stream.ReadInt();
			int offTime = stream.ReadInt();
			int startTime = stream.ReadInt();

			Color color = stream.ReadColor();

			RoseLaser laser = new RoseLaser(new Vector2(x, y), axis, length, color, state, onTime, offTime, startTime);
			laser.SetLayer(layer);
			return laser;
		}
	}
}
