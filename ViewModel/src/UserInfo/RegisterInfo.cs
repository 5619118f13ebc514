/*
 * Keeps the registration form's field values and the password input's display state for data
 * binding, raising PropertyChanged whenever a bound value is set. Assigning Password chooses the
 * watermark text, so the prompt appears only while the password is null or empty. Assigning
 * ShowPassword calls TogglePasswordVisibility, which sets the two visibility strings as a pair.
 * The constructor sets the starting watermark because the password begins null.
 */
using System.ComponentModel;

namespace ViewModel.UserInfo
{
    /// <summary>
    /// Registration form state, published through Instance as the last constructed object.
    /// </summary>
    public class RegisterInfo : INotifyPropertyChanged
    {
        private string emailAddress;
        private string password;
        private string name;
        private string companyName;
        private bool showPassword;
        private string passwordTextBoxVisibility;
        private string passwordBoxVisibility;
        private string passwordWaterMark;

        public static RegisterInfo Instance { get; private set; }
        /// <summary>
        /// Unlike LoginInfo, this constructor never sets ShowPassword. Both visibility strings stay
        /// null until ShowPassword is assigned.
        /// </summary>
        public RegisterInfo() 
        { 
            Instance = this;
            // The password field starts null, so this sets the watermark that the Password setter
            // would pick for that state. Without it the watermark stays null until Password is
            // first assigned.
            InitWaterMark();
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                // String inequality compares by value, so assigning the same text again raises no
                // event. The same guard is used by Name, CompanyName and both visibility setters.
                if (emailAddress != value)
                {
                    emailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress));
                }
            }
        }

        /// <summary>
        /// The watermark shows only while the password is null or empty. A change event is raised
        /// on every assignment.
        /// </summary>
        public string Password
        {
            get => password;
            set
            {
                // The value is stored first, so a handler of the PasswordWaterMark event that
                // reads Password already sees the new value, and that event fires before the
                // Password event.
                password = value;
                // A whitespace-only password such as " " counts as non-empty here, so it clears
                // the watermark.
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

        /// <summary>
        /// Reapplies the visibility strings on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public bool ShowPassword
        {
            get => showPassword;
            set
            {
                // The field is set before the toggle because TogglePasswordVisibility reads
                // ShowPassword. With the old value still stored, the two inputs would show the
                // wrong way round.
                showPassword = value;
                TogglePasswordVisibility();
                OnPropertyChanged(nameof(ShowPassword));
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
                if (passwordBoxVisibility != value)
                {
                    passwordBoxVisibility = value;
                    OnPropertyChanged(nameof(PasswordBoxVisibility));
                }
            }
        }

        public string PasswordWaterMark
        {
            get => passwordWaterMark;
            set
            {
                // There is no equality check here, so this raises an event on every assignment,
                // including at construction and on each Password change.
                passwordWaterMark = value;
                OnPropertyChanged(nameof(PasswordWaterMark));
            }
        }

        /// <summary>
        /// One of the two inputs is "Visible" and the other "Collapsed".
        /// </summary>
        private void TogglePasswordVisibility()
        {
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

        private void InitWaterMark()
        {
            PasswordWaterMark = "请输入密码";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
