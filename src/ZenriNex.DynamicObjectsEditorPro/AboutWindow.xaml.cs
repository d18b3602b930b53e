/*
 * Code-behind for the about dialog; the second constructor sets the given window as owner before
 * the XAML content is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenriNex.DynamicObjectsEditorPro
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        public AboutWindow(Window parent)
        {
            Owner = parent;

            InitializeComponent();
        }
    }
}
