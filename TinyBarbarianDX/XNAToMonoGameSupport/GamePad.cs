/*
 * Reads up to four joysticks through the Windows multimedia joystick API and presents them as
 * XNA-style GamePadState values indexed by PlayerIndex. Update must run each frame before
 * GetState. It clears every slot, polls each device's position and capabilities, refreshes the
 * slot already bound to that device's packed ID, and queues the other devices. Queued devices then
 * fill slots still disconnected, in device order. SetGamePadState turns raw axis, point-of-view
 * and button readings into sticks, triggers, D-pad and a Buttons mask, and half deflection counts
 * as a digital press.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNAToMonoGameSupport {
	public static class GamePad {
		[DllImport("WinMM.dll")]
		static extern int joyGetNumDevs( );
		[DllImport("WinMM.dll")]
		static extern int joyGetDevCaps( int ID, ref JOYCAPS Caps, int Size );
		[DllImport("WinMM.dll")]
		static extern int joyGetPosEx( int ID, ref JOYINFOEX Info );
		/// <summary>
		/// One entry per PlayerIndex. Each entry keeps its device ID across frames, so a pad that
		/// stays plugged in stays on the same player.
		/// </summary>
		static GamePadItem[] GamePadStates = new GamePadItem[4];
		/// <summary>
		/// Holds devices found this frame that have no slot yet. 16 is only the initial capacity;
		/// devices left over once all four slots are taken are dropped at the next Clear.
		/// </summary>
		static Queue<PluggedInInfoItem> PluggedInInfo = new Queue<PluggedInInfoItem>( 16 );
		static GamePad( ) {
			for( int Index = 0; Index < GamePadStates.Length; ++Index )
				GamePadStates[ Index ] = new GamePadItem( );
		}
		/// <summary>
		/// Each axis is normalised as (raw - min) / (max - min), clamped to 0..1 and mapped to
		/// -1..1. For example, min 0, max 1000 and raw 750 give 0.75, then 0.5.
		/// </summary>
		static void SetGamePadState( ref GamePadState State, ref JOYINFOEX Info, ref JOYCAPS Caps ) {
			Vector2 LeftStick = Vector2.Zero;
			Vector2 RightStick = Vector2.Zero;
			float LeftTrigger = 0f;
			float RightTrigger = 0f;
			ButtonState DPadUp = ButtonState.Released;
			ButtonState DPadRight = ButtonState.Released;
			ButtonState DPadDown = ButtonState.Released;
			ButtonState DPadLeft = ButtonState.Released;
			Buttons Mask = (Buttons)0;
			if( Caps.NumAxes >= 2 )
				LeftStick = new Vector2( MathHelper.Clamp( (float)(Info.X - Caps.XMin) / (float)(Caps.XMax - Caps.XMin), 0f, 1f )*2f - 1f, MathHelper.Clamp( (float)(Info.Y - Caps.YMin) / (float)(Caps.YMax - Caps.YMin), -1f, 1f )*2f - 1f );
			if( Caps.NumAxes >= 3 ) {
				// With exactly one of Z or R, that axis is split into two triggers around its
				// centre. Z at 25% gives -0.5, so LeftTrigger is 0.5 and RightTrigger stays 0.
				if( ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASZ) != 0) && ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASR) == 0) ) {
					float Value = MathHelper.Clamp( (float)(Info.Z - Caps.ZMin) / (float)(Caps.ZMax - Caps.ZMin), 0f, 1f )*2f - 1f;
					if( Value < 0f )
						LeftTrigger = -Value;
					else
						RightTrigger = Value;
				}
				else if( ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASZ) == 0) && ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASR) != 0) ) {
					float Value = MathHelper.Clamp( (float)(Info.R - Caps.RMin) / (float)(Caps.RMax - Caps.RMin), 0f, 1f )*2f - 1f;
					if( Value < 0f )
						LeftTrigger = -Value;
					else
						RightTrigger = Value;
				}
			}
			// A U/V pair takes priority for the right stick. Otherwise a Z/R pair is used, and
			// those axes then feed no triggers, because the trigger branch above needs exactly one
			// of them.
			if( Caps.NumAxes >= 4 ) {
				if( ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASU) != 0) && ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASV) != 0) )
					RightStick = new Vector2( MathHelper.Clamp( (float)(Info.U - Caps.UMin) / (float)(Caps.UMax - Caps.UMin), 0f, 1f )*2f - 1f, MathHelper.Clamp( (float)(Info.V - Caps.VMin) / (float)(Caps.VMax - Caps.VMin), -1f, 1f )*2f - 1f );
				else if( ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASZ) != 0) && ((Caps.Flags & JoystickCapsFlags.JOYCAPS_HASR) != 0) )
					RightStick = new Vector2( MathHelper.Clamp( (float)(Info.Z - Caps.ZMin) / (float)(Caps.ZMax - Caps.ZMin), 0f, 1f )*2f - 1f, MathHelper.Clamp( (float)(Info.R - Caps.RMin) / (float)(Caps.RMax - Caps.RMin), -1f, 1f )*2f - 1f );
			}
			// Flipped so that pushing up reads as positive Y, as XNA thumbsticks expect.
			LeftStick.Y = -LeftStick.Y;
			RightStick.Y = -RightStick.Y;
			// Analog values above half travel also set the matching digital button bits, so
			// callers can test sticks and triggers as buttons.
			if( LeftTrigger > 0.5f )
				Mask |= Buttons.LeftTrigger;
			if( RightTrigger > 0.5f )
				Mask |= Buttons.RightTrigger;
			if( LeftStick.X < -0.5f )
				Mask |= Buttons.LeftThumbstickLeft;
			if( LeftStick.Y < -0.5f )
				Mask |= Buttons.LeftThumbstickDown;
			if( LeftStick.X > 0.5f )
				Mask |= Buttons.LeftThumbstickRight;
			if( LeftStick.Y > 0.5f )
				Mask |= Buttons.LeftThumbstickUp;
			if( RightStick.X < -0.5f )
				Mask |= Buttons.RightThumbstickLeft;
			if( RightStick.Y < -0.5f )
				Mask |= Buttons.RightThumbstickDown;
			if( RightStick.X > 0.5f )
				Mask |= Buttons.RightThumbstickRight;
			if( RightStick.Y > 0.5f )
				Mask |= Buttons.RightThumbstickUp;
			if( (Caps.Flags & JoystickCapsFlags.JOYCAPS_HASPOV) != 0 ) { // POV! :)
				// The POV is in hundredths of a degree, and each direction covers 135 degrees
				// centred on its heading, so diagonals press two directions. For example, 4500
				// sets both Up and Right.
				if( ((Info.POV >= 0) && (Info.POV <= 6750)) || ((Info.POV >= 29250) && (Info.POV <= 36000)) ) {
					DPadUp = ButtonState.Pressed;
					Mask |= Buttons.DPadUp;
				}
				if( (Info.POV >= 2250) && (Info.POV <= 15750) ) {
					DPadRight = ButtonState.Pressed;
					Mask |= Buttons.DPadRight;
				}
				if( (Info.POV >= 11250) && (Info.POV <= 24750) ) {
					DPadDown = ButtonState.Pressed;
					Mask |= Buttons.DPadDown;
				}
				if( (Info.POV >= 20250) && (Info.POV <= 33750) ) {
					DPadLeft = ButtonState.Pressed;
					Mask |= Buttons.DPadLeft;
				}
			}
			// The lowest eleven device button bits map in order onto the XNA face, shoulder, menu,
			// stick and big buttons. Higher bits are ignored.
			if( (Info.Buttons & 0x0001) != 0 ) // A
			Mask |= Buttons.A;
			if( (Info.Buttons & 0x0002) != 0 ) // B
			Mask |= Buttons.B;
			if( (Info.Buttons & 0x0004) != 0 ) // X
			Mask |= Buttons.X;
			if( (Info.Buttons & 0x0008) != 0 ) // Y
			Mask |= Buttons.Y;
			if( (Info.Buttons & 0x0010) != 0 ) // LB
			Mask |= Buttons.LeftShoulder;
			if( (Info.Buttons & 0x0020) != 0 ) // RB
			Mask |= Buttons.RightShoulder;
			if( (Info.Buttons & 0x0040) != 0 ) // BACK
			Mask |= Buttons.Back;
			if( (Info.Buttons & 0x0080) != 0 ) // START
			Mask |= Buttons.Start;
			if( (Info.Buttons & 0x0100) != 0 ) // LS
			Mask |= Buttons.LeftStick;
			if( (Info.Buttons & 0x0200) != 0 ) // RS
			Mask |= Buttons.RightStick;
			if( (Info.Buttons & 0x0400) != 0 ) // BIG
			Mask |= Buttons.BigButton;
			// This constructor yields a connected state, which Update's second pass uses to tell
			// filled slots from empty ones.
			State = new GamePadState( new GamePadThumbSticks( LeftStick, RightStick ), new GamePadTriggers( LeftTrigger, RightTrigger ), new GamePadButtons( Mask ), new GamePadDPad( DPadUp, DPadDown, DPadLeft, DPadRight ) );
		}
		public static void Update( ) {
			int Count = joyGetNumDevs( );
			for( int Index = 0; Index < GamePadStates.Length; ++Index )
				GamePadStates[ Index ].State = new GamePadState( );
			PluggedInInfo.Clear( );
			for( int JoyID = 0; JoyID < Count; ++JoyID ) {
				JOYINFOEX Info;
				JOYCAPS Caps = new JOYCAPS( );
				Info = new JOYINFOEX( );
				Info.Size = Marshal.SizeOf( Info );
				Info.Flags = JoystickInfoFlags.JOY_RETURNALL;
				// The position is read before the capabilities. A failing device, such as an
				// unplugged ID, is skipped without touching any slot.
				int Result = joyGetPosEx( JoyID, ref Info );
				if( Result != 0 )
					continue;
				Result = joyGetDevCaps( JoyID, ref Caps, Marshal.SizeOf( Caps ) );
				if( Result != 0 )
					continue;
				PluggedInInfoItem Item;
				// The upper 32 bits hold JoyID + 1 and the lower 32 hold manufacturer and product.
				// For example, JoyID 1, manufacturer 2 and device 3 give 0x0000000200020003. The
				// +1 keeps the high half non-zero for every device.
				Item.ID = ((ulong)(JoyID + 1) << 32) | (uint)((Caps.ManufacturerID << 16) | Caps.DeviceID);
				Item.Info = Info;
				Item.Caps = Caps;
				bool Found = false;
				// A device whose ID matches an existing slot is written straight into that slot.
				for( int Index = 0; Index < GamePadStates.Length; ++Index ) {
					if( GamePadStates[ Index ].ID != Item.ID )
						continue;
					SetGamePadState( ref GamePadStates[ Index ].State, ref Info, ref Caps );
					Found = true;
					break;
				}
				if( !Found )
					PluggedInInfo.Enqueue( Item );
			}
			// Each disconnected slot takes the next queued device and adopts its ID, so a
			// returning pad gets its old slot back only if no other device claimed it first.
			for( int Index = 0; Index < GamePadStates.Length; ++Index ) {
				if( GamePadStates[ Index ].State.IsConnected || (PluggedInInfo.Count <= 0) )
					continue;
				PluggedInInfoItem Item = PluggedInInfo.Dequeue( );
				GamePadStates[ Index ].ID = Item.ID;
				SetGamePadState( ref GamePadStates[ Index ].State, ref Item.Info, ref Item.Caps );
			}
		}
		/// <summary>
		/// Returns the state copied by the last Update. The cast assumes PlayerIndex values 0 to 3.
		/// </summary>
		public static GamePadState GetState( PlayerIndex Index ) {
			return GamePadStates[ (int)Index ].State;
		}
	}
}
