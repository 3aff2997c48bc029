using System.Windows;
using System.Windows.Controls;

namespace DalreMex
{
	/// <summary>
	/// Interaction logic for OBOJMeasures.xaml
	/// </summary>
	public partial class OBOJMeasures : UserControl
	{
		public OBOJMeasures()
		{
			// Must run first, since it builds the elements declared in OBOJMeasures.xaml.
			InitializeComponent();
		}
	}
}
