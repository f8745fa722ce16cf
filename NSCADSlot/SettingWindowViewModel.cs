/*
 * View model for the settings window, showing whether the EvtanixConnecter service is running. The
 * label shows the port offset and the button color shows the state. The start and stop commands
 * call EvtanixConnecter and then refresh both.
 */
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace NSCADSlot
{
    public partial class SettingWindowViewModel:ObservableObject
    {
        [ObservableProperty]
        string textID;
        [ObservableProperty]
        Brush buttonColor = Brushes.Brown;
        public SettingWindowViewModel()
        {
            if(EvtanixConnecter.MessageService == null)
            {
                TextID = "未启动";
                // Writes the field directly, so no change event fires here. Bindings read the
                // value when they first attach.
                buttonColor = Brushes.Red;
            }
            else
            {
                // The label is portId minus 50050 followed by "#": a port of 50052 shows "2#".
                TextID = (EvtanixConnecter.portId-50050).ToString()+"#";
                buttonColor = Brushes.Green;
            }
        }
        [RelayCommand]
        private void StartButtonClicked()
        {
            ButtonColor = Brushes.Blue;
            // The label is read only after EVTANIX returns, so it shows the port set by that call.
            EvtanixConnecter.EVTANIX();
            TextID = (EvtanixConnecter.portId - 50050).ToString() + "#";
            ButtonColor = Brushes.Green;
        }
        [RelayCommand]
        private void EndButtonClicked()
        {
            EvtanixConnecter.ShutDownEVTANIX();
            TextID = "未启动";
            ButtonColor = Brushes.Red;
        }
    }
}
