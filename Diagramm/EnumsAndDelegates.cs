using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using SWTOOLS;
using Diagramm;

namespace Diagramm
{
    /// <summary>
    /// Typen: Datum/Zeit (DateTime), Tag (vom ersten Tag an fortlaufend), Monat (vom ersten Monat an fortlaufend), Fliesskomma (Float)
    /// </summary>
    public enum XAxisType { DateTime, Day, Month, Float }
    /// <summary>
    /// Typen: Kreuz, Raute, Kreis, Quadrat
    /// </summary>
    public enum PointType { Kreuz, Raute, Kreis, Quadrat }
    /// <summary>
    /// Beschreibung der Art wie eine Kurve aus Datenpunkten gezeichnet wird.
    /// </summary>
    public enum CurveStyle { PointToPoint, StairBeforePoint, StairAfterPoint, StateFirstPoint, StateLastPoint, StateProz };

    /// <summary>
    /// Automatic range modes. None is the first member, so it is the value of an unset field of
    /// this type.
    /// </summary>
    public enum AutorangeMode { None, Full, ZeroBased, FullSymmetric };
    /// <summary>
    /// Typen: Kurve, Status, CosPhi
    /// </summary>
    public enum YAxisType { Curve, State, CosPhi }
    /// <summary>
    /// um welchen Zeitraum soll die XAchse verschoben werden
    /// </summary>
    public enum XAxisShiftState { HalberBereich, GanzerBereich, EineStunde, GanzerTagGleicherZeitraum, HalberTag, GanzerTag, EineWoche }
    /// <summary>
    /// Ist die Y-Achse auf der linken oder rechten Seite
    /// </summary>
    public enum YAxisPos { Left, Right }
    /// <summary>
    /// Ist fgür die Darstellung der LED im Legendenfenster
    /// </summary>
    public enum DataAcessState { Idle, WaitForData, DataReady }

    //Delegate, das immer vor einem DrawingEvent angestossen wird. Man kann hiermit die Reihenfolge des Zeichnens steuern
    public delegate void RedrawEventHandler(DrawingContext DC);
    //Event, das laeuft, wenn der Bergeich der XAchse geändert wird. Gibt den neuen Min und Max Wert als Argument mit.
    public delegate void RangeChangedEventHandler(object Sender, double Xmin, double Xmax);
    //Event, das laeuft, wenn der Bergeich der XAchse geändert wird. Gibt den neuen Min und Max Wert als Argument mit.
    public delegate void TimeRangeChangedEventHandler(object Sender, DateTime Tmin, DateTime Tmax);
    //Event, das laeuft, wenn neuen Kurvedaten angefordert werden.
    public delegate void NewCurveDataRequiredEventHandler(ref Curve C, double Xmin, double Xmax);
    //Event, das laeuft, wenn neue Kurvedaten angefordert werden.
    public delegate void NewCurveDataRequiredEventHandler_DateTime(ref Curve C, DateTime Tmin, DateTime Tmax);
    //Event, das laeuft, wenn die Cursorlinie verschoben wird.
    public delegate void CursorLineMoveEventHandler(object Sender, double UX, List<CurvePoint> CPs);
    //Event, das laeuft, wenn die Cursorlinie entfernt wird.
    public delegate void CursorLineRemovedEventHandler(object Sender);
    //Event, das laeuft, wenn ein Min/Max-Wert angezeigt werden soll
    public delegate void ShowMinMaxEventHandler(object Sender, MinMaxEntry ME);
    //Event, das laeuft, wenn ein Eintrag im Min/Max-Fenster ausgewählt wird
    public delegate void MinMaxEntrySelectedEventHandler(MinMaxEntry ME);
    //Event, wird für die Zeichentext-Bestimmung der XDateTime-Achse angestossen
    public delegate void XDateTimeTickTextDrawingEventhandler(DateTime TickPos, ref string[] TickText);
    //Event, wird für die Zeichentext-Bestimmung der XFloat-Achse angestossen
    public delegate void XFloatTickTextDrawingEventhandler(double TickPos, ref string[] TickText);
    //Event, wird ausgelöst, wenn die aktuelle XAxisType-Property gesetzt wurde
    public delegate void XAxisTypeChangedEventHandler(XAxis XAxis);
    //Event, wird für die Zeichentext-Bestimmung der Y-Achse angestossen
    public delegate void YTickTextDrawingEventhandler(YAxis YAxis, double TickPos, ref string[] TickText);
    //Event, wird ausgelöst, wenn die aktuelle YAxisType-Property gesetzt wurde
    public delegate void YAxisTypeChangedEventHandler(YAxis YAxis);
    //Event, wird für die Anzeiguung eines Diagrammkurvenwertes im Cursormodus angestossen
    public delegate void ShowCursorValue(CurvePoint CP, ref string sWertName, ref string sZeit, ref string sWert);

    //Event: Checkbox einer Kurve im Legendenfenster
    public delegate void CurveOverLegendeCheckboxEventHandler(Curve C, System.Windows.Controls.CheckBox CB);

    //Event: Autoupdate gestartet
    public delegate bool AutoUpdateStarted();
}
