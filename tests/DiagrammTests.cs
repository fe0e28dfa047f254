using SWTOOLS;
using System;
using System.Drawing;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What of Diagramm runs without WPF, which Mono lacks: the µs times of the X axis and the
    /// resources that the control reads when it is built and its menus are made.
    /// </summary>
    public class DiagrammTests
    {
        [Fact]
        public void Time1980µs_CountsMicrosecondsAsTheTimeStands_AndRoundTrips()
        {
            Assert.Equal(1500000L, swtools.TimeToTime1980µs(new DateTime(1980, 1, 1, 0, 0, 1, 500)));
            Assert.Equal(-86400000000L, swtools.TimeToTime1980µs(new DateTime(1979, 12, 31)));
            DateTime T = new DateTime(2026, 7, 1, 12, 30, 0, DateTimeKind.Local).AddTicks(12340);
            Assert.Equal(swtools.TimeToTime1980µs(T), swtools.TimeToTime1980µs(DateTime.SpecifyKind(T, DateTimeKind.Utc)));
            Assert.Equal(T, swtools.Time1980µsToTime(swtools.TimeToTime1980µs(T)));
        }

        static object Res(string Class, string Name)
        {
            Type t = Assembly.Load("Diagramm").GetType("Diagramm." + Class);
            return t.GetProperty(Name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void Resources_HoldEveryEntryTheControlReads()
        {
            foreach (string n in new[] { "arrow_left_green", "arrow_right_green", "view_previous", "view", "view_1_1", "printer3" })
                Assert.IsType<Bitmap>(Res("Properties.Resources", n));
            foreach (string n in new[] { "cm_Zurück", "cm_Heute", "cm_YBereichAnpassen", "cm_ImmerAktuellenZeitbereichAnzeigen", "cm_Cursormessung", "cm_MinMaxWerteAnzeigen", "cm_Drucken" })
                Assert.False(string.IsNullOrEmpty((string)Res("Properties.Resources", n)), n);
            foreach (string n in new[] { "bBack_Forward_Tooltip", "State_OFF", "State_ON", "Verschiebung_Auswahl_05xBereich", "Verschiebung_Auswahl_1xBereich",
                                         "Verschiebung_Auswah_1Std", "Verschiebung_Auswah_1Tag", "Verschiebung_Auswahl_05Tage", "Verschiebung_Auswah_1Tag0Uhr", "Verschiebung_Auswah_1Woche" })
                Assert.False(string.IsNullOrEmpty((string)Res("Diagramm_Res", n)), n);
            // The format strings show what the code hands them: the time range, the value and its unit.
            Assert.Equal("Diagramm 01.07. - 02.07.", string.Format((string)Res("Properties.Resources", "Header"), "01.07.", "02.07."));
            Assert.Equal("Min 7 kW", string.Format((string)Res("Properties.Resources", "MarkerTextMin"), 7.0, "kW"));
            Assert.Equal("Max 9 kW", string.Format((string)Res("Properties.Resources", "MarkerTextMax"), 9.0, "kW"));
        }
    }
}
