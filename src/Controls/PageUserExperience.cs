/*
 * Code-behind for a user-experience page that initializes its XAML content and keeps a color
 * scheme as the int of GuiColorScheme, defaulting to Dark; the Loaded handler is empty.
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
    /// Interaktionslogik für PageUserExperience.xaml
    /// </summary>
    public partial class PageUserExperience : UserControl
    {
        private int m_CurrentGuiColorScheme = (int)GuiColorScheme.Dark;

        public PageUserExperience()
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
