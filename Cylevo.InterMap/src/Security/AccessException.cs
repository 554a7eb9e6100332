/*
 * A security exception that carries an ActionType value with its message and exposes it as a
 * read-only property.
 */
using System;
using System.Security;

namespace Cylevo.InterMap.Security
{
	public class AccessException : SecurityException
	{
		private ActionType actionType;

		public AccessException(ActionType actionType, String message)
			: base(message)
		{
			this.actionType = actionType;
		}

		public ActionType ActionType
		{
			get { return actionType; }
		}
	}
}
