/*
 * Holds application-wide settings: a static running flag, a static Instance set by the
 * constructor, and the login state. Setting IsAfterLogin switches MainViewModel's menu visibility
 * strings. Because the constructor assigns false, MainViewModel.Instance must exist before a
 * GlobalSetting is constructed.
 */
using System;
using System.ComponentModel;
using System.Security.AccessControl;

namespace ViewModel
{
    public class GlobalSetting: INotifyPropertyChanged
    {
        public static bool ApplicationIsRunning { get; set; }

        public static GlobalSetting Instance { get; private set; }

        public GlobalSetting()
        {
            Instance = this;
            IsAfterLogin = false;
        }

        public static string Version = "v2.1.4";

        public enum WindowState
        {
            Normal,
            Minimized
        }

        private bool isAfterLogin;
        /// <summary>
        /// true shows the menu and collapses the blank menu; false does the reverse.
        /// </summary>
        public bool IsAfterLogin
        {
            get
            {
                return isAfterLogin;
            }
            set
            {
                isAfterLogin = value;
                if (isAfterLogin)
                {
                    MainViewModel.Instance.MenuVisibility = "Visible";
                    MainViewModel.Instance.BlankMenuVisibility = "Collapsed";
                }
                else
                {
                    MainViewModel.Instance.MenuVisibility = "Collapsed";
                    MainViewModel.Instance.BlankMenuVisibility = "Visible";
                }
            }
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
