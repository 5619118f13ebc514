/*
 * Backs the project list. ProjectDataList holds every project, and FilteredProjectDataList shows
 * those whose names contain the search keyword. The filter runs again when the keyword changes,
 * when ProjectDataList is replaced or its items change, and when the search command runs. Choosing
 * an index copies that project's id and name into CurrentProjectInfo.Instance. The reset, retrieve
 * and add commands call the Rhino service, and Reset empties this view model before resetting
 * MainViewModel and the managers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Rhino.Geometry;
using Rhino;
using System.ComponentModel;

namespace ViewModel
{
    public class ProjectViewModel : INotifyPropertyChanged
    {
        public static ProjectViewModel Instance { get; set; }

        /// <summary>
        /// Target of the reset, retrieve and add commands.
        /// </summary>
        private IRhinoService RhinoService;

        private IRhinoService WpfService;

        /// <summary>
        /// -1 means no project is selected. The index is into FilteredProjectDataList, and the
        /// project chosen there becomes the current one.
        /// </summary>
        private int projectSelectedIndex = -1;
        private string searchKeyWord = "";
        private ObservableCollection<ProjectData> filteredProjectDataList = new ObservableCollection<ProjectData>();

        public ICommand ResetManagersCommand { get; }
        public ICommand RetrieveUserDataCommand { get; }
        public ICommand AddProjectCommand { get; }
        public ICommand SearchProjectCommand { get; }

        public int ProjectSelectedIndex
        {
            get => projectSelectedIndex;

            set
            {
                projectSelectedIndex = value;
                // Out-of-range values, including -1, are still stored and announced, but they
                // leave CurrentProjectInfo as it was.
                if (value >= 0 && value < FilteredProjectDataList.Count)
                {
                    // For example, with projects "A" and "B" and the keyword "B", index 0 selects
                    // "B".
                    CurrentProjectInfo.Instance.ProjectId = FilteredProjectDataList[value].ProjectID;
                    CurrentProjectInfo.Instance.Name = FilteredProjectDataList[value].Name;
                }
                OnPropertyChanged(nameof(ProjectSelectedIndex));
            }
        }

        private System.Windows.Threading.DispatcherTimer searchTimer;
        public string SearchKeyWord
        {
            get => searchKeyWord;
            set
            {
                searchKeyWord = value;
                OnPropertyChanged(nameof(SearchKeyWord));
                // Filters on every set, not only when the search command runs.
                FilterProjects();
            }
        }

        public ObservableCollection<ProjectData> FilteredProjectDataList
            {
            get => filteredProjectDataList;
            set
            {
                // A list set here is the one FilterProjects clears and refills from then on.
                filteredProjectDataList = value;
                OnPropertyChanged(nameof(FilteredProjectDataList));
            }
        }

        private string projectName = "";
        public string ProjectName
        {
            get => projectName;
            set
            {
                projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        private ObservableCollection<ProjectData> projectDataList = new ObservableCollection<ProjectData>();
        public ObservableCollection<ProjectData> ProjectDataList
        {
            get => projectDataList;
            set
            {
                if (projectDataList != value)
                {
                    // Moving the handler means only the current list's changes trigger
                    // refiltering; the old list stops triggering it.
                    projectDataList.CollectionChanged -= OnProjectDataListChanged;
                    projectDataList = value;
                    projectDataList.CollectionChanged += OnProjectDataListChanged;
                    OnPropertyChanged(nameof(ProjectDataList));
                    FilterProjects();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ProjectViewModel(IRhinoService rhinoService, IRhinoService wpfService)
        {
            Instance = this;
            RhinoService = rhinoService;
            WpfService = wpfService;
            ResetManagersCommand = new RelayCommand(() =>
            {
                RhinoService.ResetManager(MainViewModel.Instance);
            });

            RetrieveUserDataCommand = new RelayCommand(() =>
            {
                RhinoService.RetrieveUserData();
            });

            AddProjectCommand = new RelayCommand(() =>
            {
                RhinoService.AddProject(MainViewModel.Instance);
            });

            SearchProjectCommand = new RelayCommand(ExecuteSearch);

            // This subscription is attached to the collection created here; the setter moves it
            // to a collection assigned later.
            ProjectDataList.CollectionChanged += OnProjectDataListChanged;
        }

        private void FilterProjects()
        {
            // An empty or whitespace keyword shows every project. Otherwise the match is
            // case-sensitive and ordinal, and a project with a null Name throws.
            var filteredList = string.IsNullOrWhiteSpace(searchKeyWord)
                ? ProjectDataList
                : ProjectDataList.Where(p => p.Name.Contains(SearchKeyWord));

            // The Where query is lazy and reads ProjectDataList, so clearing the filtered list
            // first does not change its results.
            FilteredProjectDataList.Clear();
            foreach (var project in filteredList)
            {
                FilteredProjectDataList.Add(project);
            }
        }

        private void ExecuteSearch()
        {
            FilterProjects();
        }

        public void Reset()
        {
            // Setting -1 first clears the selection without touching CurrentProjectInfo.
            ProjectSelectedIndex = -1;
            // This runs FilterProjects, which refills the filtered list from the still-full
            // project list; the next line empties it again.
            SearchKeyWord = string.Empty;
            FilteredProjectDataList.Clear();
            ProjectName = string.Empty;
            // Clearing raises CollectionChanged, which refilters and leaves an empty list.
            ProjectDataList.Clear();
            // MainViewModel is reset before the managers, and ResetManager receives that reset
            // instance.
            MainViewModel.Instance.Reset();
            ResetManagersCommand.Execute(null);
        }

        private void OnProjectDataListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FilterProjects();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
