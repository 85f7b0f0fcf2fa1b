/*
 * Declares the data shapes for joystick input. JOYCAPS holds a device's fixed capabilities: axis
 * ranges, button counts, polling limits and name strings. JOYINFOEX holds one sampled state: axis
 * positions, the button bitmask and the point-of-view value. The two flag enums give names to the
 * bits in their Flags fields. PluggedInInfoItem pairs an ID with both structs, so a device's
 * latest state can be kept next to its capabilities.
 */
using System;
using System.Runtime.InteropServices;

namespace XNAToMonoGameSupport
{
	internal struct JOYCAPS
	{
		[CLSCompliant(false)]
		public ushort ManufacturerID;
		[CLSCompliant(false)]
		public ushort DeviceID;

		/// <summary>
		/// ByValTStr with SizeConst stores the string inline as a fixed run of 32 characters, so
		/// the struct keeps a fixed size for marshalling.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public String ProductName;
		public Int32 XMin;
		public Int32 XMax;
		public Int32 YMin;
		public Int32 YMax;
		public Int32 ZMin;
		public Int32 ZMax;
		public Int32 NumButtons;
		public Int32 PollingPeriodMin;
		public Int32 PollingPeriodMax;
		public Int32 RMin;
		public Int32 RMax;
		public Int32 UMin;
		public Int32 UMax;
		public Int32 VMin;
		public Int32 VMax;

		public JoystickCapsFlags Flags;
		public Int32 MaxAxes;
		public Int32 NumAxes;
		public Int32 MaxButtons;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public String RegistryKey;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public String OEM;
	}

	/// <summary>
	/// Field order is significant, because structs use sequential layout by default and the
	/// marshalled bytes follow declaration order.
	/// </summary>
	internal struct JOYINFOEX
	{
		public Int32 Size;
		public JoystickInfoFlags Flags;

		public Int32 X;
		public Int32 Y;
		public Int32 Z;
		public Int32 R;
		public Int32 U;
		public Int32 V;
		public Int32 Buttons;
		public Int32 ButtonNumber;
		public Int32 POV;

		/// <summary>
		/// Never read, but they are kept so the struct keeps its full size when marshalled.
		/// </summary>
		int Reserved1;
		int Reserved2;
	}

	[Flags]
	internal enum JoystickCapsFlags
	{
		JOYCAPS_HASZ = 0x00000001,
		JOYCAPS_HASR = 0x00000002,
		JOYCAPS_HASU = 0x00000004,
		JOYCAPS_HASV = 0x00000008,
		JOYCAPS_HASPOV = 0x00000010,
		JOYCAPS_POV4DIR = 0x00000020,
		JOYCAPS_POVCTS = 0x00000040,
	}

	[Flags]
	internal enum JoystickInfoFlags
	{
		JOY_RETURNX = 0x00000001,
		JOY_RETURNY = 0x00000002,
		JOY_RETURNZ = 0x00000004,
		JOY_RETURNR = 0x00000008,
		JOY_RETURNU = 0x00000010,
		JOY_RETURNV = 0x00000020,
		JOY_RETURNPOV = 0x00000040,
		JOY_RETURNBUTTONS = 0x00000080,
		JOY_RETURNPOVCTS = 0x00000200,
		/// <summary>
		/// Includes JOY_RETURNPOVCTS but not JOY_RETURNPOV.
		/// </summary>
		JOY_RETURNALL = (JOY_RETURNX | JOY_RETURNY | JOY_RETURNZ | JOY_RETURNR |
						 JOY_RETURNU | JOY_RETURNV | JOY_RETURNPOVCTS | JOY_RETURNBUTTONS),
	}
	
	internal struct PluggedInInfoItem
	{
		public UInt64 ID;
		public JOYINFOEX Info;
		public JOYCAPS Caps;
	}
}
