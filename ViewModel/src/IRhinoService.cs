/*
 * Declares the contract the view models depend on for host work: every member is a void command
 * except one bool query. Results therefore come back only through the view model passed in or
 * through state the implementation keeps itself.
 */
namespace ViewModel
{
    /// <summary>
    /// What the view models ask of the host: each command of theirs is passed on through it.
    /// </summary>
    public interface IRhinoService
    {
        bool CheckRhinoDocUnit();
        void UpdateSelectedBuildingPrototypeSuggestion();
        /// <summary>
        /// ResetManager, RetrieveData and the Start, Show, Bake, AddProject and CalculateHeight
        /// members take the view model as an argument, so the caller picks which instance each call
        /// acts on.
        /// </summary>
        void ResetManager(MainViewModel viewModel);
        void UpdateDataWithLocation();
        void RetrieveUserData();
        void RetrieveData(MainViewModel viewModel);
        void GetRedLine();
        void GetMultiSetback();
        void GetHighriseSetback();
        void GetObstacle();
        void GetResiBuilding();
        void GetOtherBuilding();
        void StartCalculation(MainViewModel viewModel);
        void ShowCurrentCalData(MainViewModel viewModel);
        void StartGeneration(MainViewModel viewModel);
        void ShowCurrentDesignOption(MainViewModel viewModel);
        void ShowCurrentOptionData(MainViewModel viewModel);
        void ShowSunshineColoredLand(MainViewModel viewModel);
        void ShowAnnotation(MainViewModel viewModel);
        void ShowDetailPlan(MainViewModel viewModel);
        void BakeCurrentDesignOption(MainViewModel viewModel);
        void BakeBuildingProfileToCAD(MainViewModel viewModel);
        void ReturnWithoutSaving();
        void SaveAndReturn();
        void ClearCalculationAndRestart();
        void ClearAndRestart();
        void UserLogin();
        void UserApply();
        void ImportBuilding();
        void ReadRatioDataExcute();
        /// <summary>
        /// This is the only member that takes a prototype object directly; the other prototype
        /// edits take an index, a tag or nothing.
        /// </summary>
        void AddBuildingPrototypeToTypeManagerExcute(EditViewModel.BuildingPrototype bPrototype);
        void EditBuildingPrototypeExcute();
        void DeleteBuildingPrototype();
        void ClearBuildingPrototype();
        void GetDualableComposition();
        /// <summary>
        /// These three members take an int index, and the interface sets no range for it.
        /// </summary>
        void AddImportedBuildingPrototype(int index);
        void AddImportedBuildingPrototypeButtonClick(int index);
        void EditImportedBuildingPrototypeButtonClick(int index);
        void PanelAddBuildingPrototypeDisplay(string tag);
        void AddProject(MainViewModel viewModel);
        void CalculateHeight(MainViewModel viewModel);
        void ApplyCurrentBuildingEditor();
    }
}
