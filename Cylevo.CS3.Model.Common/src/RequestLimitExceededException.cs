/*
 * Signals an exceeded request limit and stores the wait period in Data under a fixed text key.
 */
using System;

namespace Cylevo.CS3.Model.Common
{
	public class RequestLimitExceededException : InvalidOperationException
	{
		public RequestLimitExceededException(TimeSpan period)
		{
			Data.Add("Период времени, который необходимо переждать", period);
		}
	}
}
