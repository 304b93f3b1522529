// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// The message box and the button the App uses, in plain WPF form.
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public static class ModernDialog
    {
        public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button, Window owner = null)
        {
            return owner == null ? MessageBox.Show(text, title, button) : MessageBox.Show(owner, text, title, button);
        }
    }

    public class ModernBorderedButton : Button
    {
    }
}
