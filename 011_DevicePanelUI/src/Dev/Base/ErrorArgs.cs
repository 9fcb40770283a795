/*
 * Carries a reported failure to error handlers: the caller's method, the exception (null for
 * message-only reports) and the message, all fixed at construction.
 */
using System;

namespace Dev.Base
{
	/// <summary>
	/// Argument send to FErrorHandler
	/// </summary>
	public class ErrorArgs : EventArgs
	{
		public readonly Exception Exception;
		public readonly string Message;
		public readonly MethodInfo Method;

		internal ErrorArgs( MethodInfo oMethodInfo, Exception oException, string sMessage )
		{
			Exception 	= oException;
			Message 	= sMessage;
			Method 		= oMethodInfo;
		}
	}
}
