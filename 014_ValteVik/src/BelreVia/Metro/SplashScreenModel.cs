/*
 * View model for the splash screen. Its Initialize runs after the base setup and performs the
 * imaging helper initialisation and then the Segment analytics setup, both synchronously on the
 * dispatcher thread. At design time it only stores a fixed version string under the "version" key.
 */
using ImagingHelper = SOLVARIO.Outputs.Local.ImagingHelper;
using Segment;
using Se7enRedLines.UI.MVVM;
using System;
using System.Windows;
using SOLVARIO.Capturing;
using SOLVARIO.Common;
using SOLVARIO.Common.FileSystem;
using UserActionMsg = BelreVia.Metro.UserActionMsg;

namespace BelreVia.Metro
{
	public class SplashScreenModel : WindowViewModel
	{
		public SplashScreenModel()
		{
		
		}

		public const string ValueVersion = "version";

		#region Overrides
		protected override void Initialize()
		{
			base.Initialize();
			
			Dispatcher.Invoke(new Action(ImagingHelper.Init));
			Dispatcher.Invoke((Action) (() =>
			{
				Analytics.Initialize("YOUR_SEGMENT_WRITE_KEY");
			}));
		}

		protected override void InitializeDesignTime()
		{
			SetValue(ValueVersion, "v3.0 alpha");
		}
		#endregion
	}
}
