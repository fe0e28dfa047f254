using System.Windows.Controls;
using DataAccess_Base;
using DataPreparer_Config;
using HDBreader;

namespace DataPreparerEdit
{
    public delegate void UserControlClosedEventHandler(object sender);

    /// <summary>
    /// An editing screen of the DataPreparer editor: ShowControl swaps it into the host's panel in
    /// place of the control shown there, HideControl puts that control back and raises
    /// UserControlClosed.
    /// </summary>
    public interface IDPEConfigControl
    {
        event UserControlClosedEventHandler UserControlClosed;
        UserControl ShowControl(Panel ParentContainer, DataPreparerCommonObjects DPObjects);
        void HideControl();
        bool ParameterGeändert { get; set; }
        bool IsConfigControlActive { get; set; }
        Panel ParentContainer { get; set; }
        UserControl ControlToGoBack { get; set; }
    }

    /// <summary>
    /// What the screens share: the DataPreparer's databases (DA) and the devices' raw readings (DP),
    /// read from the raw database, else from the measured-value files.
    /// </summary>
    public class DataPreparerCommonObjects
    {
        public DataAccess DA;
        public HDB_Reader DP;

        public DataPreparerCommonObjects(DatapreparerConfig Config)
        {
            DA = new DataAccess(Config);
            DP = new HDB_Reader(DA.Read_DpRawValues);
        }
    }
}
