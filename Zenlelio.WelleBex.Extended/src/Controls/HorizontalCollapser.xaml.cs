using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
	/// <summary>
	/// Interaction logic for HorizontalCollapser.xaml
	/// </summary>
	public partial class HorizontalCollapser : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML.
		/// </summary>
		public HorizontalCollapser()
		{
			this.InitializeComponent();
		}
	}
}
