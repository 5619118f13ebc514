/*
 * Holds error, login and registration state for data binding, raising PropertyChanged with the
 * property's name on every assignment, even one that leaves the value unchanged. Each construction
 * replaces the static Instance, so the last object built is the one other code reaches.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ViewModel
{
    public class PubSub : INotifyPropertyChanged
    {
		private string error;

		public static PubSub Instance { get; private set; }
		public PubSub() 
		{
			Instance = this;
		}

		public string Error
		{
			get => this.error;

			set
			{
				this.error = value;
				this.OnPropertyChanged(nameof(Error));
			}
		}

        private string loginMessage;
        public string LoginMessage 
        { 
            get=> this.loginMessage;
            set 
            {
                this.loginMessage= value;
                this.OnPropertyChanged(nameof(LoginMessage));
            }
        }

        private bool registered;
        public bool Registered 
        { 
            get => this.registered; 
            set 
            { 
                this.registered = value;
                this.OnPropertyChanged(nameof(Registered));
            }
        }

        /// <summary>
        /// Null while nothing is subscribed; the null-conditional call then does nothing.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
