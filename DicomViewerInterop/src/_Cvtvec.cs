/*
 * Reserves 44 bytes of sequential native layout marked UnsafeValueType, declaring only one private
 * int.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 44)]
[UnsafeValueType]
internal struct _Cvtvec
{
	private int value;
}
