/*
 * Routes UI requests from the view model layer to MyCommand operations and a few manager
 * singletons. Most calls go through Execute, which runs the action and turns any exception into a
 * message on MainViewModel.Instance.PubSub.Error, so the caller returns normally. The rest call
 * straight through and let exceptions reach the caller. Methods taking a MainViewModel either
 * build a MyCommand around it or read one value from it (an index or a display toggle) and hand
 * that on.
 */
using System;
using AutoPlanning.Manager;
using ViewModel;
using ViewModel.Commit;
using AutoPlanning.Database;

namespace AutoPlanning;
public class RhinoService : IRhinoService
{
    /// <summary>
    /// Catches every exception type and keeps only its Message text. The exception object and its
    /// stack trace are dropped, so a caller can tell the action failed only by reading
    /// PubSub.Error.
    /// </summary>
    private void Execute(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            MainViewModel.Instance.PubSub.Error = ex.Message;
        }
    }

    /// <summary>
    /// Runs without Execute, so an exception here propagates to the caller instead of becoming an
    /// error message.
    /// </summary>
    public bool CheckRhinoDocUnit()
    {
        return MyCommand.CheckUnit();
    }

    public void UpdateSelectedBuildingPrototypeSuggestion()
    {
        MyCommand.UpdateSelectedBuildingPrototypeSuggestion();
    }

    public void ResetManager(MainViewModel viewModel)
    {
        // The MyCommand is built before Execute, so an exception from its constructor is not
        // caught there; only ResetManagers runs inside the guard.
        MyCommand myCommand = new MyCommand(viewModel);
        this.Execute(delegate
        {
            myCommand.ResetManagers();
        });
    }


    public void UpdateDataWithLocation()
    {
        // Does nothing unless a city change is pending. Location is initialized first, then
        // clearance settings and sunlight data are refreshed. The flag is cleared only after all
        // three return, so if one throws (nothing here catches it) the flag stays set and the next
        // call repeats the whole sequence.
        if (MainViewModel.Instance.CityChangeFlag)
        {
            LocationManager.Instance.InitLocation();
            ClearanceSettingManager.Instance.UpdateData();
            SunlightManager.Instance.UpdateData();
            MainViewModel.Instance.CityChangeFlag = false;
        }
    }

    public void RetrieveUserData()
    {
        AutoPlanning.Database.Reader reader = new AutoPlanning.Database.Reader();
        this.Execute(delegate
        {
            reader.ReadUserProject();
        });
    }
    public void RetrieveData(MainViewModel viewModel)
    {
        MyCommand command = new MyCommand(viewModel);
        this.Execute(delegate
        {
            command.RetrieveData();
        });
    }

    /// <summary>
    /// These Get calls go straight to MyCommand without Execute, so their exceptions reach the
    /// caller.
    /// </summary>
    public void GetRedLine()
    {
        MyCommand.GetRedLine();
    }
    public void GetMultiSetback()
    {
        MyCommand.GetMultiSetback();
    }

    public void GetHighriseSetback()
    {
        MyCommand.GetHighriseSetback();
    }

    public void GetObstacle()
    {
        MyCommand.GetObstacle();
    }

    public void GetResiBuilding()
    {
        MyCommand.GetResiBuilding();
    }

    public void GetOtherBuilding()
    {
        MyCommand.GetOtherBuilding();
    }

    public void StartCalculation(MainViewModel viewModel)
    {
        MyCommand command = new MyCommand(viewModel);
        // IsBTypePrepared picks the path: while it is false the pre-calculation step runs, and
        // once it is true the full calculation runs. The flag is read at call time, outside
        // Execute.
        if (!MainViewModel.Instance.IsBTypePrepared)
        {
            this.Execute(delegate
            {
                command.PreCalculationSolution();
            });
        }
        else
        {
            this.Execute(delegate
            {
                command.CalculationSolution();
            });
        }
    }

    public void ShowCurrentCalData(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            MyCommand.ShowCurrentCalData(viewModel.CurrentCalIndex);
        });
    }

    public void StartGeneration(MainViewModel viewModel)
    {
        MyCommand command = new MyCommand(viewModel);
        this.Execute(delegate
        {
            command.AutoPlanningSolution();
        });
    }

    public void ShowCurrentDesignOption(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            // ShowCurrentOptionData, BakeCurrentDesignOption and BakeBuildingProfileToCAD use the
            // same CurrentDesignIndex, so all four act on the design the view model currently
            // points at.
            MyCommand.ShowCurrentDesignOption(viewModel.CurrentDesignIndex);
        });
    }

    public void ShowCurrentOptionData(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            MyCommand.ShowCurrentOptionData(viewModel.CurrentDesignIndex);
        });
    }

    public void ShowSunshineColoredLand(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            // Forwards the current toggle value, so the same method both turns the display on and
            // turns it off.
            MyCommand.SunshineColorSwitch(viewModel.ShowSunshineColor);
        });
    }


    public void ShowAnnotation(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            MyCommand.AnnotationSwitch(viewModel.ShowAnnotation);
        });
    }

    public void ShowDetailPlan(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            MyCommand.DetailPlanSwitch(viewModel.ShowDetailPlan);
        });
    }


    public void BakeCurrentDesignOption(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            MyCommand.BakeCurrentDesignOption(viewModel.CurrentDesignIndex);
        });
    }

    public void BakeBuildingProfileToCAD(MainViewModel viewModel)
    {
        this.Execute(delegate
        {
            MyCommand.BakeBuildingProfileToCAD(viewModel.CurrentDesignIndex);
        });
    }

    public void ReturnWithoutSaving()
    {
        this.Execute(delegate
        {
            MyCommand.ReturnWithoutSaving();
        });
    }

    public void SaveAndReturn()
    {
        this.Execute(delegate
        {
            MyCommand.SaveAndReturn();
        });
    }

    public void ClearCalculationAndRestart()
    {
        // Moves the current commit back one level before clearing; at a node with no parent it
        // stays where it is. This step runs outside Execute, and the move is kept even if the
        // clear below fails.
        if (CommitManager.Instance.CurrentCommitNode.ParentCommit != null)
        {
            CommitManager.Instance.CurrentCommitNode = CommitManager.Instance.CurrentCommitNode.ParentCommit;
        }
        this.Execute(delegate
        {
            MyCommand.ClearCalculationAndRestart();
        });
    }

    public void ClearAndRestart()
    {
        if (CommitManager.Instance.CurrentCommitNode.ParentCommit != null)
        {
            // Steps back to the parent commit the same way as ClearCalculationAndRestart, then
            // runs the generation clear instead of the calculation clear.
            CommitManager.Instance.CurrentCommitNode = CommitManager.Instance.CurrentCommitNode.ParentCommit;
        }
        this.Execute(delegate
        {
            MyCommand.ClearGenerationAndRestart();
        });
    }

    public void UserLogin()
    {
        
    }

    public void UserApply()
    {
    }

    public void ImportBuilding()
    {
        MyCommand.ImportBuildingPrototype();
    }

    public void ReadRatioDataExcute()
    {
        this.Execute(delegate
        {
            MyCommand.ReadRatioData();
        });
    }

    public void AddBuildingPrototypeToTypeManagerExcute(EditViewModel.BuildingPrototype bPrototype)
    {
        // Wraps the edit-view prototype in the AutoPlanning.BuildingPrototype type and appends it
        // to the shared static list. No duplicate check is made here, and exceptions are not
        // caught.
        BuildingTypeManager.BuildingPrototypes.Add(new AutoPlanning.BuildingPrototype(bPrototype));
    }

    public void EditBuildingPrototypeExcute()
    {
        MyCommand.EditBuildingPrototype();
    }

    public void DeleteBuildingPrototype()
    {
        this.Execute(delegate
        {
            MyCommand.DeleteBuildingPrototype();
        });
    }

    public void ClearBuildingPrototype()
    {
        this.Execute(delegate
        {
            MyCommand.ClearBuildingPrototype();
        });
    }

    public void GetDualableComposition()
    {
        this.Execute(delegate
        {
            MyCommand.GetDualableComposition();
        });
    }

    public void AddImportedBuildingPrototype(int index)
    {
        MyCommand.AddImportedBuildingPrototype(index);
    }

    public void AddImportedBuildingPrototypeButtonClick(int index)
    {
        MyCommand.AddImportedBuildingPrototypeButtonClick(index);
    }

    public void EditImportedBuildingPrototypeButtonClick(int index)
    {
        MyCommand.EditImportedBuildingPrototypeButtonClick(index);
    }

    public void PanelAddBuildingPrototypeDisplay(string tag)
    {
       
    }

    public void AddProject(MainViewModel viewModel)
    {
        MyCommand command = new MyCommand(viewModel);
        this.Execute(delegate
        {
            command.AddNewProject();
        });
    }

    public void RemoveProject(MainViewModel viewModel)
    {
        MyCommand command = new MyCommand(viewModel);
        this.Execute(delegate
        {
            command.RemoveProject();
        });
    }

    public void SearchProject()
    {
        
    }

    public void CalculateHeight(MainViewModel viewModel)
    {
        MyCommand command = new MyCommand(viewModel);
        this.Execute(delegate
        {
            command.CalculateHeight();
        });
    }


    public void ApplyCurrentBuildingEditor()
    {
        this.Execute(delegate
        {
            MyCommand.ApplyCurrentBuildingEditor();
        });
    }
}
