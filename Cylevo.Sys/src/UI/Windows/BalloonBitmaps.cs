using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Reflection.Emit;
using Cylevo.Sys.UI.Windows;
			


namespace Cylevo.Sys.UI.Windows
{
	/// <summary>
	/// Cette classe peut être utilisée pour accéder à des ressources localisées fortement typées.
	/// </summary>
	/// <include file='doc\BalloonBitmaps.uex' path='docs/doc[@for="BalloonBitmaps"]/*' />
	public sealed class BalloonBitmaps
	{
		private static System.Resources.ResourceManager sm_ResourceManager;

		/// <summary>
		/// Initialise une nouvelle instance de la classe BalloonBitmaps.
		/// </summary>
		static BalloonBitmaps()
		{
			// The manager is built once, when the class is first used, and looks up the base name
			// "Cylevo.Sys.UI.Windows.BalloonBitmaps" in the assembly that defines this type.
			sm_ResourceManager = new System.Resources.ResourceManager("Cylevo.Sys.UI.Windows.BalloonBitmaps", System.Type.GetType("Cylevo.Sys.UI.Windows.BalloonBitmaps").Assembly);
		}
		/// <summary>
		/// Private constructor: the class has only static members and is never instantiated.
		/// </summary>
		private BalloonBitmaps()
		{
		}

		/// <summary>
		/// Obtient l'instance ResourceManager actuellement mise en cache par cette classe.
		/// </summary>
		public static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				return sm_ResourceManager;
			}
		}

		/// <summary>
		/// Recherche une ressource localisée de type System.Object.
		/// </summary>
		private static object sm_objWarningIcon;
		public static object WarningIcon
		{
			get
			{
				// The icon is fetched on first read and cached, so every later read returns the
				// same object.
				if (sm_objWarningIcon == null) {
					sm_objWarningIcon = System.Drawing.SystemIcons.Warning;
				}
				return sm_objWarningIcon;
			}
		}
		/// <summary>
		/// Recherche une ressource localisée de type System.Object.
		/// </summary>
		private static object sm_objErrorIcon;
		public static object ErrorIcon
		{
			get
			{
				if (sm_objErrorIcon == null) {
					sm_objErrorIcon = System.Drawing.SystemIcons.Error;
				}
				return sm_objErrorIcon;
			}
		}
			
		/// <summary>
		/// Recherche une ressource localisée de type System.Object.
		/// </summary>
		private static object sm_objCloseBtnHover;
		private static object sm_objInfoIcon;
		public static object InfoIcon
		{
			get
			{
				if (sm_objInfoIcon == null) {
					sm_objInfoIcon = System.Drawing.SystemIcons.Information;
				}
				return sm_objInfoIcon;
			}
		}
		public static object CloseBtnHover
		{
			get
			{
				if (sm_objCloseBtnHover == null) {
					System.IO.Stream textr = System.Reflection.Assembly.GetAssembly(typeof(BalloonBitmaps)).GetManifestResourceStream("Cylevo.Sys.UI.Windows.Controls.Balloons.Images.CloseBtnHover.bmp");
						
					// If the embedded image is not found, the field stays null. The property then
					// returns null, and every later read repeats the lookup.
					if ((textr != null)) {
						System.Drawing.Bitmap tvar = new System.Drawing.Bitmap(textr);
						sm_objCloseBtnHover = tvar;
						textr.Dispose();
					}
				}
				return sm_objCloseBtnHover;
			}
		}

		/// <summary>
		/// Recherche une ressource localisée de type System.Object.
		/// </summary>
		private static object sm_objCloseBtnView;
		public static object CloseBtnView
		{
			get
			{
				if (sm_objCloseBtnView == null) {
					System.IO.Stream textr = System.Reflection.Assembly.GetAssembly(typeof(BalloonBitmaps)).GetManifestResourceStream("Cylevo.Sys.UI.Windows.Controls.Balloons.Images.CloseBtnView.bmp");
						
					if ((textr != null)) {
						System.Drawing.Bitmap tvar = new System.Drawing.Bitmap(textr);
						sm_objCloseBtnView = tvar;
						textr.Dispose();
					}
					sm_objInfoIcon = System.Drawing.SystemIcons.Information;
				}
				return sm_objCloseBtnView;
			}
		}
	} //BalloonBitmaps
} //Cylevo.Sys.UI.Windows
