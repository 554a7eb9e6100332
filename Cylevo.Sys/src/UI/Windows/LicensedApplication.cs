/*
 * Creates a form by reflection. When its constructor fails with a license error, it lets the user
 * pick a license file, copies it into the license directory and tries again. Run and CreateForm
 * share the same retry loop; Run also starts the message loop on the form, while CreateForm
 * returns it. HandleLicenseException decides whether the loop ends, and FileNameByType supplies
 * the target file name.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using Cylevo.Sys.Security;

namespace Cylevo.Sys.UI.Windows
{
	public static class LicensedApplication
	{
		#region "Run"
		public static void Run(Type formType, params object[] args)
		{
			string licenseFileName = FileNameByType(formType);

			LicenseException exception = null;
			// Repeats until construction succeeds or the user cancels the licensing dialog; an
			// exception that is not a license error leaves the loop by being rethrown.
			do
			{
				try
				{
					Application.Run(Activator.CreateInstance(formType, args) as Form);
					exception = null;
				}
				catch(TargetInvocationException exc)
				{
					// Tested before the general license branch, so a missing file goes straight to
					// the licensing dialog without the open-error message.
					if(exc.InnerException is LicenseFileNotFoundException)
					{
						exception = exc.InnerException as LicenseException;
						// The file name follows the type named in the exception, which may differ
						// from formType.
						licenseFileName = FileNameByType(exception.LicensedType);
						if(HandleLicenseException(exception, licenseFileName))
						{
							// True means the user cancelled, so the loop stops and Run returns
							// without showing a form.
							exception = null;
						}
					}
					else if(exc.InnerException is LicenseException)
					{
						MessageBox.Show(LicenseErrors.ERR_OPEN_LIC_FILE + Environment.NewLine + exc.InnerException.Message, Application.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

						exception = exc.InnerException as LicenseException;
						licenseFileName = FileNameByType(exception.LicensedType);
						if(HandleLicenseException(exception, licenseFileName))
						{
							exception = null;
						}
					}
					else
					{
						// Rethrows the constructor's own exception instead of the reflection
						// wrapper.
						throw exc.InnerException;
					}
				}
			} while(exception != null);
		}

		public static Form CreateForm(Type formType, params object[] args)
		{
			Form form = null;

			string licenseFileName = FileNameByType(formType);

			LicenseException exception = null;
			do
			{
				try
				{
					form = Activator.CreateInstance(formType, args) as Form;
					exception = null;
				}
				catch(TargetInvocationException exc)
				{
					if(exc.InnerException is LicenseFileNotFoundException)
					{
						exception = exc.InnerException as LicenseException;
						licenseFileName = FileNameByType(exception.LicensedType);
						if(HandleLicenseException(exception, licenseFileName))
						{
							exception = null;
						}
					}
					else if(exc.InnerException is LicenseException)
					{
						MessageBox.Show(LicenseErrors.ERR_OPEN_LIC_FILE + Environment.NewLine + exc.InnerException.Message, Application.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

						exception = exc.InnerException as LicenseException;
						licenseFileName = FileNameByType(exception.LicensedType);
						if(HandleLicenseException(exception, licenseFileName))
						{
							exception = null;
						}
					}
					else
					{
						throw exc.InnerException;
					}
				}
			} while(exception != null);

			// Stays null when the user cancelled the licensing dialog.
			return form;
		}
		#endregion

		#region "HandleLicenseException"
		/// <summary>
		/// Returns true to stop retrying because the dialog was cancelled, and false to retry. A
		/// failed copy still returns false, so the constructor runs again.
		/// </summary>
		private static bool HandleLicenseException(LicenseException exception, string licenseFileName)
		{
			using(LicensingForm dlg = new LicensingForm(exception.LicensedType))
			{
				if(dlg.ShowDialog() != DialogResult.OK)
				{
					MessageBox.Show(LicenseErrors.ERR_CANT_RUN_WITHOUT_VALID_LICENSE, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return true;
				}

				try
				{
					string fileName = Path.Combine(Cylevo.Sys.Security.LicenseProvider.GetSystemDirectory(), licenseFileName);
					File.Copy(dlg.LicenseFileName, fileName, true);
				}
				catch
				{
					MessageBox.Show(LicenseErrors.ERR_CANT_COPY_LIC_TO_WORK_DIR, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}

				return false;
			}
		}
		#endregion

		#region "FileNameByType"
		private static string FileNameByType(Type type)
		{
			string fileName = null;
			// If several attributes are present, the last one in the array wins; with none, a type
			// A.B.MainForm maps to A.B.MainForm.lic.
			object[] attributes = type.GetCustomAttributes(typeof(LicenseFileAttribute), false);
			foreach(object attribute in attributes)
			{
				fileName = (attribute as LicenseFileAttribute).LicFileName;
			}

			if(fileName == null)
			{
				fileName = type.FullName + ".lic";
			}

			return fileName;
		}
		#endregion
	}
}
