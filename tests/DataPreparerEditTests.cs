/*
 * Exercises the logic of DataPreparerEdit's editing screens without their WPF controls. A sorted
 * collection of raw readings keeps each reading linked to the one before it and derives a mean
 * power from the pair. An entry that wraps a stored value rounds and localises what it shows,
 * writes changes through and raises change notifications. The embedded resource texts are also
 * checked. Readings are built from a fixed UTC start time plus an offset in hours.
 */
using DataAccess_Base;
using DataPreparerEdit;
using DataPreparerToolsAndDef;
using HDBreader;
using SWTOOLS;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the editing screens of DataPreparerEdit that live outside the WPF controls,
    /// which Mono cannot run: the manual input's readings, the counter correction's rows and the
    /// screens' texts.
    /// </summary>
    public class DataPreparerEditTests
    {
        static readonly DateTime T0 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds a reading for system 7 at T0 plus the given hours, converted to the 1980-based
        /// time the HDB entry carries, hands the entry the collection itself, and adds it.
        /// </summary>
        static RawDataEntry Add(SortedObservableRawDataCollection RDEs, double Hours, double Value)
        {
            RawDataEntry RDE = new RawDataEntry(new HDB_Entry(Value, 7, T0.AddHours(Hours).TimeToTime1980(), 0x0D), new DP_Description { SysId = 7, DpType = 5 }, RDEs);
            RDEs.Add(RDE);
            return RDE;
        }

        [Fact]
        public void RawDataEntries_StayInTimeOrder_WithTheMeanPowerSinceTheReadingBefore()
        {
            SortedObservableRawDataCollection RDEs = new SortedObservableRawDataCollection();
            Add(RDEs, 1, 110);
            Add(RDEs, 0, 100);
            RawDataEntry changed = Add(RDEs, 1.5, 130);
            // Entries are kept in time order whatever order Add was called in.
            Assert.Equal(new[] { 100.0, 110, 130 }, RDEs.Select(r => r.Value));
            Assert.Null(RDEs[0].HDB_before);
            Assert.Equal(0, RDEs[0].Power);
            Assert.Same(RDEs[0].HDB, RDEs[1].HDB_before);
            // Power is the value change per hour since the previous reading: (110 − 100) / 1 h =
            // 10, and (130 − 110) / 0.5 h = 40.
            Assert.Equal(10, RDEs[1].Power, 6);
            Assert.Equal(40, RDEs[2].Power, 6);

            // Changed as the screen does: the picker's local time, then removed and added again.
            changed.TimeStamp = T0.AddMinutes(30).ToLocalTime();
            RDEs.Remove(changed);
            RDEs.Add(changed);
            // The setter stores the local picker time as its UTC equivalent.
            Assert.Equal(T0.AddMinutes(30), changed.TimeStamp);
            Assert.Equal(new[] { 100.0, 130, 110 }, RDEs.Select(r => r.Value));
            // Now at 0.5 h, the moved entry has (130 − 100) / 0.5 = 60, and the 1 h reading that
            // follows it has (110 − 130) / 0.5 = −40.
            Assert.Equal(60, changed.Power, 6);
            Assert.Equal(-40, RDEs[2].Power, 6);
        }

        [Fact]
        public void DPValueEntry_ShowsRoundedAndLocal_AndWritesThroughToItsValue()
        {
            DP_Value DPV = new DP_Value { SysId = 7, TimeStamp = T0.AddHours(1), Value_Diff = 1.23456 };
            // digits and dateFormat are static, so they hold for every DPValueEntry and must be
            // set before the shown values are read.
            DPValueEntry.digits = 2;
            DPValueEntry.dateFormat = "dd.MM.yyyy HH:mm:ss";
            DPValueEntry dpe = new DPValueEntry(DPV, 5, new DP_Description { SysId = 7 });
            List<string> changes = new List<string>();
            dpe.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            Assert.Equal(1.23, dpe.Value_Diff);
            Assert.Equal(T0.AddHours(1).ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), dpe.TimeStamp);

            // As a correction with factor 2 and summand 1 sets it, before the value is split.
            dpe.Value_Diff = dpe.Value_Diff * 2 + 1;
            dpe.Status = 12;
            // 1.23 × 2 + 1 = 3.46: the calculation used the rounded shown value, not the stored
            // 1.23456, and the setter wrote the result into the wrapped DP_Value.
            Assert.Equal(3.46, DPV.Value_Diff, 6);
            Assert.Equal(12, DPV.Status);
            // Each setter raises PropertyChanged once, in the order the properties were set.
            Assert.Equal(new[] { "Value_Diff", "Status" }, changes);
        }

        [Fact]
        public void Texts_AreEmbeddedUnderTheNameTheScreensRead()
        {
            Type res = typeof(RawDataEntry).Assembly.GetType("DataPreparerEdit.Properties.Resources");
            PropertyInfo[] texts = res.GetProperties(BindingFlags.NonPublic | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)).ToArray();
            // Counts every non-public static string property of the generated Resources class, so
            // adding or removing a text changes this number.
            Assert.Equal(53, texts.Length);
            Assert.All(texts, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
            string format = (string)res.GetProperty("Beim_Speichern_der_Änderungen_von_Gerät_0_ist_folgender_Fehler_aufgetretenn1", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The format takes the device name as {0} and the error text as {1}, with a line break
            // before the error.
            Assert.Equal("Beim Speichern der Änderungen von Gerät GR1 ist folgender Fehler aufgetreten:\nFehler", string.Format(format, "GR1", "Fehler"));
        }
    }
}
