/*
 * Sets the signature ImageViewerWrapper passes as the native status callback: a status, the view
 * handle, and two ulong parameters.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Permissions;

public delegate void StatusNotifyCallBackDelegate(SINOIMAGEVIEWER.SIE_StatusNotify status, int windowHandle, ulong param, ulong additionalParam);
