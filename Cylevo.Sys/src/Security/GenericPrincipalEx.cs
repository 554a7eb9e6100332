/*
 * Wraps a GenericPrincipal over the given identity and roles and forwards Identity and IsInRole to
 * it, while also keeping the roles array itself so callers can read the full list through Roles.
 */
using System.Security.Principal;

namespace Cylevo.Sys.Security
{
	public class GenericPrincipalEx : IPrincipalEx, IPrincipal
	{
		private IPrincipal principal;
		private string[] roles;
		
		public GenericPrincipalEx(IIdentity identity, string[] roles)
 		{
			principal = new GenericPrincipal(identity, roles);
			this.roles = roles;
		}

		#region Properties
		
		public IIdentity Identity 
		{
	 		get { return principal.Identity; }
	 	}
		
		#endregion Properties
		
		#region Members

		public bool IsInRole(string role) 
		{
			return principal.IsInRole(role);
 		}
		
		#endregion Members

		public string[] Roles
		{
			get { return roles; }
		}
	}
}
