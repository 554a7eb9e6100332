using System;

namespace Cylevo.Sys.IO
{
	/// <summary>
	/// Исключение, связанное с архивированием/разархивированием
	/// </summary>
	class ZipException : ApplicationException
	{
		/// <summary>
		/// Declared without an access modifier, so it is internal to this assembly. It derives from
		/// ApplicationException, so handlers for that type also catch it.
		/// </summary>
		public ZipException()
		{
		}

		public ZipException(string msg) : base(msg)
		{
		}
	}
}
