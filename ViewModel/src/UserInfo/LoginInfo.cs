/*
 * Holds the login form's state and exposes the most recently created instance as Instance. The
 * password drives a watermark, which shows a hint text while the password is empty. ShowPassword
 * switches two visibility strings so that either a plain text box or a masked password box is
 * shown. Most setters raise PropertyChanged only when the value changes, but Password,
 * ShowPassword and PasswordWaterMark raise it on every set.
 */
using System.ComponentModel;

namespace ViewModel.UserInfo
{
    public class LoginInfo : INotifyPropertyChanged
    {
        private string emailAddress;
        private string password;
        private string name;
        private string phoneNumber;
        private string companyName;
        private bool rememberPassword;
        private int userId;
        private string passwordWaterMark;
        private bool loginSuccessful;
        private bool showPassword;
        private string passwordTextBoxVisibility;
        private string passwordBoxVisibility;

        public static LoginInfo Instance { get; private set; }

        public LoginInfo()
        {
            Instance = this;
            // The field starts false, so this set changes it and raises the event.
            RememberPassword = true;
            // The setter runs TogglePasswordVisibility even for false, so the two visibility
            // strings start as "Collapsed" and "Visible" rather than null.
            ShowPassword = false; // 默认密码不可见
            // Password has not been set yet, so its setter has not placed the hint; this puts it
            // in place directly.
            InitWaterMark();
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                if (emailAddress != value)
                {
                    emailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress));
                }
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                // Null and empty both bring back the hint; any text clears it.
                if (string.IsNullOrEmpty(password))
                {
                    PasswordWaterMark = "请输入密码";
                }
                else PasswordWaterMark = "";
                OnPropertyChanged(nameof(Password));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (phoneNumber != value)
                {
                    phoneNumber = value;
                    OnPropertyChanged(nameof(PhoneNumber));
                }
            }
        }

        public string CompanyName
        {
            get => companyName;
            set
            {
                if (companyName != value)
                {
                    companyName = value;
                    OnPropertyChanged(nameof(CompanyName));
                }
            }
        }

        public bool RememberPassword
        {
            get => rememberPassword;
            set
            {
                if (rememberPassword != value)
                {
                    rememberPassword = value;
                    OnPropertyChanged(nameof(RememberPassword));
                }
            }
        }

        public int UserId
        {
            get => userId;
            set
            {
                if (userId != value)
                {
                    userId = value;
                    OnPropertyChanged(nameof(UserId));
                }
            }
        }

        public bool LoginSuccessful
        {
            get => loginSuccessful;
            set
            {
                if (loginSuccessful != value)
                {
                    loginSuccessful = value;
                    OnPropertyChanged(nameof(LoginSuccessful));
                }
            }
        }

        public bool ShowPassword
        {
            get => showPassword;
            set
            {
                showPassword = value;
                // The visibility strings are updated before ShowPassword's own event is raised.
                TogglePasswordVisibility();
                OnPropertyChanged(nameof(ShowPassword));
            }
        }

        public string PasswordWaterMark
        {
            get => passwordWaterMark;
            set
            {
                passwordWaterMark = value;
                OnPropertyChanged(nameof(PasswordWaterMark));
            }
        }

        private void TogglePasswordVisibility()
        {
            // True shows the plain text box and hides the masked box; false does the opposite.
            if (ShowPassword)
            {
                PasswordTextBoxVisibility = "Visible";
                PasswordBoxVisibility = "Collapsed";
            }
            else
            {
                PasswordTextBoxVisibility = "Collapsed";
                PasswordBoxVisibility = "Visible";
            }
        }

        public string PasswordTextBoxVisibility
        {
            get => passwordTextBoxVisibility;
            set
            {
                if (passwordTextBoxVisibility != value)
                {
                    passwordTextBoxVisibility = value;
                    OnPropertyChanged(nameof(PasswordTextBoxVisibility));
                }
            }
        }

        public string PasswordBoxVisibility
        {
            get => passwordBoxVisibility;
            set
            {
                if (passwordTextBoxVisibility != value)
                {
                    passwordBoxVisibility = value;
                    OnPropertyChanged(nameof(PasswordBoxVisibility));
                }
            }
        }

        private void InitWaterMark()
        {
            PasswordWaterMark = "请输入密码";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
