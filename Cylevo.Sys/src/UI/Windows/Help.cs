/*
 * Keeps one help file path in a static property shared by the whole application. It opens that
 * file either at a given topic or at its table of contents. If the file does not exist at call
 * time, it shows an error box instead.
 */
namespace Cylevo.Sys.UI.Windows
{
	using System.IO;
	using System.Windows.Forms;
	using Cylevo.Sys.UI.Windows.Resources;

	public sealed class Help
	{
		#region "Constructor"
		private Help()
		{
		}
		#endregion

		#region "HelpFileName"
		public static string HelpFileName
		{
			get { return helpFile; }
			set { helpFile = value; }
		}
		#endregion

		#region "ShowTopic"
		public static void ShowTopic(Form parent, string htmlFileName)
		{
			if(File.Exists(helpFile))
			{
				Control root = parent; 
				// For helpFile "app.chm" and topic "intro.htm" the URL is "app.chm::/intro.htm".
				System.Windows.Forms.Help.ShowHelp(root, helpFile, string.Format("{0}::/{1}", helpFile, htmlFileName));
			}
			else
			{
				ShowNotFoundError(parent);
			}
		}
		#endregion

		#region "ShowContents"
		public static void ShowContents(Form parent)
		{
			if(File.Exists(helpFile))
			{
				Control root = parent; 
				System.Windows.Forms.Help.ShowHelp(root, helpFile, HelpNavigator.TableOfContents);
			}
			else
			{
				ShowNotFoundError(parent);
			}
		}
		#endregion

		#region "ShowNotFoundError"
		private static void ShowNotFoundError(Form parent)
		{
			// The parent's title is used as the caption, so parent must not be null.
			MessageBox.Show(parent, Exceptions.Str_Help_HelpFileNotFound, parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		#endregion

		#region Vars
		private static string helpFile = string.Empty;
		#endregion
	}
}
