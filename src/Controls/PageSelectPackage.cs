/*
 * Code-behind for a package-selection page that shows one of three status labels with formatted
 * text, sets the setup-mode radio buttons to match, toggles the target field, and fills the
 * license viewer from application resources. SetMessages keeps a label's unformatted text in two
 * fields, so a later call can put the placeholder template back before it formats again. The
 * license viewer is built on load by putting four resource strings into a XAML template and
 * parsing the result into a FlowDocument.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Text;
using System.IO;
using Quadato.SetupManager;

namespace Quadato.Controls
{
    /// <summary>
    /// Interaktionslogik für PageSelectPackage.xaml
    /// </summary>
    public partial class PageSelectPackage : UserControl
    {
        /// <summary>
        /// Label name and its pre-format text from the last recognised SetMessages call; both stay
        /// null until then and are never reset.
        /// </summary>
        private string m_LastMessageText = null;
        private string m_LastMessageControl = null;
        private int m_NavigatedToRegistration = 1;
        private string m_ProductName = null;

        private int m_CurrentGuiColorScheme = (int)GuiColorScheme.Dark;

        public PageSelectPackage()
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

        // sets different messages from the setup droplet
        public void SetMessages(string control = null, string text = null)
        {
            // Every call starts from a blank state, with all labels hidden and standard mode
            // checked, so only the branch chosen below can show a label or pick user-defined mode.
            SelectPackageMessageAllreadyInstalled.Visibility = System.Windows.Visibility.Hidden;
            SelectPackageMessageFileNotFound.Visibility = System.Windows.Visibility.Hidden;
            SelectPackageMessageFileCorrupt.Visibility = System.Windows.Visibility.Hidden;
            SelectSetupModeStandart.IsChecked = true;
            // Restore the template that the previous call overwrote; otherwise a second call would
            // read already formatted text with no placeholder left. For example, "{0} is
            // installed" with text "X" shows "X is installed", and is set back here first.
            if (m_LastMessageControl != null) {
                if (m_LastMessageControl.CompareTo("AllreadyInstalled") == 0) SelectPackageMessageAllreadyInstalled.Content = m_LastMessageText;
                else if (m_LastMessageControl.CompareTo("FileNotFound") == 0) SelectPackageMessageFileNotFound.Content = m_LastMessageText;
                else if (m_LastMessageControl.CompareTo("FileCorrupt") == 0) SelectPackageMessageFileCorrupt.Content = m_LastMessageText;
            }
            if (control != null) {
                // Any other name, or a null control, leaves every label hidden.
                if (control.CompareTo("AllreadyInstalled") == 0) {
                    m_LastMessageControl = "AllreadyInstalled";
                    m_LastMessageText = SelectPackageMessageAllreadyInstalled.Content.ToString();
                    // The label's current Content is used as the format with text as {0}; it is
                    // written back only when text is given, so a null text shows the template
                    // unchanged.
                    string s = string.Format(m_LastMessageText, text);
                    if(text != null) SelectPackageMessageAllreadyInstalled.Content = s;
                    SelectPackageMessageAllreadyInstalled.Visibility = System.Windows.Visibility.Visible;
                    // An already-installed package also switches to the user-defined setup mode,
                    // overriding the standard mode set above.
                    SelectSetupModeUserdefined.IsChecked = true;
                }
                else if (control.CompareTo("FileNotFound") == 0) {
                    m_LastMessageControl = "FileNotFound";
                    m_LastMessageText = SelectPackageMessageFileNotFound.Content.ToString();
                    string s = string.Format(m_LastMessageText, text);
                    if (text != null) SelectPackageMessageFileNotFound.Content = s;
                    SelectPackageMessageFileNotFound.Visibility = System.Windows.Visibility.Visible;
                }
                else if (control.CompareTo("FileCorrupt") == 0) {
                    m_LastMessageControl = "FileCorrupt";
                    m_LastMessageText = SelectPackageMessageFileCorrupt.Content.ToString();
                    string s = string.Format(m_LastMessageText, text);
                    if (text != null) SelectPackageMessageFileCorrupt.Content = s;
                    SelectPackageMessageFileCorrupt.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public int NavigatedToRegistration
        {
            get { return m_NavigatedToRegistration; }
            set { m_NavigatedToRegistration = value; }
        }

        public string ProductName
        {
            get { return m_ProductName; }
            set { m_ProductName = value; }
        }

        public void SelectTargetIsVisible(bool isVisible)
        {
            if (isVisible)
            {
                SelectPackageTarget.Visibility = System.Windows.Visibility.Visible;
                SelectPackageTargetDescription.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps both controls' space in the layout, so the
                // page does not shift.
                SelectPackageTarget.Visibility = System.Windows.Visibility.Hidden;
                SelectPackageTargetDescription.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Builds the license text when the viewer loads; FindResource throws if any of the five
        /// keys is missing, and the casts fail if a resource is not a string.
        /// </summary>
        private void SelectPackageCopyrightViewer_Loaded(object sender, RoutedEventArgs e)
        {
            string xamlTemplate = "";
            string part1 = ""; // load locale
            string part2 = ""; // load locale
            string part3 = ""; // load locale
            string part4 = ""; // load locale

            xamlTemplate = (string)Application.Current.FindResource("ID_RichTextBox_LicenseAgreementViewer");
            part1 = (string)Application.Current.FindResource("ID_RichTextBox_LicenseAgreementViewer_1");
            part2 = (string)Application.Current.FindResource("ID_RichTextBox_LicenseAgreementViewer_2");
            part3 = (string)Application.Current.FindResource("ID_RichTextBox_LicenseAgreementViewer_3");
            part4 = (string)Application.Current.FindResource("ID_RichTextBox_LicenseAgreementViewer_4");

            xamlTemplate = xamlTemplate.Replace("{{ID_RichTextBox_LicenseAgreementViewer_1}}", part1);
            xamlTemplate = xamlTemplate.Replace("{{ID_RichTextBox_LicenseAgreementViewer_2}}", part2);
            xamlTemplate = xamlTemplate.Replace("{{ID_RichTextBox_LicenseAgreementViewer_3}}", part3);
            xamlTemplate = xamlTemplate.Replace("{{ID_RichTextBox_LicenseAgreementViewer_4}}", part4);
            // Escaping runs after the substitutions so ampersands inside the inserted parts are
            // escaped too; the XAML parser rejects a bare '&'.
            xamlTemplate = xamlTemplate.Replace("&", "&amp;");
            var byteArray = Encoding.UTF8.GetBytes(xamlTemplate);
            Stream stream = new MemoryStream(byteArray);
            FlowDocument doc = new FlowDocument();
            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
            // The document is assigned only when the range accepts XAML; otherwise the viewer
            // keeps its current content.
            if (range.CanLoad(DataFormats.Xaml))
            {
                range.Load(stream, DataFormats.Xaml);
                SelectPackageCopyrightViewer.Document = doc;
            }
        }
    }
}
