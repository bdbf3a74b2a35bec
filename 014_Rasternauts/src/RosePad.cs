/*
 * Turns raw input into game actions through three scheme pads (mouse, keyboard, joypad) indexed by
 * ControlMethod, plus a gameplay system pad for pause and scene skip and a speech pad for skipping
 * speech. SetControlMethod picks the current pad, and queries such as Jump, Move and Aim read only
 * that pad. Where one physical input is bound to more than one action, the binding is kept as a
 * ControlMap handle. The Set*System methods and SetControlMethod then turn those handles on or off
 * instead of remapping. The constructor must run the setup methods before SetControlMethod,
 * because SetControlMethod toggles handles that SetupSystemPads creates.
 */
using System;

using Calranix;
using AllaLin;
using Calranix.Pad;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Rasternauts
{
	public class RosePad
	{
		private const int JumpButton = 0;
		private const int FireButton = 1;
		private const int RunButton = 2;
		private const int InteractButton = 3;
		private const int AimLeftButton = 4;
		private const int AimRightButton = 5;

		private const int MoveStick = 0;
		private const int AimStick = 1;
		private const int LookStick = 2;

		private const int GamePause = 0;
		private const int GameSkipScene = 1;

		private const int SpeechSkip = 0;

		/// <summary>
		/// Indexed by (int)ControlMethod: 0 mouse, 1 keyboard, 2 joypad. Only the joypad pad uses
		/// the given player index.
		/// </summary>
		private CalranixPad[] _Pads;

		private CalranixPad _CurrentPad;

		// Two system pads for paused or menu state
		private CalranixPad _GameplayPad;
		private CalranixPad _SpeechPad;

		private ControlMethod _Controls;

		public bool SingleAimLocking = true;
		public ControlMethod Controls { get { return _Controls; } }

		/// <summary>
		/// Setting this enables the current pad and disables the other two scheme pads, and leaves
		/// the system pads untouched.
		/// </summary>
		public bool Enabled
		{
			get
			{
				if (_CurrentPad == null) return false;
				return _CurrentPad.Enabled;
			}
			set
			{
				foreach (CalranixPad pad in _Pads)
				{
					if (pad == _CurrentPad) pad.Enabled = value;
					else pad.Enabled = false;
				}
			}
		}

		public CalranixPad SpeechPad { get { return _SpeechPad; } }

		public enum ControlMethod : int { Mouse = 0, Keyboard, Joypad }
		public enum LeftStickControl : int { Movement = 0, Aiming }
		public enum FaceButtonSystem : int { XToShoot = 0, BToShoot, Simultaneous }
		public enum ShoulderButtonSystem : int { TwinAiming = 0, LeftAim, RightAim }

		// Joystick
		private ControlMap _LeftStickMovement;
		private ControlMap _LeftStickAiming;

		// Face Buttons
		private ControlMap _XShoot;
		private ControlMap _XRun;
		private ControlMap _BShoot;
		private ControlMap _BRun;

		// Shoulder Buttons
		private ControlMap _LBAim;
		private ControlMap _RBAim;
		private ControlMap _LBRun;
		private ControlMap _RBRun;

		public LeftStickControl LeftStick;
		public FaceButtonSystem FaceButtons;
		public ShoulderButtonSystem ShoulderButtons;

		// System Pads
		private ControlMap _KeyboardPause;
		private ControlMap _JoypadPause;
		private ControlMap _MouseSkip;
		private ControlMap _KeyboardSkip;
		private ControlMap _JoypadSkip;
		private ControlMap _MouseSpeech;
		private ControlMap _KeyboardSpeech;
		private ControlMap _JoypadSpeech;

		// Runtime Variables
		private Vector2 _AimPosition;

		public RosePad(PlayerIndex index)
		{
			_Pads = new CalranixPad[3];
			_Pads[0] = new CalranixPad(PlayerIndex.One, 6, 2, false);
			_Pads[1] = new CalranixPad(PlayerIndex.One, 6, 2, false);
			_Pads[2] = new CalranixPad(index, 6, 2, false);

			SetupMouse();
			SetupKeyboard();
			SetupJoypad();
			SetupSystemPads(index);

			SetControlMethod(ControlMethod.Keyboard);
		}

		public void SetControlMethod(ControlMethod controls)
		{
			_Controls = controls;
			// Read before switching, so the old pad's enabled state carries over to the new one.
			// In the constructor no pad is current yet, so this reads false and all three pads
			// start disabled.
			bool wasEnabled = Enabled;
			_CurrentPad = _Pads[(int)controls];
			Enabled = wasEnabled;

			// Only the active scheme's skip and speech bindings stay live. The Escape pause
			// binding is never toggled, while the Start pause binding follows the joypad scheme.
			_MouseSkip.Enabled = (controls == ControlMethod.Mouse);
			_MouseSpeech.Enabled = (controls == ControlMethod.Mouse);

			_KeyboardSkip.Enabled = (controls == ControlMethod.Keyboard);
			_KeyboardSpeech.Enabled = (controls == ControlMethod.Keyboard);

			_JoypadPause.Enabled = (controls == ControlMethod.Joypad);
			_JoypadSkip.Enabled = (controls == ControlMethod.Joypad);
			_JoypadSpeech.Enabled = (controls == ControlMethod.Joypad);
		}

		public bool SetVibration(int time, CalranixPad.VibrationSpeed speed)
		{
			return _CurrentPad.SetVibration(time, speed);
		}

		public void Flush()
		{
			foreach (CalranixPad pad in _Pads)
			{
				pad.Flush();
			}
		}

		private void SetupSystemPads(PlayerIndex index)
		{
			_GameplayPad = new CalranixPad(index, 4, 0, false);
			_SpeechPad = new CalranixPad(index, 2, 0, false);

			// Each handle is kept so SetControlMethod can enable it per scheme and the
			// Set*Controls methods can remove and replace it.
			_KeyboardPause = _GameplayPad.Button[GamePause].MapKey(Keys.Escape);
			_JoypadPause = _GameplayPad.Button[GamePause].MapButton(Buttons.Start);

			_MouseSkip = _GameplayPad.Button[GameSkipScene].MapKey(Keys.Enter);
			_KeyboardSkip = _GameplayPad.Button[GameSkipScene].MapKey(Keys.Enter);
			_JoypadSkip = _GameplayPad.Button[GameSkipScene].MapButton(Buttons.Y);

			_MouseSpeech = _SpeechPad.Button[SpeechSkip].MapKey(Keys.Space);
			_KeyboardSpeech = _SpeechPad.Button[SpeechSkip].MapKey(Keys.Space);
			_JoypadSpeech = _SpeechPad.Button[SpeechSkip].MapButton(Buttons.A);
		}

		public void EnableSystemPads(bool enable)
		{
			_GameplayPad.Enabled = enable;
			_SpeechPad.Enabled = enable;
		}

		/// <summary>
		/// Unlike EnableSystemPads, this leaves the speech pad as it is.
		/// </summary>
		public void EnableGameplayStatePad(bool enable)
		{
			_GameplayPad.Enabled = enable;
		}

		public bool IsConnected()
		{
			// Only the joypad scheme can report a disconnect; mouse and keyboard always count as
			// connected.
			if (_Controls == ControlMethod.Joypad)
			{
				return _CurrentPad.IsConnected;
			}
			return true;
		}

		#region Joypad

		private void SetupJoypad()
		{
			CalranixPad pad = _Pads[2];

			// The move stick takes the D-pad and the left thumbstick, and the aim stick takes both
			// thumbsticks. SetLeftStickControl keeps just one of the two left-thumbstick handles
			// live.
			pad.Stick[MoveStick].MapDPad();
			_LeftStickMovement = pad.Stick[MoveStick].MapThumbStick(ThumbStick.Left);
			pad.Stick[MoveStick].UseScreenCoordinates = true;
			pad.Stick[MoveStick].FlushLock = false;
			pad.Stick[MoveStick].Analogue = true;

			_LeftStickAiming = pad.Stick[AimStick].MapThumbStick(ThumbStick.Left);
			pad.Stick[AimStick].MapThumbStick(ThumbStick.Right);
			pad.Stick[AimStick].UseScreenCoordinates = true;
			pad.Stick[AimStick].FlushLock = false;
			pad.Stick[AimStick].Analogue = true;

			pad.Button[JumpButton].MapButton(Buttons.A);
			// Fire and run are both bound to X and to B, and run is also bound to both shoulders.
			// The Set*System calls at the end of this method must run to disable the unwanted
			// bindings.
			_XShoot = pad.Button[FireButton].MapButton(Buttons.X);
			_BShoot = pad.Button[FireButton].MapButton(Buttons.B);
			pad.Button[FireButton].MapButton(Buttons.LeftTrigger);
			pad.Button[FireButton].MapButton(Buttons.RightTrigger);

			_BRun = pad.Button[RunButton].MapButton(Buttons.B);
			_XRun = pad.Button[RunButton].MapButton(Buttons.X);
			_LBRun = pad.Button[RunButton].MapButton(Buttons.LeftShoulder);
			_RBRun = pad.Button[RunButton].MapButton(Buttons.RightShoulder);

			pad.Button[InteractButton].MapButton(Buttons.Y);

			_LBAim = pad.Button[AimLeftButton].MapButton(Buttons.LeftShoulder);
			_RBAim = pad.Button[AimRightButton].MapButton(Buttons.RightShoulder);

			SetLeftStickControl(LeftStickControl.Movement);
			SetFaceButtonSystem(FaceButtonSystem.XToShoot);
			SetShoulderButtonSystem(ShoulderButtonSystem.TwinAiming);
		}

		public void SetLeftStickControl(LeftStickControl control)
		{
			switch (control)
			{
				case LeftStickControl.Movement:
					_LeftStickMovement.Enabled = true;
					_LeftStickAiming.Enabled = false;

					break;
				case LeftStickControl.Aiming:
					_LeftStickMovement.Enabled = false;
					_LeftStickAiming.Enabled = true;

					break;
			}

			LeftStick = control;
		}

		public void SetFaceButtonSystem(FaceButtonSystem system)
		{
			switch (system)
			{
				// With XToShoot, X fires and B runs; BToShoot swaps them; Simultaneous leaves both
				// buttons firing and running.
				case FaceButtonSystem.XToShoot:

					_XShoot.Enabled = true;
					_BRun.Enabled = true;

					_BShoot.Enabled = false;
					_XRun.Enabled = false;

					break;

				case FaceButtonSystem.BToShoot:

					_BShoot.Enabled = true;
					_XRun.Enabled = true;

					_XShoot.Enabled = false;
					_BRun.Enabled = false;

					break;

				case FaceButtonSystem.Simultaneous:

					_BShoot.Enabled = true;
					_XShoot.Enabled = true;

					_BRun.Enabled = true;
					_XRun.Enabled = true;

					break;
			}

			FaceButtons = system;
		}

		public void SetShoulderButtonSystem(ShoulderButtonSystem system)
		{
			// TwinAiming gives LB and RB to the two aim buttons with no shoulder run. LeftAim
			// keeps LB aiming and makes RB run, and RightAim does the reverse.
			switch (system)
			{
				case ShoulderButtonSystem.TwinAiming:
					_LBAim.Enabled = true;
					_RBAim.Enabled = true;

					_LBRun.Enabled = false;
					_RBRun.Enabled = false;

					break;

				case ShoulderButtonSystem.LeftAim:
					_LBAim.Enabled = true;
					_RBRun.Enabled = true;

					_LBRun.Enabled = false;
					_RBAim.Enabled = false;
					break;

				case ShoulderButtonSystem.RightAim:
					_LBRun.Enabled = true;
					_RBAim.Enabled = true;

					_LBAim.Enabled = false;
					_RBRun.Enabled = false;

					break;
			}

			ShoulderButtons = system;
		}
		#endregion

		#region Keyboard

		private void SetupKeyboard()
		{
			CalranixPad pad = _Pads[1];

			pad.Stick[MoveStick].UseScreenCoordinates = true;
			pad.Stick[MoveStick].FlushLock = false;

			pad.Stick[AimStick].UseScreenCoordinates = true;
			pad.Stick[AimStick].FlushLock = false;

			pad.AllowVibration = false;
		}

		/// <summary>
		/// Expects at least 11 keys: 0-3 up, down, left, right; 4 jump; 5 fire; 6 run; 7 both aim
		/// buttons; 8 interact; 9 speech skip; 10 scene skip.
		/// </summary>
		public void SetKeyboardControls(Keys[] controls)
		{
			CalranixPad pad = _Pads[1];
			pad.ClearMapping();

			pad.Stick[0].MapKey(controls[0], StickDirection.Up);
			pad.Stick[0].MapKey(controls[1], StickDirection.Down);
			pad.Stick[0].MapKey(controls[2], StickDirection.Left);
			pad.Stick[0].MapKey(controls[3], StickDirection.Right);

			pad.Button[0].MapKey(controls[4]); // Jump
			pad.Button[1].MapKey(controls[5]); // Fire
			pad.Button[2].MapKey(controls[6]); // Run
			pad.Button[4].MapKey(controls[7]);
			pad.Button[5].MapKey(controls[7]);
			pad.Button[3].MapKey(controls[8]); // Interact

			// Now remap the system controls
			_GameplayPad.Button[1].RemoveMapping(_KeyboardSkip);
			// The old handle is removed first, and the new one is stored so later SetControlMethod
			// calls toggle the current binding.
			_KeyboardSkip = _GameplayPad.Button[1].MapKey(controls[10]);

			_SpeechPad.Button[0].RemoveMapping(_KeyboardSpeech);
			_KeyboardSpeech = _SpeechPad.Button[0].MapKey(controls[9]);
		}

		#endregion

		#region Mouse

		private void SetupMouse()
		{
			CalranixPad pad = _Pads[0];

			pad.Stick[MoveStick].UseScreenCoordinates = true;
			pad.Stick[MoveStick].FlushLock = false;

			pad.Stick[AimStick].UseScreenCoordinates = true;
			pad.Stick[AimStick].FlushLock = false;

			pad.AllowVibration = false;
		}

		/// <summary>
		/// Each entry is Keys or MouseButton, and anything not Keys is cast to MouseButton. The
		/// layout differs from the keyboard one: 0-3 directions, 4 jump, 5 fire, 6 run, 7 interact,
		/// 8 speech skip, 9 scene skip, and no aim buttons are bound.
		/// </summary>
		public void SetMouseControls(Enum[] controls)
		{
			CalranixPad pad = _Pads[0];
			pad.ClearMapping();

			MapMouseStick(0, StickDirection.Up, controls[0]);
			MapMouseStick(0, StickDirection.Down, controls[1]);
			MapMouseStick(0, StickDirection.Left, controls[2]);
			MapMouseStick(0, StickDirection.Right, controls[3]);

			MapMouseButton(0, controls[4]);
			MapMouseButton(1, controls[5]);
			MapMouseButton(2, controls[6]);
			MapMouseButton(3, controls[7]);

			_GameplayPad.Button[1].RemoveMapping(_MouseSkip);
			Enum mouse = controls[9];
			if (mouse is Keys) _MouseSkip = _GameplayPad.Button[1].MapKey((Keys)mouse);
			else _MouseSkip = _GameplayPad.Button[1].MapMouseButton((MouseButton)mouse);

			_SpeechPad.Button[0].RemoveMapping(_MouseSpeech);
			mouse = controls[8];
			if (mouse is Keys) _MouseSpeech = _SpeechPad.Button[0].MapKey((Keys)mouse);
			else _MouseSpeech = _SpeechPad.Button[0].MapMouseButton((MouseButton)mouse);
		}

		private void MapMouseStick(int stick, StickDirection direction, Enum control)
		{
			if (control is Keys) _Pads[0].Stick[stick].MapKey((Keys)control, direction);
			else _Pads[0].Stick[stick].MapMouseButton((MouseButton)control, direction);
		}

		private void MapMouseButton(int button, Enum control)
		{
			if (control is Keys) _Pads[0].Button[button].MapKey((Keys)control);
			else _Pads[0].Button[button].MapMouseButton((MouseButton)control);
		}

		#endregion

		#region Controls

		public bool Jump()
		{
			return _CurrentPad.Button[JumpButton].Hit;
		}

		public bool JumpCancelled()
		{
			return _CurrentPad.Button[JumpButton].Released;
		}

		public bool Run()
		{
			return _CurrentPad.Button[RunButton].Down;
		}

		public bool Fire()
		{
			return _CurrentPad.Button[FireButton].Down;
		}

		public bool Interact()
		{
			return _CurrentPad.Button[InteractButton].Hit;
		}

		public bool Move()
		{
			Angle angle;
			return Move(out angle, false);
		}

		public bool Move(out Angle angle, bool analogue)
		{
			bool success;
			// We need to prevent warping when both aim and move are using the same stick on joypad and keyboard controls
			// This prevents the player moving indefinitly when holding a direction
			if (!IsMovementLocked())
			{
				success = _CurrentPad.Stick[MoveStick].Down;
				angle = _CurrentPad.Stick[MoveStick].Angle;
			}
			else
			{
				// While movement is locked the stick counts as idle with Angle.Zero, so holding a
				// direction to aim does not also move the player.
				success = false;
				angle = Angle.Zero;
			}

			if (!analogue)
			{
				angle = angle.Digital(8);
			}

			return success;
		}

		public bool Move(StickDirection direction, bool exclusive = false)
		{
			bool success;
			// We need to prevent warping when both aim and move are using the same stick on joypad and keyboard controls
			// This prevents the player moving indefinitly when holding a direction
			if (!IsMovementLocked())
			{
				success = _CurrentPad.Stick[MoveStick].TestDirection(direction, exclusive);
			}
			else
			{
				success = false;
			}

			return success;
		}

		public Angle MoveAngle(bool analogue)
		{
			Angle angle;
			Move(out angle, analogue);
			return angle;
		}

		public bool Crouch()
		{
			// Uses the exclusive Down test on the move stick, and like every Move query it returns
			// false while movement is locked.
			return Move(StickDirection.Down, true);
		}

		private bool IsMovementLocked()
		{
			// With SingleAimLocking on, or a shoulder scheme other than TwinAiming, holding either
			// aim button locks movement; otherwise both must be held. Example: TwinAiming with
			// locking off and only LB held means not locked.
			if (SingleAimLocking || ShoulderButtons != ShoulderButtonSystem.TwinAiming)
			{
				return _CurrentPad.Button[AimLeftButton].Down || _CurrentPad.Button[AimRightButton].Down;
			}
			else
			{
				return _CurrentPad.Button[AimLeftButton].Down && _CurrentPad.Button[AimRightButton].Down;
			}
		}

		public bool Aim(out Angle angle, bool analogue)
		{
			bool success = false;

			bool left = _CurrentPad.Button[AimLeftButton].Down;
			bool right = _CurrentPad.Button[AimRightButton].Down;

			if (left || right)
			{
				success = true;

				// While movement is locked, the held move-stick direction becomes the aim, because
				// it is no longer moving the player.
				if (IsMovementLocked() && _CurrentPad.Stick[MoveStick].Down)
				{
					angle = _CurrentPad.Stick[MoveStick].Angle;
				}
				else
				{
					// Joypad twin aiming without a locked move direction uses fixed angles: LB
					// alone gives UpLeft, RB alone UpRight, both Up. Success stays true even if no
					// stick is pushed.
					if (_Controls == ControlMethod.Joypad && ShoulderButtons == ShoulderButtonSystem.TwinAiming)
					{
						if (!right) angle = Angle.UpLeft;
						else if (!left) angle = Angle.UpRight;
						else angle = Angle.Up;
					}
					else
					{
						// Other schemes use the aim stick, and succeed only when it is pushed.
						success = _CurrentPad.Stick[AimStick].Down;
						angle = _CurrentPad.Stick[AimStick].Angle;
					}
				}
			}
			else
			{
				success = _CurrentPad.Stick[AimStick].Down;
				angle = _CurrentPad.Stick[AimStick].Angle;
			}

			if (!analogue)
			{
				angle = angle.Digital(8);
			}
			return success;
		}

		public Angle AimAngle(bool analogue)
		{
			Angle angle;
			Aim(out angle, analogue);
			return angle;
		}

		public bool IsAimButtonHeld()
		{
			bool left = _CurrentPad.Button[AimLeftButton].Down;
			bool right = _CurrentPad.Button[AimRightButton].Down;

			return left || right;
		}

		public void SetAimPosition(Vector2 position)
		{
			_AimPosition = position;
		}

		public Angle MouseAimAngle(Vector2 playerPosition, bool analogue)
		{
			// Measures from the player to the last point passed to SetAimPosition, so the result
			// is only as current as that call.
			Angle angle = VectorExtensions.AngleAToB(playerPosition, _AimPosition);

			if (analogue)
				return angle;
			return angle.Digital(8);
		}

		public bool IsPauseHit()
		{
			return _GameplayPad.Button[GamePause].Hit;
		}

		public bool IsSkipSceneHit()
		{
			return _GameplayPad.Button[GameSkipScene].Hit;
		}
		#endregion
	}
}
