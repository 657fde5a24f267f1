/*
 * Controls the removal page: it toggles the reboot notice, the expander and the company
 * representation, sets the message text, and switches between three info text blocks. SetInfo
 * keeps the name of the last shown block and its unformatted text in two fields, so the next call
 * can restore that text before another block is formatted. The color scheme is only stored and is
 * not used for painting here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Quadato.SetupManager;

namespace Quadato.Controls
{
    /// <summary>
    /// Interaction logic for PageRemove.xaml
    /// </summary>
    public partial class PageRemove : UserControl
    {
        /// <summary>
        /// Holds the name of the last shown info block ("Remove", "Removing" or "RemoveReady") and
        /// its text before formatting; both stay null until SetInfo first shows a block.
        /// </summary>
        private string m_LastInfoText    = null;
        private string m_LastInfoControl = null;

        /// <summary>
        /// Only stored; the setter repaints nothing.
        /// </summary>
        private int      m_CurrentGuiColorScheme = (int)GuiColorScheme.Dark;

        public PageRemove()
        {
            InitializeComponent();
        }

        public int CurrentGuiColorScheme
        {
            get
            {
                return m_CurrentGuiColorScheme;
            }
            set
            {
                m_CurrentGuiColorScheme = value;
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public void RebootIsVisible(bool isVisible)
        {
            if (isVisible == true)
                RemoveReboot.Visibility = Visibility.Visible;
            else
                RemoveReboot.Visibility = Visibility.Collapsed;
        }

        public void ActivateExpanderData(bool activate)
        {
            if (activate == true)
            {
                RemoveExpanderButton.IsExpanded = true;
            }
            else
            {
                RemoveExpanderButton.IsExpanded = false;
            }
        }

        public void ActivateCompanyRepresentation(string file, bool activate = true)
        {
            if (activate == true)
            {
                if (System.IO.File.Exists(file) == true)
                {
                    Uri uri = new Uri(file);
                }
                // The representation is made visible whether or not the file exists.
                RemoveCompanyRepresentation.Visibility = Visibility.Visible;
            }
            else
            {
                RemoveCompanyRepresentation.Visibility = Visibility.Collapsed;
            }
        }

        public void SetMessage(string msg = null)
        {
            // A null message clears the text instead of leaving the previous one.
            if (msg != null)
            {
                RemoveMessage.Text = msg;
            }
            else
            {
                RemoveMessage.Text = "";
            }
        }

        public void SetInfo(string control = null, string text = null)
        {
            // All three blocks are hidden first, so only the block named by control ends up
            // visible, and none when control is null or unknown.
            RemoveInfoRemoving.Visibility = Visibility.Collapsed;
            RemoveInfo.Visibility         = Visibility.Collapsed;
            RemoveInfoReady.Visibility    = Visibility.Collapsed;

            // Restores the template text that formatting overwrote: with a template such as
            // "Removing {0}" shown as "Removing app", the text is put back to "Removing {0}"
            // before it is read again below.
            if (m_LastInfoControl != null)
            {
                if (m_LastInfoControl.CompareTo("Remove") == 0)
                    RemoveInfo.Text = m_LastInfoText;
                else
                if (m_LastInfoControl.CompareTo("Removing") == 0)
                    RemoveInfoRemoving.Text = m_LastInfoText;
                else
                if (m_LastInfoControl.CompareTo("RemoveReady") == 0)
                    RemoveInfoReady.Text = m_LastInfoText;
            }
            if (control != null)
            {
                if (control.CompareTo("Remove") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText    = RemoveInfo.Text;
                    RemoveInfo.Visibility     = Visibility.Visible;
                }
                else
                if (control.CompareTo("Removing") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText    = RemoveInfoRemoving.Text;
                    // The template is formatted with text as its single argument, but the result
                    // is applied only when text is non-null; without text the block shows the
                    // template unchanged.
                    String text_removing = string.Format(m_LastInfoText, text);
                    if (text != null)
                        RemoveInfoRemoving.Text = text_removing;
                    RemoveInfoRemoving.Visibility = Visibility.Visible;
                }
                else
                if (control.CompareTo("RemoveReady") == 0)
                {
                    m_LastInfoControl = control;
                    m_LastInfoText    = RemoveInfoReady.Text;
                    // Works like the Removing case, except that formatting is skipped entirely
                    // when text is null.
                    String text_ready = m_LastInfoText;
                    if (text != null)
                        text_ready = string.Format(text_ready, text);
                    RemoveInfoReady.Text = text_ready;
                    RemoveInfoReady.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
