/*
 * Defines a 64-byte sequential native layout whose only declared field is one long, and nests a
 * 32-byte layout of the same form.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct EHExceptionRecord
{
	private long value;

	[CLSCompliant(false)]
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	[NativeCppClass]
	public struct EHParameters
	{
		private long value;
	}
}
