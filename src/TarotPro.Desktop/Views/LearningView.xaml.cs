/*
 * Code-behind that only loads the learning screen's layout defined in XAML.
 */
using System.Windows.Controls;

namespace TarotPro.Desktop.Views;

public partial class LearningView : UserControl
{
    public LearningView()
    {
        InitializeComponent();
    }
}
