/*
 * DevExpress window whose code-behind only loads its markup.
 */
using DevExpress.Xpf.Core;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	public partial class SaveCurveWindow : DXWindow
	{
		public SaveCurveWindow()
		{
			InitializeComponent();
		}
	}
}
