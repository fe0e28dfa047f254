// The strongly typed access to Resources.resx: one property a text, read in the UI culture.
namespace DataPreparerEdit.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null) resourceMan = new global::System.Resources.ResourceManager("DataPreparerEdit.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string Name)
        {
            return ResourceManager.GetString(Name, Culture);
        }

        internal static string Alle_Änderungen_wurden_erfolgreich_ausgeführt { get { return Get("Alle_Änderungen_wurden_erfolgreich_ausgeführt"); } }
        internal static string BESTÄTIGEN { get { return Get("BESTÄTIGEN"); } }
        internal static string Beim_Ausführen_des_Änderungsscriptes_ist_ein_Fehler_aufgetreten { get { return Get("Beim_Ausführen_des_Änderungsscriptes_ist_ein_Fehler_aufgetreten"); } }
        internal static string Beim_Ausführen_des_Änderungsscriptes_ist_folgender_Fehler_aufgetretenn0 { get { return Get("Beim_Ausführen_des_Änderungsscriptes_ist_folgender_Fehler_aufgetretenn0"); } }
        internal static string Beim_Einlesen_der_ZählerBeschreibung_ist_folgender_Fehler_aufgetretenn { get { return Get("Beim_Einlesen_der_ZählerBeschreibung_ist_folgender_Fehler_aufgetretenn"); } }
        internal static string Beim_Importieren_der_gelesenen_HDBDaten_in_die_Rohdatentabelle_ist_folgender_Fehler_aufgetretenn0 { get { return Get("Beim_Importieren_der_gelesenen_HDBDaten_in_die_Rohdatentabelle_ist_folgender_Fehler_aufgetretenn0"); } }
        internal static string Beim_Lesen_der_Rohdaten_ist_folgender_Fehler_aufgetretenn0 { get { return Get("Beim_Lesen_der_Rohdaten_ist_folgender_Fehler_aufgetretenn0"); } }
        internal static string Beim_Lesen_der_Zählerwerte_aus_der_Datenbank_ist_folgender_Fehler_aufgetretenn { get { return Get("Beim_Lesen_der_Zählerwerte_aus_der_Datenbank_ist_folgender_Fehler_aufgetretenn"); } }
        internal static string Beim_Löschen_der_Einträge_des_aktuell_gewählten_Datenpunktes_ist_folgender_Fehler_aufgetretenn0 { get { return Get("Beim_Löschen_der_Einträge_des_aktuell_gewählten_Datenpunktes_ist_folgender_Fehler_aufgetretenn0"); } }
        internal static string Beim_Schreiben_der_Messwerte_in_die_Datenbank_ist_ein_Fehler_aufgetreten { get { return Get("Beim_Schreiben_der_Messwerte_in_die_Datenbank_ist_ein_Fehler_aufgetreten"); } }
        internal static string Beim_Schreiben_der_Messwerte_in_die_Datenbank_ist_folgender_Fehler_aufgetretenn0 { get { return Get("Beim_Schreiben_der_Messwerte_in_die_Datenbank_ist_folgender_Fehler_aufgetretenn0"); } }
        internal static string Beim_Speichern_der_geänderten_Messwert_ist_folgender_Fehler_aufgetretenn { get { return Get("Beim_Speichern_der_geänderten_Messwert_ist_folgender_Fehler_aufgetretenn"); } }
        internal static string Beim_Speichern_der_Änderungen_von_Gerät_0_ist_ein_Fehler_aufgetreten { get { return Get("Beim_Speichern_der_Änderungen_von_Gerät_0_ist_ein_Fehler_aufgetreten"); } }
        internal static string Beim_Speichern_der_Änderungen_von_Gerät_0_ist_folgender_Fehler_aufgetretenn1 { get { return Get("Beim_Speichern_der_Änderungen_von_Gerät_0_ist_folgender_Fehler_aufgetretenn1"); } }
        internal static string Beim_Speichern_des_Änderungsscriptes_ist_folgender_Fehler_aufgetreten { get { return Get("Beim_Speichern_des_Änderungsscriptes_ist_folgender_Fehler_aufgetreten"); } }
        internal static string Bisher_wurden_keine_Änderungen_im_Änderungsscript_protokolliert { get { return Get("Bisher_wurden_keine_Änderungen_im_Änderungsscript_protokolliert"); } }
        internal static string Bitte_stellen_Sie_zuerst_den_Zeitbereich_ein { get { return Get("Bitte_stellen_Sie_zuerst_den_Zeitbereich_ein"); } }
        internal static string Bitte_wählen_Sie_zuerst_einen_Datenpunkt_aus { get { return Get("Bitte_wählen_Sie_zuerst_einen_Datenpunkt_aus"); } }
        internal static string Daten_von_DP_0_werden_ab_dem_1_gelöscht { get { return Get("Daten_von_DP_0_werden_ab_dem_1_gelöscht"); } }
        internal static string Daten_von_DP_0_wurden_erfolgreich_gelöscht { get { return Get("Daten_von_DP_0_wurden_erfolgreich_gelöscht"); } }
        internal static string Daten_von_DP_0konnten_nicht_gelöscht_werden { get { return Get("Daten_von_DP_0konnten_nicht_gelöscht_werden"); } }
        internal static string Der_Zeitstempel_ist_kleiner_als_der_des_letzten_Eintrags_in_der_Liste_Wollen_Sie_den_Zählerstand_trotzdem_Hinzufügen { get { return Get("Der_Zeitstempel_ist_kleiner_als_der_des_letzten_Eintrags_in_der_Liste_Wollen_Sie_den_Zählerstand_trotzdem_Hinzufügen"); } }
        internal static string Der_aktuelle_Wert_weicht_sehr_stark_von_dem_des_letzten_Intervalls_ab_0F3__1F3_n_Wert_trotzdem_übernehmen { get { return Get("Der_aktuelle_Wert_weicht_sehr_stark_von_dem_des_letzten_Intervalls_ab_0F3__1F3_n_Wert_trotzdem_übernehmen"); } }
        internal static string Der_eingegebene_Korrekturwert_ergibt_keine_Veränderung { get { return Get("Der_eingegebene_Korrekturwert_ergibt_keine_Veränderung"); } }
        internal static string Der_eingegebene_Zeitstempel_liegt_in_der_Zukunft_Das_Hinzufügen_des_Zählers_mit_diesem_Zeitstempel_ist_nicht_möglich { get { return Get("Der_eingegebene_Zeitstempel_liegt_in_der_Zukunft_Das_Hinzufügen_des_Zählers_mit_diesem_Zeitstempel_ist_nicht_möglich"); } }
        internal static string Der_zeilich_vorangehende_Zählerstand_ist_größer_als_der_aktuell_eingegebene_Zählerstand_0F3__1F3nDies_ist_nur_der_Fall_wenn_ein_Zähler_getauscht_oder_ein_Zählerüberlauf_stattfandn_Zählerstand_trotzdem_übernehmen { get { return Get("Der_zeilich_vorangehende_Zählerstand_ist_größer_als_der_aktuell_eingegebene_Zählerstand_0F3__1F3nDies_ist_nur_der_Fall_wenn_ein_Zähler_getauscht_oder_ein_Zählerüberlauf_stattfandn_Zählerstand_trotzdem_übernehmen"); } }
        internal static string Die_Korrekturwerte_ergeben_keine_Veränderung { get { return Get("Die_Korrekturwerte_ergeben_keine_Veränderung"); } }
        internal static string Die_aktuelle_Intervalldauer_weicht_starkt_von_der_vorangegangenen_Intervalldauer_ab_0__1nZählerstand_trotzdem_übernehmen { get { return Get("Die_aktuelle_Intervalldauer_weicht_starkt_von_der_vorangegangenen_Intervalldauer_ab_0__1nZählerstand_trotzdem_übernehmen"); } }
        internal static string Die_mittlere_Leistung_im_aktuellen_Intervall_weicht_sehr_stark_von_der_des_letzten_Intervalls_ab_0F3__1F3nZählerstand_trotzdem_übernehmen { get { return Get("Die_mittlere_Leistung_im_aktuellen_Intervall_weicht_sehr_stark_von_der_des_letzten_Intervalls_ab_0F3__1F3nZählerstand_trotzdem_übernehmen"); } }
        internal static string Die_Änderungen_von_Gerät_0_wurden_erfolgreich_übernommennBitte_beachten_Sie_dass_die_Änderungen_erst_beim_nächsten_Lauf_des_Datapreparers_also_in_ca_510_Minuten_wirksam_werden { get { return Get("Die_Änderungen_von_Gerät_0_wurden_erfolgreich_übernommennBitte_beachten_Sie_dass_die_Änderungen_erst_beim_nächsten_Lauf_des_Datapreparers_also_in_ca_510_Minuten_wirksam_werden"); } }
        internal static string Ein_Eintrag_mit_diesem_Zeitstempel_existiert_bereits_Das_Hinzufügen_des_Messwertes_mit_diesem_Zeitstempel_ist_nicht_möglich { get { return Get("Ein_Eintrag_mit_diesem_Zeitstempel_existiert_bereits_Das_Hinzufügen_des_Messwertes_mit_diesem_Zeitstempel_ist_nicht_möglich"); } }
        internal static string Es_werden_jetzt_alle_0_im_Änderungsscript_eingetragenen_Änderungen_auf_die_Datenbank_angewendet_Dies_kann_einige_Minuten_dauernnnÄnderungen_jetzt_anwenden { get { return Get("Es_werden_jetzt_alle_0_im_Änderungsscript_eingetragenen_Änderungen_auf_die_Datenbank_angewendet_Dies_kann_einige_Minuten_dauernnnÄnderungen_jetzt_anwenden"); } }
        internal static string Es_werden_nun_die_Einträge_des_aktuell_gewählten_Datenpunktes_ab_dem_0_gelöscht_damit_sie_beim_nächsten_Import_neu_importiert_werden_könnenn_Einträge_jetzt_löschen { get { return Get("Es_werden_nun_die_Einträge_des_aktuell_gewählten_Datenpunktes_ab_dem_0_gelöscht_damit_sie_beim_nächsten_Import_neu_importiert_werden_könnenn_Einträge_jetzt_löschen"); } }
        internal static string Es_wurde_kein_Eintrag_ab_dem_gelöscht_werden_soll_ausgewählt { get { return Get("Es_wurde_kein_Eintrag_ab_dem_gelöscht_werden_soll_ausgewählt"); } }
        internal static string Es_wurde_kein_Wert_zum_Korrigieren_ausgewählt { get { return Get("Es_wurde_kein_Wert_zum_Korrigieren_ausgewählt"); } }
        internal static string Es_wurde_noch_kein_Datenpunkt_ausgewählt { get { return Get("Es_wurde_noch_kein_Datenpunkt_ausgewählt"); } }
        internal static string FEHLER { get { return Get("FEHLER"); } }
        internal static string Fehler_gefunden { get { return Get("Fehler_gefunden"); } }
        internal static string Geänderte_Messwerte_werden_in_der_Datenbank_korrigiert { get { return Get("Geänderte_Messwerte_werden_in_der_Datenbank_korrigiert"); } }
        internal static string Geänderte_Messwerte_wurden_erfolgreich_übernommen { get { return Get("Geänderte_Messwerte_wurden_erfolgreich_übernommen"); } }
        internal static string Geänderte_Messwerte_wurden_zwar_übernommen_allerdings_trat_ein_Fehler_beim_Speichern_der_Scriptdatei_auf { get { return Get("Geänderte_Messwerte_wurden_zwar_übernommen_allerdings_trat_ein_Fehler_beim_Speichern_der_Scriptdatei_auf"); } }
        internal static string INFORMATION { get { return Get("INFORMATION"); } }
        internal static string Kein_weiterer_Fehler_gefunden { get { return Get("Kein_weiterer_Fehler_gefunden"); } }
        internal static string Keine_weitere_Korrektur_gefunden { get { return Get("Keine_weitere_Korrektur_gefunden"); } }
        internal static string Korrektur_gefunden { get { return Get("Korrektur_gefunden"); } }
        internal static string Sie_haben_beim_aktuellen_Gerät_Einstellungen_geändertnWollen_Sie_die_Einstellungen_Übernehmen { get { return Get("Sie_haben_beim_aktuellen_Gerät_Einstellungen_geändertnWollen_Sie_die_Einstellungen_Übernehmen"); } }
        internal static string WARNUNG { get { return Get("WARNUNG"); } }
        internal static string _0_Einträge_im_gewählten_Zeitbereich_gefunden { get { return Get("_0_Einträge_im_gewählten_Zeitbereich_gefunden"); } }
        internal static string _0_Einträge_zur_Korrektur_ausgewählt { get { return Get("_0_Einträge_zur_Korrektur_ausgewählt"); } }
        internal static string _1_Eintrag_zur_Korrektur_ausgewählt { get { return Get("_1_Eintrag_zur_Korrektur_ausgewählt"); } }
        internal static string ddMMyyyy_HHmmss { get { return Get("ddMMyyyy_HHmmss"); } }
        internal static string Änderungen_von_Gerät_0_wurden_erfolgreich_gespeichert { get { return Get("Änderungen_von_Gerät_0_wurden_erfolgreich_gespeichert"); } }
        internal static string Änderungsscript_wird_auf_Datenbank_angewendet { get { return Get("Änderungsscript_wird_auf_Datenbank_angewendet"); } }
    }
}
