using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
	/// <summary>
	/// Interaction logic for HorizontalCollapser2.xaml
	/// </summary>
	public partial class HorizontalCollapser2 : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML.
		/// </summary>
		public HorizontalCollapser2()
		{
			this.InitializeComponent();
		}
	}
}
