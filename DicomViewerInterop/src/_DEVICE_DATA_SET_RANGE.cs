/*
 * Reserves 16 bytes of sequential native layout marked UnsafeValueType, with one private long as
 * its only field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _DEVICE_DATA_SET_RANGE
{
	private long value;
}
