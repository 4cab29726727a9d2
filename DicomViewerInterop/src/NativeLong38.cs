/*
 * Reserves 38 bytes of sequential native layout marked UnsafeValueType, with one private long as
 * its field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
internal struct NativeLong38
{
	private long value;
}
