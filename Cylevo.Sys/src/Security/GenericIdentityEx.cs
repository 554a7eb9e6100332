/*
 * Wraps a GenericIdentity built from the name (and optional type) and forwards the IIdentity
 * members to it, while also keeping the given password, which callers read through Password.
 */
using System.Security.Principal;

namespace Cylevo.Sys.Security
{
	public class GenericIdentityEx : IIdentity
	{
		/// <summary>
		/// The wrapped identity is created in the constructor and never replaced, so Name,
		/// AuthenticationType and IsAuthenticated all come from it.
		/// </summary>
		private IIdentity identity;
		private string password;
		
		public GenericIdentityEx(string name, string password)
 		{
			identity = new GenericIdentity(name);
			this.password = password;
		}
		
		public GenericIdentityEx(string name, string type, string password)
		{
			identity = new GenericIdentity(name, type);
			this.password = password;
		}

		#region Properties

		public string Password 
		{
			get { return password; }
		}

		public bool IsAuthenticated 
		{
			get { return identity.IsAuthenticated; }
		}
		
		public string Name 
		{
			get { return identity.Name; }
		}

		public string AuthenticationType 
		{
			get { return identity.AuthenticationType; }
		}
		
		#endregion Properties
	}
}
