/*
 * Code-behind for the splash screen. The constructor loads the XAML and attaches a
 * SplashScreenModel, and each activation calls CaptureHelpers.InitDpi on this window after the
 * base handling.
 */
using System;
using SOLVARIO.Core;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Se7enRedLines;
using Se7enRedLines.UI.MVVM;
using SOLVARIO.Capturing;
using SOLVARIO.Common;
using static SOLVARIO.Common.AppMessages;
using Se7enRedLines.UI;

namespace BelreVia.Metro
{
	/// <summary>
	/// SplashScreen
	/// </summary>
	public partial class SplashScreen 
	{
		/// <summary>
		/// Ctor
		/// </summary>
		public SplashScreen()
		{
			InitializeComponent();

			Model = new SplashScreenModel();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);

			CaptureHelpers.InitDpi(this);
		}
	}
}
