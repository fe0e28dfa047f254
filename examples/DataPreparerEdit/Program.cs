// Example: the DataPreparer editor's window. Its panel shows a start screen with one button for each
// editing screen of DataPreparerEdit; a screen swaps itself into the panel and puts the start
// screen back when it closes. The data layer works on the databases of the DataPreparer's
// configuration (DATAPREPARER.XML, else the defaults). It builds here; WPF runs on Windows only.
using System;
using System.Windows;
using System.Windows.Controls;
using DataPreparer_Config;
using DataPreparerEdit;

namespace DataPreparerEditExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application App = new Application();
            DatapreparerConfig Config;
            DatapreparerConfig.LoadConfig(out Config);
            DataPreparerCommonObjects DPObjects = new DataPreparerCommonObjects(Config);

            Grid Panel = new Grid();
            StackPanel Buttons = new StackPanel { Margin = new Thickness(20) };
            AddButton(Buttons, "Datenpunktauswahl", () => new DatapointSelectionControl().ShowControl(Panel, DPObjects));
            AddButton(Buttons, "Handeingabe von Zählerständen", () => new ManualInputControl().ShowControl(Panel, DPObjects));
            AddButton(Buttons, "Zählerkorrektur", () => new CounterCorrectionControl().ShowControl(Panel, DPObjects));
            Panel.Children.Add(new UserControl { Content = Buttons });
            App.Run(new Window { Title = "DataPreparer Editor", Width = 1000, Height = 700, Content = Panel });
        }

        static void AddButton(StackPanel Buttons, string Text, Action Show)
        {
            Button b = new Button { Content = Text, Margin = new Thickness(4), Padding = new Thickness(8) };
            b.Click += (s, e) => Show();
            Buttons.Children.Add(b);
        }
    }
}
