/*
 * A 16-byte native struct with one private long, whose copy and destroy operations hand raw
 * pointers to Module1 helpers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace std
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct exception_ptr
	{
		private long value;

		/// <summary>
		/// Both pointers are only cast to void*, and nothing here checks them before they reach
		/// __ExceptionPtrCopy.
		/// </summary>
		[SpecialName]
		public static unsafe void CopyFrom(exception_ptr* target, exception_ptr* source)
		{
			Module1.__ExceptionPtrCopy((void*)target, (void*)source);
		}

		[SpecialName]
		public static unsafe void Destroy(exception_ptr* target)
		{
			Module1.__ExceptionPtrDestroy((void*)target);
		}
	}
}
