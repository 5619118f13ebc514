/*
 * Holds a sunshine-analysis height typed into a settings window until the command applies it. The
 * command checks the height against MainViewModel's MaxHeight, then copies it to MainViewModel and
 * turns on sunshine colors. While those colors are on, OutputViewModel refuses building editing.
 */
using CommunityToolkit.Mvvm.Input;
using Rhino;
using Rhino.Geometry;
using System.ComponentModel;
using System.Windows.Input;

namespace ViewModel
{
    public class SunshineSettingWindowViewModel : INotifyPropertyChanged
    {
        private double tempSunshineGraphHeight;
        public ICommand ShowSunshineColorCommand { get; set; }

        public static SunshineSettingWindowViewModel Instance { get; set; }

        public SunshineSettingWindowViewModel() 
        {
            // Publishes the most recently created instance.
            Instance = this;
            ShowSunshineColorCommand = new RelayCommand(ShowSunshineColor);
        }

        public double TempSunshineGraphHeight
        {
            get => tempSunshineGraphHeight;
            set
            {
                if (tempSunshineGraphHeight != value)
                {
                    tempSunshineGraphHeight = value;
                    OnPropertyChanged(nameof(TempSunshineGraphHeight));
                }
            }
        }

        private void ShowSunshineColor()
        {
            // Both ends of the range are allowed: with MaxHeight 100, 0 and 100 pass and 100.1
            // fails. A failure posts an error through PubSub and changes nothing else.
            if (TempSunshineGraphHeight < 0 || TempSunshineGraphHeight > MainViewModel.Instance.MaxHeight) {
                PubSub.Instance.Error = "标高超出合理范围，请重新设置";
                return;
            }
            MainViewModel.Instance.SunshineGraphHeight = TempSunshineGraphHeight;
            MainViewModel.Instance.ShowSunshineColor = true;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
