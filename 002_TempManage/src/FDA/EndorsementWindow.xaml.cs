/*
 * A dialog that either adds a new endorsement or renames an existing one, depending on whether the
 * constructor receives null. Save rejects an empty name, trims the text, and calls FdaDbService to
 * add or update. It shows a message and writes a system log entry on success and on failure.
 * DialogResult becomes true only after a successful save, so the window stays open to retry after
 * a failure. Close ends the dialog with false.
 */
using TempManage.Database;
using TempManage.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using TempManage.Properties;

namespace TempManage.FDA
{
    /// <summary>
    /// Interaction logic for EndorsementWindow.xaml
    /// </summary>
    public partial class EndorsementWindow : Window
    {
        /// <summary>
        /// Takes the shared database service from AppServer when the window is created. Save uses
        /// it for both adding and updating.
        /// </summary>
        public FdaDbService _FdaService = AppServer._FdaDbService;
        /// <summary>
        /// Null means add mode. Otherwise it is the caller's own object, which Save changes in
        /// place.
        /// </summary>
        public Endorsement _Endorsement;
        /// <summary>
        /// The mode chosen here fixes the window title, and in edit mode the text box is pre-filled
        /// with the current name.
        /// </summary>
        public EndorsementWindow(Endorsement endorsement)
        {
            InitializeComponent();

            if (endorsement == null)
            {
                this.Title = TempManage.Properties.Resources.l_324;
            }
            else
            {
                this.Title = TempManage.Properties.Resources.l_327;
                this.txtEndorsementName.Text = endorsement.EndorsementName;
            }
            _Endorsement = endorsement;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Rejects text that is empty or only whitespace. The window stays open after the error
            // message so the user can type a name.
            if(string.IsNullOrWhiteSpace(txtEndorsementName.Text.ToString()))
            {
                MessageBox.Show(TempManage.Properties.Resources.l_328, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            bool result = false;
            if (_Endorsement == null)
            {
                // Add mode builds a new Endorsement with only its name set and hands it to
                // EndorsementAdd.
                var endorsement = new Endorsement();
                endorsement.EndorsementName = this.txtEndorsementName.Text.ToString().Trim();
                if (_FdaService.EndorsementAdd(endorsement))
                {
                    result = true;
                    MessageBox.Show(TempManage.Properties.Resources.l_329, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    // The log entry is written after the message box closes, because
                    // MessageBox.Show blocks until the user confirms.
                    AppServer.InSystemLog(LogType.System, OP.EndorsementAdd, string.Format(TempManage.Properties.Resources.l_367, endorsement.EndorsementName));
                }
                else
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_330, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    AppServer.InSystemLog(LogType.System, OP.EndorsementAdd, string.Format(TempManage.Properties.Resources.l_368, endorsement.EndorsementName));
                }
            }
            else
            {
                // The caller's object is renamed before EndorsementUpdate runs. If the update
                // fails, that object still holds the new name.
                _Endorsement.EndorsementName = this.txtEndorsementName.Text.ToString().Trim();
                if (_FdaService.EndorsementUpdate(_Endorsement))
                {
                    result = true;
                    MessageBox.Show(TempManage.Properties.Resources.l_331, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    AppServer.InSystemLog(LogType.System, OP.EndorsementEdit, string.Format(TempManage.Properties.Resources.l_369, _Endorsement.EndorsementName));
                }
                else
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_332, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    AppServer.InSystemLog(LogType.System, OP.EndorsementEdit, string.Format(TempManage.Properties.Resources.l_370, _Endorsement.EndorsementName));
                }
            }
            // Setting DialogResult closes the window and returns true to ShowDialog. On failure it
            // is left unset, so the dialog stays open.
            if (result)
            {
                DialogResult = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog and reports false to the caller, without saving anything.
            DialogResult = false;
        }
    }
}
