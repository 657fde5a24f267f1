/*
 * Code-behind for a version-selection page that only initializes its XAML content and holds a
 * color scheme as the int of GuiColorScheme, Dark unless a caller sets it; its Loaded handler does
 * nothing.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using Quadato.SetupManager;

namespace Quadato.Controls
{
    /// <summary>
    /// Interaktionslogik für PageSelectVersion.xaml
    /// </summary>
    public partial class PageSelectVersion : UserControl
    {
        private int m_CurrentGuiColorScheme = (int)GuiColorScheme.Dark;

        public PageSelectVersion()
        {
            this.InitializeComponent();
        }

        public int CurrentGuiColorScheme
        {
            get { return m_CurrentGuiColorScheme; }
            set { m_CurrentGuiColorScheme = value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
