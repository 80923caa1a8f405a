// Replaces the maker's FortuneKit framework (rewritten from this program's callers).
/*
 * Code-behind that only loads the view's layout defined in XAML; the view binds to the shell view model it inherits.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class AiAssistantView : UserControl
{
    public AiAssistantView()
    {
        InitializeComponent();
    }
}
