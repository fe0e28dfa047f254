namespace DB_Password.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DB_Password.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string _0_wurde_nicht_innerhalb_der_erwarteten_Zeit_beendet
        {
            get
            {
                return ResourceManager.GetString("_0_wurde_nicht_innerhalb_der_erwarteten_Zeit_beendet", resourceCulture);
            }
        }

        internal static string Das_Passwort_konnte_nicht_geändert_werdenn
        {
            get
            {
                return ResourceManager.GetString("Das_Passwort_konnte_nicht_geändert_werdenn", resourceCulture);
            }
        }

        internal static string Das_Passwort_konnte_nicht_gespeichert_werdenn
        {
            get
            {
                return ResourceManager.GetString("Das_Passwort_konnte_nicht_gespeichert_werdenn", resourceCulture);
            }
        }

        internal static string Das_Passwort_wurde_erfolgreich_geändert
        {
            get
            {
                return ResourceManager.GetString("Das_Passwort_wurde_erfolgreich_geändert", resourceCulture);
            }
        }

        internal static string Das_Passwort_wurde_zwar_in_der_FirebirdSecurityDatenbank_geändert_konnte_aber_nicht_für_die_GarnenoProgramme_hinterlegt_werdenn
        {
            get
            {
                return ResourceManager.GetString("Das_Passwort_wurde_zwar_in_der_FirebirdSecurityDatenbank_geändert_konnte_aber_nicht_für_die_GarnenoProgramme_hinterlegt_werdenn", resourceCulture);
            }
        }

        internal static string Der_Pfad_zur_FirebirdDatenbankIniDatei_konnte_nicht_aus_der_Registry_gelesen_werrden_
        {
            get
            {
                return ResourceManager.GetString("Der_Pfad_zur_FirebirdDatenbankIniDatei_konnte_nicht_aus_der_Registry_gelesen_werrden_", resourceCulture);
            }
        }

        internal static string Die_SecurityDatenbank_wurde_nicht_gefunden_Bitte_installieren_Sie_Firebird_neu
        {
            get
            {
                return ResourceManager.GetString("Die_SecurityDatenbank_wurde_nicht_gefunden_Bitte_installieren_Sie_Firebird_neu", resourceCulture);
            }
        }

        internal static string FEHLER
        {
            get
            {
                return ResourceManager.GetString("FEHLER", resourceCulture);
            }
        }

        internal static string Fügen_Sie_diese_beiden_Zeilen_hinzu_oder_falls_sie_schon_existieren_ändern_Sie_die_Zeilen_wie_folgtnn
        {
            get
            {
                return ResourceManager.GetString("Fügen_Sie_diese_beiden_Zeilen_hinzu_oder_falls_sie_schon_existieren_ändern_Sie_die_Zeilen_wie_folgtnn", resourceCulture);
            }
        }

        internal static string Gsecexe_wurde_nicht_gefunden_Bitte_installieren_Sie_Firebird_neu
        {
            get
            {
                return ResourceManager.GetString("Gsecexe_wurde_nicht_gefunden_Bitte_installieren_Sie_Firebird_neu", resourceCulture);
            }
        }

        internal static string Neues_DatenbankPasswort_für_den_Benutzer_0_angeben
        {
            get
            {
                return ResourceManager.GetString("Neues_DatenbankPasswort_für_den_Benutzer_0_angeben", resourceCulture);
            }
        }

        internal static string Ungültiger_Benutzername_Das_Passwort_kann_nur_von_Benutzer_GARNENO_oder_SYSDBA_geändert_werden
        {
            get
            {
                return ResourceManager.GetString("Ungültiger_Benutzername_Das_Passwort_kann_nur_von_Benutzer_GARNENO_oder_SYSDBA_geändert_werden", resourceCulture);
            }
        }

        internal static string Wenn_dies_fehlschlägt_erstellen_oder_ändern_Sie_folgende_Datein
        {
            get
            {
                return ResourceManager.GetString("Wenn_dies_fehlschlägt_erstellen_oder_ändern_Sie_folgende_Datein", resourceCulture);
            }
        }

        internal static string Wiederholen_sie_den_Vorgang_und_geben_Sie_in_alle_3_Felder_das_neue_Passwort_ein
        {
            get
            {
                return ResourceManager.GetString("Wiederholen_sie_den_Vorgang_und_geben_Sie_in_alle_3_Felder_das_neue_Passwort_ein", resourceCulture);
            }
        }
    }
}
