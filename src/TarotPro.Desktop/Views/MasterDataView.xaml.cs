/*
 * Code-behind whose constructor only builds the control's layout from XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class MasterDataView : UserControl
{
    public MasterDataView()
    {
        InitializeComponent();
    }
}
