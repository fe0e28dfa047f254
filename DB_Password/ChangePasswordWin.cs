/*
 * Provides a WPF dialog in which the user named in Cml_User changes their Firebird password.
 * Window_Loaded sets the UI culture from Cml_Culture and fills in the header, so both public
 * fields must be set before the window is shown. The OK command only becomes available when the
 * three password boxes pass the check in cbOK_Zurück_CanExecute. Its handler first changes the
 * password in the Firebird security database through DB_password.ChangePassword. It then stores
 * the encoded password in the INI file and reads it back to verify it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SWTOOLS;
using Infralution.Localization.Wpf;
using DB_Password.Properties;
namespace DB_Password
{
    /// <summary>
    /// Interaction logic for DB_Password.xaml
    /// </summary>
    public partial class ChangePasswordWin : Window
    {
        /// <summary>
        /// Set by the caller before the window loads. Window_Loaded passes it to swtools.GetEintrag
        /// with index 0 and separator "-" and builds a CultureInfo from the result.
        /// </summary>
        public string Cml_Culture;
        /// <summary>
        /// Must be non-null before Loaded fires. It is compared upper-cased against the two allowed
        /// user constants and is also used as given in the INI section shown in the error text.
        /// </summary>
        public string Cml_User;
        public static RoutedCommand OK_Zurück = new RoutedCommand();
        public static RoutedCommand Abbruch_Zurück = new RoutedCommand();
        /// <summary>
        /// Passed to DB_password and used both to encode the INI entry and to decode it again when
        /// checking it, so the read-back compare uses the same key that wrote it.
        /// </summary>
        string key = "<encryption-key>";
      
      
        public ChangePasswordWin()
        {
            InitializeComponent();

          
        }

        /// <summary>
        /// Selecting all lets typing replace the whole existing entry; the cast assumes the handler
        /// is attached only to PasswordBox controls.
        /// </summary>
        private void tbPasswort_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }


        private void cbOK_Zurück_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The check is case-insensitive through ToUpper, so "sysdba" passes. Any other user is
            // rejected before gsec runs.
            if (Cml_User.ToUpper() != DB_password.UserADMIN && Cml_User.ToUpper() != DB_password.UserGARNENO)
            {
                MessageBox.Show(Application.Current.MainWindow,DB_Password.Properties.Resources.Ungültiger_Benutzername_Das_Passwort_kann_nur_von_Benutzer_GARNENO_oder_SYSDBA_geändert_werden, "OK!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // The database is changed first. The INI file is only written when this returns null
            // or a warning, so the stored copy never gets ahead of the server.
            Exception err = DB_password.ChangePassword(Cml_User,tbOldPasswort.Password, tbNewPasswort1.Password);
            DB_password pw=new DB_password(key);

            // A gsec warning counts as success; its message is kept in txt and appended to the
            // success message.
            if (err == null||err is DatabaseSecurityWarning)
            {
                string txt = string.Empty;
                if (err is DatabaseSecurityWarning) txt = "\n\n"+err.Message;
                err = pw.Set_DB_PasswordInINI(Cml_User, tbNewPasswort1.Password);
                if (err == null)
                {
                    //Gespeicherten Text auf Korrektheit prüfen
                    string PW_FromIni;
                    if (Cml_User.ToUpper() == DB_password.UserADMIN)
                        PW_FromIni = pw.Get_Firebird_PW_For_User_SYSDBA();
                    else if (Cml_User.ToUpper() == DB_password.UserGARNENO)
                        PW_FromIni = pw.Get_Firebird_PW_For_User_GARNENO();
                    else
                    {
                        MessageBox.Show(Application.Current.MainWindow,DB_Password.Properties.Resources.Ungültiger_Benutzername_Das_Passwort_kann_nur_von_Benutzer_GARNENO_oder_SYSDBA_geändert_werden, "OK!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    // The getters return an empty string when reading fails. Because CanExecute
                    // rules out an empty new password, a read failure always ends in the error
                    // branch, which shows the INI path and the encoded line so it can be entered
                    // by hand.
                    if (PW_FromIni == tbNewPasswort1.Password)
                    {
                        MessageBox.Show(Application.Current.MainWindow,DB_Password.Properties.Resources.Das_Passwort_wurde_erfolgreich_geändert+txt, "OK!", MessageBoxButton.OK, MessageBoxImage.Information);
                        Close();
                    }
                    else
                        MessageBox.Show(Application.Current.MainWindow,string.Format(DB_Password.Properties.Resources.Das_Passwort_wurde_zwar_in_der_FirebirdSecurityDatenbank_geändert_konnte_aber_nicht_für_die_GarnenoProgramme_hinterlegt_werdenn +
                             DB_Password.Properties.Resources.Wiederholen_sie_den_Vorgang_und_geben_Sie_in_alle_3_Felder_das_neue_Passwort_ein +
                             DB_Password.Properties.Resources.Wenn_dies_fehlschlägt_erstellen_oder_ändern_Sie_folgende_Datein + "{0}\n" +
                             DB_Password.Properties.Resources.Fügen_Sie_diese_beiden_Zeilen_hinzu_oder_falls_sie_schon_existieren_ändern_Sie_die_Zeilen_wie_folgtnn +
                             "[USER_"+Cml_User+"]\nPassword={1}", DB_password.GetDatabaseConfigFileName(), pw.GetCodedPWString(tbNewPasswort1.Password)), DB_Password.Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                    MessageBox.Show(Application.Current.MainWindow,DB_Password.Properties.Resources.Das_Passwort_konnte_nicht_gespeichert_werdenn+err.Message, DB_Password.Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);

            }
            else
            {
                // Reached for gsec errors, timeouts and exceptions; the error message from
                // DB_password is shown to the user.
                MessageBox.Show(Application.Current.MainWindow,DB_Password.Properties.Resources.Das_Passwort_konnte_nicht_geändert_werdenn + err.Message, DB_Password.Properties.Resources.FEHLER, MessageBoxButton.OK, MessageBoxImage.Error);
                

            }
        }

        /// <summary>
        /// For example, old "a", new "b" and confirm "b" enables OK; a confirm of "c" or an empty
        /// old field disables it.
        /// </summary>
        private void cbOK_Zurück_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = tbOldPasswort.Password != string.Empty && tbNewPasswort1.Password != string.Empty && tbNewPasswort2.Password == tbNewPasswort1.Password;
        }

        private void cbAbbruch_Zurück_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            this.DialogResult = false;
        }

        private void cbAbbruch_Zurück_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The culture is set before the header is formatted, so the header text comes from the
            // chosen language.
            CultureManager.UICulture = new System.Globalization.CultureInfo(swtools.GetEintrag(Cml_Culture, 0, "", "-", false));

            tblHeader.Text = string.Format(DB_Password.Properties.Resources.Neues_DatenbankPasswort_für_den_Benutzer_0_angeben, Cml_User.ToUpper());
            tbOldPasswort.Focus();
        }

        
    }
}
