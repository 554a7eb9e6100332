/*
 * Wraps a WindowsPrincipal and works out once which Win32 groups the user belongs to. The
 * constructor asks Win32SecurityInfo for all group names and tests each one against the wrapped
 * principal. IsInRole then checks that cached list case-insensitively before falling back to the
 * principal.
 */
using System;
using System.Collections;
using System.Security.Principal;

namespace Cylevo.Sys.Security
{
	/// <summary>
	/// Класс WindowsPrincipalEx расширяет функциональность
	/// класса WindowsPrincipal средствами ролвой аутентификации
	/// совместимой с Win32. 
	/// </summary>
	public class WindowsPrincipalEx: IPrincipalEx
	{		
		WindowsPrincipal principal;
		string[] roles;

		public WindowsPrincipalEx(WindowsPrincipal principal)
		{
			this.principal = principal;
			GetRoles();
		}

		private void GetRoles()
		{
			ArrayList list = new ArrayList();
			string[] groups = Win32SecurityInfo.GetGroups();
			foreach(string grp in groups)
			{
				// While GetRoles runs, roles is still null, so these calls go straight to
				// principal.IsInRole; each group is tried bare, then with a BUILTIN\ prefix, then
				// with the machine name as prefix, and is stored under its bare name.
				if (IsInRole(grp))
				{
					list.Add(grp);
				}
				else if (IsInRole(@"BUILTIN\" + grp))
				{
					list.Add(grp);
				}
				else if (IsInRole(Environment.MachineName + @"\" + grp))
				{
					list.Add(grp);
				}
			}
			roles = (string[])list.ToArray(typeof(string));
		}

		#region IPrincipalEx Members

		public IIdentity Identity
		{
			get {return principal.Identity;}
		}

		public bool IsInRole(string role)
		{
			if (roles == null)
			{
				return principal.IsInRole(role);
			}
			
			foreach(string grp in roles)
			{
				// case insensitive comparison
				if (role.ToLower().Equals(grp.ToLower()))
				{
					return true;
				}
			}
			return principal.IsInRole(role);
		}

		/// <summary>
		/// Перечень групп в которые входит пользователь
		/// </summary>
		public string[] Roles
		{
			get
			{
				if (roles == null)
				{
					GetRoles();
				}
				if (roles == null)
				{
					return new string[0];
				}
				return roles;
			}
		}

		#endregion
	}
}
