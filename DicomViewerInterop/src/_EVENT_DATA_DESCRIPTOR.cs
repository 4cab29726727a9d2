/*
 * Declares a 16-byte native layout, marked UnsafeValueType, whose only field is one private long.
 * It nests five explicit-layout structs of 4 bytes each, and each of those holds an int at offset
 * zero plus a nested 4-byte sequential struct with a short. None of these types exposes a member,
 * so managed code can only size them or refer to them, not read them.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct _EVENT_DATA_DESCRIPTOR
{
	private long value;

	/// <summary>
	/// Explicit layout with the int at offset zero spans all 4 bytes, so any field added at offset
	/// zero would overlap it as a union member.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	internal struct EventIntUnion
	{
		[FieldOffset(0)]
		private int value;

		/// <summary>
		/// This 4-byte layout declares only a 2-byte short, so its last 2 bytes have no field.
		/// </summary>
		[NativeCppClass]
		[StructLayout(LayoutKind.Sequential, Size = 4)]
		internal struct EventShortUnion
		{
			private short value;
		}
	}

	/// <summary>
	/// Has the same layout as EventIntUnion: a 4-byte int at offset zero and a nested 4-byte struct
	/// with a short.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	internal struct EventIntUnionAlt
	{
		[FieldOffset(0)]
		private int value;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventShortUnionAlt
		{
			private short value;
		}
	}

	/// <summary>
	/// Repeats the 4-byte explicit layout with an int at offset zero and a short-based nested
	/// struct.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	internal struct EventIntUnionSecond
	{
		[FieldOffset(0)]
		private int value;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventShortUnionSecond
		{
			private short value;
		}
	}

	/// <summary>
	/// Another copy of the 4-byte explicit layout, with an int at offset zero.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	internal struct EventIntUnionThird
	{
		[FieldOffset(0)]
		private int value;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventShortUnionThird
		{
			private short value;
		}
	}

	/// <summary>
	/// The fifth copy of the same 4-byte explicit layout and its nested short struct.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	internal struct EventIntUnionFourth
	{
		[FieldOffset(0)]
		private int value;

		[StructLayout(LayoutKind.Sequential, Size = 4)]
		[NativeCppClass]
		internal struct EventShortUnionFourth
		{
			private short value;
		}
	}
}
