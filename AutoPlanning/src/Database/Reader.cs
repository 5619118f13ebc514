/*
 * Loads a saved planning project from a MySQL database and writes it into the application's shared
 * singletons and view models. Each public entry point either opens its own connection or reuses
 * one handed in. It fetches rows through SQLSelectRowsByColumns as column-name dictionaries,
 * deserializes JSON columns with Json.NET, and copies the results into MainViewModel,
 * MySiteManager, BuildingTypeManager and DesignOptions. The readers depend on one another's
 * output: created prototypes must be imported before derived ones are built from them, and
 * solutions and generations resolve prototype ids against lists that BuildingPrototypeReader
 * fills. Preview images come from an HTTP service that takes a stored file path and answers with
 * base64 image data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using MyToolkit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using AutoPlanning.Bound;
using AutoPlanning.JConverter;
using AutoPlanning.Manager;
using MySql.Data.MySqlClient;
using ViewModel;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;


namespace AutoPlanning.Database
{

    /// <summary>
    /// Holds no fields; input comes from singletons such as CurrentProjectInfo and LoginInfo, and
    /// output goes to other singletons, so the effects of one call are visible to the next through
    /// that shared state.
    /// </summary>
    internal class Reader
    {
        /// <summary>
        /// Rebuilds CurrentProjectInfo.Instance.UsedNames from the active projects owned by the
        /// logged-in user. ReadUserProject passes its own open connection here; called alone, the
        /// method opens and closes one itself.
        /// </summary>
        public void GetUsedProjectNames(MySqlConnection connection = null)
        {
            //每次重置Names
            CurrentProjectInfo.Instance.UsedNames = new List<string>();

            // A caller-supplied connection must already be open and stays open; only a connection
            // created here is closed.
            bool isExternalConnection = connection != null;

            // The SQL helper already turns driver errors into InvalidOperationException, so this
            // handler mainly sees failures from Open, which are rewrapped the same way.
            try
            {
                if (!isExternalConnection)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Both filters are joined with AND, so only rows with this user_id and active set
                // to true are returned; the bool travels as a bound parameter.
                Dictionary<string, object> searchParameters = new Dictionary<string, object>
                {
                    { "user_id", ViewModel.UserInfo.LoginInfo.Instance.UserId },
                    { "active", true }
                };

                var results = SQLSelectRowsByColumns("project_table", searchParameters, connection);

                //解析Names
                foreach (var row in results)
                {
                    // A NULL or non-string project_name gives null through "as string", and that
                    // null is still added, so UsedNames can contain null entries.
                    var projectName = row["project_name"] as string;
                    CurrentProjectInfo.Instance.UsedNames.Add(projectName);
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                // 仅在函数创建连接时关闭它
                if (!isExternalConnection && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 读取用户能访问的project
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void ReadUserProject()
        {
            try
            {
                // The using declaration disposes the connection when the method exits, including
                // on exceptions; the explicit Close below releases it earlier, so the UI loop runs
                // without an open connection.
                using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                connection.Open();

                Dictionary<string, object> searchParameters = new Dictionary<string, object>
                {
                    { "user_id", ViewModel.UserInfo.LoginInfo.Instance.UserId },
                    { "active", true }
                };

                // Same table and filters as GetUsedProjectNames, but the full rows are kept here
                // so both name and id can be read.
                var projects = SQLSelectRowsByColumns("project_table", searchParameters, connection);

                //解析Names
                GetUsedProjectNames(connection);

                connection.Close();

                //将解析的project结果添加到Windows1中显示
                foreach (var project in projects)
                {
                    // Both values are read with "as string", so a NULL or non-string column yields
                    // null and the check below skips that row.
                    var projectName = project["project_name"] as string;
                    var projectId = project["project_id"] as string;
                    if (projectName != null && projectId != null)
                    {
                        var projectData = new ProjectData(projectName, projectId);
                        // Projects are appended to ProjectDataList without clearing it first, so
                        // each call adds its rows after whatever the list already holds.
                        ProjectViewModel.Instance.ProjectDataList.Add(projectData);
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Errors from the helper already arrive as InvalidOperationException and pass
                // through with the helper's message, so this handler mainly sees failures from
                // Open.
                throw new InvalidOperationException("数据库错误：" + ex.Message + "，读取过往项目记录失败");
            }
        }

        /// <summary>
        /// 读取commit历史记录（展示读取commit记录后设备状态(UI/Rhino)）
        /// </summary>
        /// <param name="connection">sql链接对象</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void ReadCommitHistory(MySqlConnection connection = null)
        {
            // Same ownership rule as GetUsedProjectNames: a supplied connection must already be
            // open and is left open.
            bool isExternalConnection = connection != null;

            try
            {
                if(!isExternalConnection)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Despite the variable name, this holds the current project id and is used as the
                // project_id filter.
                var currentCommitId = CurrentProjectInfo.Instance.ProjectId;
                var searchParameters = new Dictionary<string, object>
                {
                    { "project_id", currentCommitId },
                };

                var projectRow = SQLSelectRowsByColumns("project_table", searchParameters, connection);
                
                // Assumes the project row exists; an unknown project id makes projectRow[0] throw
                // ArgumentOutOfRangeException, which the MySqlException handler does not catch.
                var commitLinkListJson =  projectRow[0]["commit_linklist"] as string;
                
                // The result of deserializing commit_linklist is passed to FindLastCommit, and the
                // node that call returns becomes CommitManager's current commit node.
                var header = ViewModel.Commit.Commit.Deserialize(commitLinkListJson);
                ViewModel.Commit.CommitManager.Instance.CurrentCommitNode = ViewModel.Commit.Commit.FindLastCommit(header);
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                // 仅在函数创建连接时关闭它
                if (!isExternalConnection && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 从数据库获取USER配置数据（当传入commitId时用于历史设备恢复）
        /// </summary>
        /// <param name="commitId">历史commit组Id</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void ReadUserSetting(int? commitId = null)
        {
            Dictionary<string, object> lastCommitTable = new Dictionary<string, object>();

            // This method has no MySqlException handler, so a failure in Open reaches the caller
            // as MySqlException, while query errors arrive as InvalidOperationException from the
            // helper.
            using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
            connection.Open();

            // Filters by both the logged-in user and the current project, so settings saved by
            // another user for the same project are not read.
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "user_id", ViewModel.UserInfo.LoginInfo.Instance.UserId },
                { "project_id", CurrentProjectInfo.Instance.ProjectId }
            };

            if (commitId != null)
            {
                // With no commitId every commit for the project is fetched and the newest is used;
                // with one the result is that commit only.
                searchParameters.Add("commit_id", commitId);
            }

            // Each global_managers row stores three JSON blobs, one per manager, and is identified
            // by its commit_id.
            var commitArray = SQLSelectRowsByColumns("global_managers", searchParameters, connection);

            // OrderBy plus Last picks the row with the highest commit_id. If no row matches, Last
            // throws InvalidOperationException, and the connection is released on the way out.
            lastCommitTable = commitArray.OrderBy(row => Convert.ToInt32(row["commit_id"])).Last();

            // Closed before parsing, because the JSON handling below needs no database access.
            connection.Close();
            
            // These values are plain objects; the (string) casts below throw InvalidCastException
            // if a column is NULL, because DBNull cannot be cast to string.
            var settingManagerJson = lastCommitTable["setting_manager"];
            var siteManagerJson = lastCommitTable["site_manager"];
            var locationManagerJson = lastCommitTable["location_manager"];
            //委托方法至各个管理器
            SettingManagerReader((string)settingManagerJson);

            SiteManagerReader((string)siteManagerJson);

            LocationReader((string)locationManagerJson);
        }

        /// <summary>
        /// 读取Site管理器数据
        /// </summary>
        /// <param name="siteManagerJson">json数据</param>
        /// <exception cref="InvalidOperationException"></exception>
        private void SiteManagerReader(string siteManagerJson)
        {
            // The site JSON is deserialized with these two converters; the setting and location
            // readers use default Json.NET settings.
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new RefCurveConverter());
            settings.Converters.Add(new RefBrepConverter());

            // The result is a separate MySiteManager object, not MySiteManager.Instance; scalar
            // values go to MainViewModel, and geometry is copied into the singleton piece by piece
            // below.
            MySiteManager mysiteManager = JsonConvert.DeserializeObject<MySiteManager>(siteManagerJson, settings);

            // Json.NET returns null when the JSON text is the literal null.
            if (mysiteManager == null)
            {
                throw new InvalidOperationException("项目配置数据读取错误");       //当值不存在，解析失败时报错；
            }

            //注入至界面
            MainViewModel.Instance.AreaRatio = mysiteManager.AreaRatio;
            MainViewModel.Instance.SiteArea = mysiteManager.SiteArea;
            MainViewModel.Instance.CoverageRatio = mysiteManager.CoverageRatio;
            // MaxHeight is read from the nested MysiteObj, so a missing MysiteObj throws
            // NullReferenceException here, after the three values above were already set.
            MainViewModel.Instance.MaxHeight = mysiteManager.MysiteObj.MaxHeight;
            MainViewModel.Instance.OtherBuildingArea = mysiteManager.OtherBuildingArea;
            MainViewModel.Instance.IsHeightControl = mysiteManager.IsHeightControl;

            ReferencedCurve redLine = mysiteManager.MysiteObj.SiteRedline;
            // Only valid geometry replaces the current singleton state and turns on its indicator;
            // invalid curves leave the previous values untouched.
            if (MyCommand.IsValidCurve(redLine.Curve))
            {
                MySiteManager.Instance.MysiteObj.SiteRedline = redLine;
                MainViewModel.Instance.RedLineValidCheck = "Visible";
            }

            // Each of the three curves is checked on its own, so an invalid red line does not stop
            // valid setback curves from being restored.
            ReferencedCurve multiSetBack = mysiteManager.MysiteObj.SetbackMulti;
            if (MyCommand.IsValidCurve(multiSetBack.Curve))
            {
                MySiteManager.Instance.MysiteObj.SetbackMulti = multiSetBack;
                MainViewModel.Instance.MultiSetbackValidCheck = "Visible";
            }
            
            ReferencedCurve highRiseBack = mysiteManager.MysiteObj.SetbackHighrise;
            if (MyCommand.IsValidCurve(highRiseBack.Curve))
            {
                MySiteManager.Instance.MysiteObj.SetbackHighrise = highRiseBack;
                MainViewModel.Instance.HighriseSetbackValidCheck = "Visible";
            }

            // Obstacles and buildings are appended to the live lists, not replacing them, so
            // loading twice without clearing duplicates them.
            foreach (var item in mysiteManager.ObstacleList)
            {
                // Each valid obstacle sets the indicator again; with no valid obstacle the
                // indicator keeps whatever value it had, since nothing here sets it back.
                if (MyCommand.IsValidCurve(item.Curve))
                {
                    MySiteManager.Instance.ObstacleList.Add(item);
                    MainViewModel.Instance.ObstacleValidCheck = "Visible";
                }

            }

            foreach (var item in mysiteManager.ResiBuildingList)
            {
                // Building entries are only checked for a non-null Brep, with no curve-style
                // validity test.
                if (item.Brep != null)
                {
                    MySiteManager.Instance.ResiBuildingList.Add(item);
                    MainViewModel.Instance.ResiBuildingValidCheck = "Visible";
                }
            }
            
            foreach (var item in mysiteManager.OtherBuildingList)
            {
                if (item.Brep != null)
                {
                    MySiteManager.Instance.OtherBuildingList.Add(item);
                    MainViewModel.Instance.OtherBuildingValidCheck = "Visible";
                }
            }
        }

        /// <summary>
        /// 读取Setting管理器数据
        /// </summary>
        /// <param name="settingManagerJson">json数据</param>
        private void SettingManagerReader(string settingManagerJson)
        {
            // Deserialized with default Json.NET settings, without the converters used for the
            // site data.
            SettingManager settingManager = JsonConvert.DeserializeObject<SettingManager>(settingManagerJson);

            if (settingManager == null)
            {
                throw new InvalidOperationException("项目配置数据读取错误");       //当值不存在，解析失败时报错；
            }

            MainViewModel.Instance.SelectedMode = settingManager.SelectedMode;
            MainViewModel.Instance.SelectedUnit = settingManager.SelectedUnit;
            // SettingManager.IsDuable feeds the view model's UseDualComposition flag.
            MainViewModel.Instance.UseDualComposition = settingManager.IsDuable;
            MainViewModel.Instance.SMLimit = settingManager.SMLimit;
            MainViewModel.Instance.SMRatio = settingManager.SMRatio;
            MainViewModel.Instance.IsSMLimited = settingManager.IsSMLimited;
        }

        /// <summary>
        /// 读取Location管理器数据
        /// </summary>
        private void LocationReader(string locationManagerJson)
        {
            LocationManager locationManager = JsonConvert.DeserializeObject<LocationManager>(locationManagerJson);

            if (locationManager == null)
            {
                throw new InvalidOperationException("项目配置数据读取错误");       //当值不存在，解析失败时报错；
            }

            // The stored city name is wrapped in a new Location with IsEnabled set to true; only
            // the name comes from the database.
            MainViewModel.Instance.SelectedProvince = locationManager.Province;
            MainViewModel.Instance.SelectedCity = new  MainViewModel.Location()
            {
                Name = locationManager.City,
                IsEnabled = true
            };
        }

        /// <summary>
        /// 读取（在修改设备后）读取各落寻循环的最后的配比列表（用于恢复启动状态）
        /// </summary>
        public void RatioListReader(int? commitId = null)
        {
            // Opened before the query and closed right after it, so the early return and the JSON
            // work below run without an open connection.
            using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
            connection.Open();

            Dictionary<string, object> lastCommitTable = new Dictionary<string, object>();

            // Unlike ReadUserSetting, this filter has no user_id, so ratio rows saved by any user
            // for the project are candidates.
            Dictionary<string, object> searchParametersProject = new Dictionary<string, object>
            {
                { "project_id", CurrentProjectInfo.Instance.ProjectId }
            };

            if (commitId != null)
            {
                searchParametersProject.Add("commit_id", commitId);
            }

            // Without commitId every ratio row of the project is returned and the newest is kept
            // below; with one, only that commit's rows come back.
            var commitArray = SQLSelectRowsByColumns("ratio_settings", searchParametersProject, connection);

            connection.Close();

            // Having no ratio rows is a normal case: the view-model lists keep their current
            // contents.
            if (commitArray.Count == 0)
            {
                return;
            }

            // For example, rows with commit_id 3, 7 and 5 sort to 3, 5, 7 and the row for 7 is
            // used. Convert.ToBoolean on the next line throws InvalidCastException if
            // building_is_prepared is NULL.
            lastCommitTable = commitArray.OrderBy(row => Convert.ToInt32(row["commit_id"])).Last();

            //该值虽会出现在UserOperation面板，但这里作为全局值存储
            MainViewModel.Instance.IsBTypePrepared = Convert.ToBoolean(lastCommitTable["building_is_prepared"]);

            var unitRatioListJson = lastCommitTable["unit_ratio_list"] as string;
            var buildingRatioListJson = lastCommitTable["building_ratio_list"] as string;

            // Deserialized straight into the view-model item types MainViewModel.Unit and
            // MainViewModel.Building, so the stored JSON must match those classes' properties.
            List<MainViewModel.Unit> unitRatioList = JsonConvert.DeserializeObject<List<MainViewModel.Unit>>(unitRatioListJson);
            List<MainViewModel.Building> buildingRatioList = JsonConvert.DeserializeObject<List<MainViewModel.Building>>(buildingRatioListJson);

            // The lists are cleared and refilled in place rather than replaced, so existing
            // bindings to these collections stay valid. A NULL JSON column gives null and the
            // foreach throws.
            MainViewModel.Instance.UnitRatioList1.Clear();
            foreach (var item in unitRatioList)
            {
                MainViewModel.Instance.UnitRatioList1.Add(item);
            }

            MainViewModel.Instance.BuildingRatioList.Clear();
            foreach (var item in buildingRatioList)
            {
                MainViewModel.Instance.BuildingRatioList.Add(item);
            }

        }

        /// <summary>
        /// 恢复建筑原型&模块列表
        /// </summary>
        public void BuildingPrototypeReader(int commitId,int? customCommitId = null)
        {

            // One connection is shared by all three prototype readers.
            using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
            connection.Open();

            // Order matters: the "using" and custom readers look up their base prototypes in
            // ImportedPrototypes, which only the creating reader fills.
            CreatingBuildingPrototypeReader(connection,commitId);
            UsingBuildingPrototypeReader(connection, commitId);

            // Custom prototypes are read only when a separate custom commit id is given; they are
            // built from ImportedPrototypes like the using prototypes, but under that other commit
            // id.
            if(customCommitId != null)
            {
                CustomBuildingPrototypeReader(connection, (int)customCommitId);
            }

            connection.Close();

        }

        /// <summary>
        /// 读取组合方案（cal_solutions）数据
        /// </summary>
        public void SolutionsReader(int commitId)
        {

            using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
            connection.Open();

            // Appends one CalSolution per relationship row to DesignOptions.CalSolutions and then
            // pushes them to the view model; existing solutions are not removed here.
            CalSolutionsReader(connection,commitId);

            connection.Close();
        }

        /// <summary>
        /// 获取Generation集合数据（非完整对象，只解析Building、Bitmap）
        /// </summary>
        /// <param name="commitId"></param>
        /// <returns></returns>
        public List<Dictionary<string, object>> GetGenerationDatas(int? commitId = null)
        {
            // The four filters together select only top-level generations of one commit for this
            // user and project; ParseGenerations fetches children separately through
            // parent_gen_id.
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "user_id", ViewModel.UserInfo.LoginInfo.Instance.UserId },
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "commit_id", commitId},
                { "is_original", true}

            };

            using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);

            connection.Open();
            // Returns the raw rows, or an empty list when nothing matches; ParseGenerations takes
            // rows in this shape.
            var columnArray = SQLSelectRowsByColumns("generation_table", searchParameters, connection);

            connection.Close();

            return columnArray;
        }


        /// <summary>
        /// 根据Generation集合数据与数据库，解析出Generation对象集合
        /// </summary>
        /// <param name="datas"></param>
        public void ParseGenerations(List<Dictionary<string, object>> datas)
        {
            // One connection serves every nested query for all generations: children, generation
            // buildings and building templates. Each parsed generation, parent or child, also
            // triggers one HTTP image request.
            using var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
            connection.Open();

            foreach (var data in datas)
            {
                // Turns the row into a MyGeneration, including its buildings and preview image.
                MyGeneration gen = ParseGenerationData(data, connection);

                //根据GenerationData生成子代
                Dictionary<string, object> genSearchParameters = new Dictionary<string, object>
                {
                    { "parent_gen_id", gen.ID}
                };

                // Children are looked up by parent_gen_id alone, with no project, commit or user
                // filter.
                var childrenArray = SQLSelectRowsByColumns("generation_table", genSearchParameters, connection);

                foreach (var child in childrenArray)
                {
                    MyGeneration childGen = ParseGenerationData(child, connection);

                    // The child query filters only on parent_gen_id, so this check adds nothing
                    // for rows the query returned; it only matters if the parsed ParentID differs
                    // from the stored value.
                    if (childGen.ParentID == gen.ID)
                    {
                        gen.ChildGeneration.Add(childGen);
                    };
                }

                // Only generations flagged original become design options; other rows passed in
                // are parsed but their result is dropped.
                if (gen.IsOriginal)
                {
                    // Options are appended; this method never clears DesignOptions.Options.
                    DesignOptions.Options.Add(gen);
                }
            }

            connection.Close();
            // 注入预览图(从0开始是因为每次读取将清除之前记录的Generation以及对应的Bitmap)
            for (int i = 0; i < DesignOptions.Options.Count; i++)
            {
                // Each option must have at least one child: the preview and output data come from
                // ChildGeneration[0], and an option without children throws
                // ArgumentOutOfRangeException. The index i passed to OutputToViewModel is the
                // option's position in DesignOptions.Options.
                MainViewModel.Instance.MonoBitmaps.Add(DesignOptions.Options[i].ChildGeneration[0].MonoPreview);
                //合成OutputData
                MainViewModel.Instance.OutputDatas.Add(DesignOptions.Options[i].ChildGeneration[0].OutputToViewModel(i));
            }
        }

        /// <summary>
        /// 获取lastCommit对象(含结果为null，和最后commitContent为null的情况)
        /// </summary>
        public (int commitId, string commitContent) GetLastCommit(MySqlConnection connection = null)
        {
            // Same ownership rule as the other methods that take an optional connection: only a
            // connection created here is closed.
            bool isExternalConnection = connection != null;

            int lastCommitId;
            string lastCommitContent;

            try
            {
                if(!isExternalConnection)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Despite the variable name, this holds the current project id and is used as the
                // project_id filter.
                var currentCommitId = CurrentProjectInfo.Instance.ProjectId;
                var searchParameters = new Dictionary<string, object>
                {
                    { "project_id", currentCommitId },
                };

                // An unknown project id gives an empty list, and projectRow[0] below throws
                // ArgumentOutOfRangeException, which the MySqlException handler does not catch.
                var projectRow = SQLSelectRowsByColumns("project_table", searchParameters, connection);

                // Convert.ToInt32 on DBNull throws, so a project with no latest_commit_id fails
                // here rather than returning a null result; only the content may come back null,
                // through the "as string" cast.
                lastCommitId = Convert.ToInt32(projectRow[0]["latest_commit_id"]);
                lastCommitContent = projectRow[0]["latest_commit_content"] as string;

                return (lastCommitId, lastCommitContent); //含结果为null，和最后commitContent为null的情况
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                // 仅在函数创建连接时关闭它
                if (!isExternalConnection && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 获取上一commitId值（如果parent值不存在则返回null）
        /// </summary>
        /// <param name="commitId"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public int? GetParentCommit(int commitId, MySqlConnection connection = null)
        {
            // A supplied connection must already be open and is left open; one created here is
            // closed in the finally block.
            bool isExternalConnection = connection != null;

            try
            {
                if(!isExternalConnection)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Both ids filter the row, so a commit id that belongs to another project finds
                // nothing.
                var searchParameters = new Dictionary<string, object>
                {
                    { "commit_id", commitId },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };

                // Exactly one row is expected for a commit_id and project_id pair; an empty result
                // throws at projectRow[0].
                var projectRow = SQLSelectRowsByColumns("commit_table", searchParameters, connection);

                // A root commit stores SQL NULL as its parent, which is seen as DBNull.Value; that
                // case is returned as null so callers can stop walking up the chain.
                if (projectRow[0]["parent_commit_id"] == DBNull.Value)
                {
                    return null;
                }
                else
                {
                    // Convert.ToInt32 accepts the numeric type the driver returns for the column
                    // and throws OverflowException for values outside the int range.
                    return Convert.ToInt32(projectRow[0]["parent_commit_id"]);
                }
                
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                // 仅在函数创建连接时关闭它
                if (!isExternalConnection && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Builds one MyGeneration from a generation_table row. It reads the row's flags, resolves
        /// each building through generation_buildings_table and the template table, and downloads
        /// the preview image; the parent id is set after construction.
        /// </summary>
        private MyGeneration ParseGenerationData(Dictionary<string, object> data, MySqlConnection connection)
        {
            // generation_id is read with "as string", so a non-text column type gives null.
            string genId = data["generation_id"] as string;
            string parentGenId = null;
            // parent_gen_id is NULL for original generations; "as string" would turn DBNull into
            // null anyway, and this test keeps that case explicit.
            if (data["parent_gen_id"] != DBNull.Value)
            {
                parentGenId = data["parent_gen_id"] as string;
            }

            // These direct casts assume the column type is returned as bool (for example
            // TINYINT(1)); a NULL in any of these columns throws InvalidCastException.
            bool isOriginal = (bool)data["is_original"];
            bool isModified = (bool)data["is_modified"];
            bool isActive = (bool)data["is_active"];
            bool sunshineUptodate = (bool)data["sunshine_uptodate"];
            // preview_url is sent to the image service as the file path.
            string bitmapUrl = data["preview_url"] as string;

            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "generation_id", genId}
            };
            // One row per building placed in this generation; each row is parsed on its own.
            var genBuildingArray = SQLSelectRowsByColumns("generation_buildings_table", searchParameters, connection);

            var generationBuildings = new List<AutoPlanning.Building>();
            foreach (var building in genBuildingArray)
            {
                var newBuilding = ParseBuilding(building, connection);
                // Buildings whose template cannot be resolved come back null and are left out, so
                // a generation can end up with fewer buildings than rows.
                if (newBuilding != null)
                {
                    generationBuildings.Add(newBuilding);
                }
            }

            //解析Bitmap
            Bitmap monoBitmap = DownloadImage("http://images.example:7193/GetBitmap", bitmapUrl);

            // ParentID stays null for original generations, because parentGenId was only set when
            // the column held a value.
            return new MyGeneration(generationBuildings, genId, isOriginal, isModified, isActive, false, monoBitmap)
                   {
                        ParentID = parentGenId,
                   };
        }

        /// <summary>
        /// Returns null when the template cannot be resolved; ParseGenerationData drops such
        /// buildings.
        /// </summary>
        private AutoPlanning.Building ParseBuilding(Dictionary<string, object> buildingData, MySqlConnection connection)
        {
            AutoPlanning.Building result = null;
            
            string buildingId = buildingData["building_id"] as string;
            string templateId = buildingData["template_id"] as string;

            // The position column holds a JSON-serialized Rhino Plane.
            Plane position = JsonConvert.DeserializeObject<Plane>(buildingData["position"] as string);

            // Each building triggers its own template query, even when several buildings share a
            // template id.
            var template = ParseBuildingTemplate(templateId, connection);

            if (template != null)
            {
                result = new AutoPlanning.Building(template, buildingId, position);
            }

            return result;
        }

        private BuildingTemplate ParseBuildingTemplate(string templateId, MySqlConnection connection)
        {
            BuildingTemplate result = null;
            
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "building_template_id", templateId}
            };

            // Returns null when no template row matches.
            var templateColumnArray = SQLSelectRowsByColumns("building_template_table", searchParameters, connection);
            if (templateColumnArray.Count == 0)
            {
                return result;
            }

            // Only the first row is used if several rows share the id.
            var templateColumnObj = templateColumnArray[0];

            //如果是双拼图
            var templateTag = templateColumnObj["composition_tag"] as string;
            // A composition tag that is neither value leaves the result null, and ParseBuilding
            // then drops that building.
            if (templateTag == "双拼")
            {
                // Dual templates carry their composition inline as JSON in the dual_composition
                // column.
                result = new BuildingTemplate(JsonConvert.DeserializeObject<DualComposition>(templateColumnObj["dual_composition"] as string));
            }

            //如果是独栋图
            if (templateTag == "独栋")
            {
                // Single templates store only a prototype id, which is resolved against the
                // in-memory prototype lists below.
                var prototypeId = templateColumnObj["building_prototype_id"] as string;

                BuildingPrototypeList prototypeList = new BuildingPrototypeList();

                // The lookup covers standard and custom prototypes, so both lists must already be
                // loaded before generations are parsed.
                prototypeList.AddRange(BuildingTypeManager.BuildingPrototypes);
                prototypeList.AddRange(BuildingTypeManager.CustomBuildingPrototypes);
                
                // Standard prototypes are searched before custom ones; the first id match wins and
                // ends the search, so a standard prototype takes precedence over a custom one with
                // the same id.
                foreach (BuildingPrototype prototype in prototypeList)
                {
                    if (prototypeId == prototype.ID)
                    {
                        result = new BuildingTemplate(prototype);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each prototype created in the given commit, this loads its row, units and profile,
        /// downloads its preview, sets its base plane and adds it to ImportedPrototypes. It then
        /// refreshes ratio data and dual-composition status. Those two refresh calls run once per
        /// prototype, so each sees the list as it stands after that addition.
        /// </summary>
        private void CreatingBuildingPrototypeReader(MySqlConnection connection, int commitId)
        {
            // 构造查询参数
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "commit_id", commitId },
            };

            // 查询建筑原型创建关系表
            var relationshipArray = SQLSelectRowsByColumns("creating_building_prototype_commit_relationship", searchParameters,connection);

            // 遍历查询到的关系表
            for (int i = 0; i < relationshipArray.Count; i++)
            {
                // Each relationship row names one created prototype by id.
                string buildingPrototypeId = relationshipArray[i]["creating_building_prototype_id"] as string;

                var columnSearchParameters = new Dictionary<string, object>
                {
                    { "building_prototype_id", buildingPrototypeId},
                };
                // 查询建筑原型表
                var prototypeArray = SQLSelectRowsByColumns("creating_building_prototype_table", columnSearchParameters, connection);

                // Assumes the prototype row exists; an id with no matching row makes
                // prototypeArray[0] throw.
                var tag = prototypeArray[0]["tag"] as string;
                // tag and typeTag are passed unchanged to the BuildingPrototype constructor.
                var typeTag = prototypeArray[0]["type_tag"] as string;

                // 存储建筑原型的单元列表
                List<MyUnit> unitList = new List<MyUnit>();

                // 读取单元ID列表
                var unitIdListJson = prototypeArray[0]["unit_id_list"] as string;
                List<string> unitIdList = new List<string>();
                // A NULL unit_id_list gives a prototype with no units rather than an error; units
                // that cannot be parsed are skipped one by one.
                if(unitIdListJson != null)
                {
                    // unit_id_list is a JSON array of unit id strings; units are added in that
                    // order.
                    unitIdList = JsonConvert.DeserializeObject<List<string>>(unitIdListJson);
                }
                
                // 遍历单元ID列表
                for (int j = 0; j < unitIdList.Count; j++)
                {
                    var unitId = unitIdList[j];
                    // 解析单元对象
                    var unitObj = ParseUnit(buildingPrototypeId, unitId, connection);
                    if (unitObj != null)
                    {
                        unitList.Add(unitObj);
                    }
                }

                //解析Profile
                var profile = ParseBuildingProfile(buildingPrototypeId, connection);
                // A prototype without an outer profile is skipped entirely: no preview is fetched
                // and it is not registered.
                if (profile == null)
                {
                    continue;
                }
                // The last constructor argument is null here; the preview bitmap is attached
                // separately below.
                var newBuildingPrototype = new BuildingPrototype(unitList, profile, tag, typeTag, buildingPrototypeId, null);
                string url = "http://images.example:7193/GetBitmap";
                var bitmapUrl = prototypeArray[0]["preview_image_url"] as string;
                // A null bitmap leaves the prototype without a preview; a failed download rethrows
                // with a hint, which stops loading the remaining prototypes.
                try //从服务端获取预览图
                {
                    // One HTTP request per prototype; the path stored in preview_image_url is what
                    // the image service receives.
                    var bitmap = DownloadImage(url, bitmapUrl);
                    if (bitmap != null)
                    {
                        // The same Bitmap object is kept on the prototype and added to the view
                        // model's preview list.
                        newBuildingPrototype.PreviewBitmap = bitmap;
                        MainViewModel.Instance.BuildingPrototypePreviewBitmaps.Add(bitmap);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message + ": 预览图加载失败，请检查数据库或网络");
                }

                // 设置建筑原型的基础Plane
                newBuildingPrototype.SetBaseBuildingPlane(Plane.WorldXY, true);

                //添加至BuildingTypeManager
                BuildingTypeManager.ImportedPrototypes.Add(newBuildingPrototype);

                //将数据添加至RatioDataJson
                MyCommand.ReadRatioData();


                // 根据最新的建筑原型集合进行计算是否双拼并赋值到MVM中
                MyCommand.GetDualableComposition();

            }
            
        }

        /// <summary>
        /// For each prototype used in the commit, this finds its base among ImportedPrototypes and
        /// copies it with a new id, tag and height data. The copy is added to BuildingPrototypes
        /// and the unit library, area ranges are recalculated, and the edit panel is refreshed.
        /// CreatingBuildingPrototypeReader must fill ImportedPrototypes first, or no base is found.
        /// </summary>
        private void UsingBuildingPrototypeReader(MySqlConnection connection, int commitId)
        {
            // 构造查询参数
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "commit_id", commitId },
            };

            // 查询建筑原型创建关系表
            var relationshipArray = SQLSelectRowsByColumns("using_building_prototype_commit_relationship", searchParameters, connection);

            // 遍历查询到的关系表
            for (int i = 0; i < relationshipArray.Count; i++)
            {
                string buildingPrototypeId = relationshipArray[i]["using_building_prototype_id"] as string;

                // Here the lookup column is using_building_prototype_id, while the
                // created-prototype table is keyed by building_prototype_id.
                var columnSearchParameters = new Dictionary<string, object>
                {
                    { "using_building_prototype_id", buildingPrototypeId},
                };

                // 查询建筑原型表
                var prototypeArray = SQLSelectRowsByColumns("using_building_prototype_table", columnSearchParameters,connection);

                // Assumes the row exists; an id with no row throws at prototypeArray[0].
                var basePrototypeId = prototypeArray[0]["base_building_prototype_id"] as string;
                var tag = prototypeArray[0]["tag"] as string;
                var heightDataJson = prototypeArray[0]["height_data"] as string;
                // Height data is required: a NULL column aborts the whole read instead of skipping
                // one prototype.
                if (heightDataJson == null)
                {
                    throw new InvalidOperationException("高度信息读取错误");
                }
                // height_data is a JSON HeightData object that replaces the copied prototype's
                // height data.
                HeightData heightData = JsonConvert.DeserializeObject<HeightData>(heightDataJson);

                // If no imported prototype has the base id, this relationship row is skipped
                // without any error.
                for (int j = 0; j < BuildingTypeManager.ImportedPrototypes.Count; j++)
                {
                    // Linear search; the first imported prototype whose ID equals the base id is
                    // used, and the loop stops there.
                    var prototype = BuildingTypeManager.ImportedPrototypes[j];
                    if (prototype.ID == basePrototypeId)
                    {
                        // The copy gets the stored id through NewID and keeps the base id through
                        // SetBaseID, so its link to the imported prototype remains.
                        BuildingPrototype newPrototype = new BuildingPrototype(prototype, false);
                        newPrototype.Tag = tag;
                        newPrototype.NewID(buildingPrototypeId);
                        newPrototype.SetBaseID(basePrototypeId);
                        newPrototype.HeightData = heightData;
                        
                        // Added to BuildingPrototypes, the list that CalSolutionsReader and
                        // ParseBuildingTemplate search.
                        BuildingTypeManager.BuildingPrototypes.Add(newPrototype);
                        MyCommand.AddUsingUnitsIntoLibrary(newPrototype);
                        //根据房间功能添加该建筑原型所有功能房
                        MyCommand.CalculateAreaRange();

                        // j is the index within ImportedPrototypes, not within BuildingPrototypes,
                        // where the new copy was appended.
                        EditViewModel.Instance.RefreshSelectedBuildingPrototypesPanel(j.ToString());//提交更新
                        break;
                    }
                }
            }
            // Called once after the loop, and also when no rows matched.
            EditViewModel.Instance.PostConfirmBuildingPrototype();
        }

        /// <summary>
        /// Same steps as UsingBuildingPrototypeReader, but copies go to CustomBuildingPrototypes
        /// only; no unit library update, area recalculation or panel refresh is done for them.
        /// </summary>
        private void CustomBuildingPrototypeReader(MySqlConnection connection, int commitId)
        {
            // 构造查询参数
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "commit_id", commitId },
            };

            // 查询建筑原型创建关系表
            var relationshipArray = SQLSelectRowsByColumns("custom_building_prototype_commit_relationship", searchParameters, connection);

            // 遍历查询到的关系表
            for (int i = 0; i < relationshipArray.Count; i++)
            {
                string buildingPrototypeId = relationshipArray[i]["custom_building_prototype_id"] as string;

                var columnSearchParameters = new Dictionary<string, object>
                {
                    { "custom_building_prototype_id", buildingPrototypeId},
                };

                // 查询建筑原型表
                var prototypeArray = SQLSelectRowsByColumns("custom_building_prototype_table", columnSearchParameters, connection);

                // Assumes the row exists, as in the other prototype readers; a missing row throws
                // at prototypeArray[0].
                var basePrototypeId = prototypeArray[0]["base_building_prototype_id"] as string;
                var tag = prototypeArray[0]["tag"] as string;

                var heightDataJson = prototypeArray[0]["height_data"] as string;
                // A NULL height_data stops the read with an exception, as for using prototypes.
                if (heightDataJson == null)
                {
                    throw new InvalidOperationException("高度信息读取错误");
                }
                HeightData heightData = JsonConvert.DeserializeObject<HeightData>(heightDataJson);

                for (int j = 0; j < BuildingTypeManager.ImportedPrototypes.Count; j++)
                {
                    var prototype = BuildingTypeManager.ImportedPrototypes[j];
                    if (prototype.ID == basePrototypeId)
                    {
                        BuildingPrototype newPrototype = new BuildingPrototype(prototype, false);
                        newPrototype.Tag = tag;
                        newPrototype.NewID(buildingPrototypeId);
                        newPrototype.SetBaseID(basePrototypeId);
                        newPrototype.HeightData = heightData;

                        // ParseBuildingTemplate also searches this list, after BuildingPrototypes.
                        BuildingTypeManager.CustomBuildingPrototypes.Add(newPrototype);

                        break;
                    }
                }
            }
        }

        #region 辅助读取函数
        /// <summary>
        /// Posts {"filePath": ..., "debug": "False"} as JSON to url and turns the base64 data in
        /// the reply into a Bitmap.
        /// </summary>
        private static Bitmap DownloadImage(string url, string bitmapUrl)
        {
            bool debug = false;

            // A null bitmapUrl is serialized as a JSON null filePath and sent as is.
            string filePath = bitmapUrl;

            // 构建JSON对象
            string data = JsonConvert.SerializeObject(new Dictionary<string, string> { { "filePath", filePath }, { "debug", debug.ToString() } });

            // The request sits outside the try block, so network and HTTP errors reach the caller
            // exactly as PostRequest throws them, without the InvalidOperationException wrapping.
            string json = PostRequest(url, data);

            try
            {
                // 解析返回的Base64图像数据
                var dictionary = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(json);
                // The response is expected as {"bitmap":["..."]}; splitting on ',' and taking the
                // last part strips a data-URI prefix such as "data:image/png;base64,", and leaves
                // a bare base64 string unchanged.
                var base64String = dictionary["bitmap"][0].Split(',').Last();
                // Convert.FromBase64String throws FormatException on invalid text, and the catch
                // below rewraps it.
                var bytes = Convert.FromBase64String(base64String);
                // The Bitmap is built from the stream, and GDI+ may keep reading from it after
                // construction, so the stream is left open for the bitmap's lifetime.
                var memoryStream = new MemoryStream(bytes);
                // The Bitmap constructor throws ArgumentException when the bytes are not a
                // supported image format; that is also rewrapped below.
                return new Bitmap(memoryStream);

            }
            catch (Exception ex)
            {
                // Every failure in parsing, decoding or image creation becomes
                // InvalidOperationException carrying only the inner message, for example a missing
                // "bitmap" key reported by the dictionary lookup.
                throw new InvalidOperationException(ex.Message);
            }

        }

        /// <summary>
        /// Sends data as a UTF-8 JSON POST body and returns the whole response body as a string.
        /// </summary>
        private static string PostRequest(string url, string data)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                // The body is encoded once so its byte length, not its character count, can be set
                // as ContentLength; the two differ for non-ASCII text.
                byte[] postData = Encoding.UTF8.GetBytes(data);

                req.Method = "POST";
                req.ContentType = "application/json";
                // ContentLength has to be set before GetRequestStream; HttpWebRequest rejects
                // changes to it once the request stream is open.
                req.ContentLength = postData.Length;//数据长度

                using (System.IO.Stream reqstream = req.GetRequestStream())
                {
                    reqstream.Write(postData, 0, postData.Length);
                    reqstream.Close();
                }
                // Non-2xx statuses surface as a WebException from GetResponse. The finally block
                // aborts the request, whether it succeeded or failed.
                HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();//响应流

                // The response is read completely as UTF-8 text, then closed before the content is
                // returned.
                using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                {
                    string content = reader.ReadToEnd();
                    rsp.Close();
                    return content;
                }
            }
            catch (Exception ee)
            {
                throw ee;
            }
            finally
            {
                // Abort runs after the response has been read and returned, and also after a
                // failure.
                req.Abort();
            }
        }
        #endregion


        //将数据库内容转化成QuadAreaProfile,AirShaft,HalfArea,ZeroArea
        private BuildingProfile ParseBuildingProfile(string buildingPrototypeId, MySqlConnection connection)
        {
            // The same parameter dictionary filters all six queries, since every one of those
            // tables is keyed by building_prototype_id.
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "building_prototype_id", buildingPrototypeId },
            };
            // profile_table holds the outer outline; the other five tables hold zero or more
            // bounds each.
            var profileInputArray = SQLSelectRowsByColumns("profile_table", searchParameters, connection);

            // Assumes a profile row exists; a NULL out_profile returns null and the caller skips
            // the prototype.
            var profileString = profileInputArray[0]["out_profile"] as string;

            if (profileString == null)
            {
                return null;
            }

            // out_profile is a JSON-serialized Rhino Polyline.
            Polyline profilePolyline = JsonConvert.DeserializeObject<Polyline>(profileString);

            //查询airshaft相联系的表
            var airshaftArray = SQLSelectRowsByColumns("airshaft_table", searchParameters, connection);
            // A bound table may return no rows, which leaves its list empty.
            var halfAreaArray = SQLSelectRowsByColumns("halfarea_table", searchParameters, connection);
            var zeroAreaArray = SQLSelectRowsByColumns("zeroarea_table", searchParameters, connection);
            var sunCalBoundArray = SQLSelectRowsByColumns("suncalbound_table", searchParameters, connection);
            var mainFacadeBoundArray = SQLSelectRowsByColumns("mainfacade_bound_table", searchParameters, connection);

            List<Bound.Airshaft> airshaftList = new List<Bound.Airshaft>();
            List<Bound.HalfAreaBound> halfAreaList = new List<Bound.HalfAreaBound>();
            List<Bound.ZeroAreaBound> zeroAreaList = new List<Bound.ZeroAreaBound>();
            List<Bound.SunCalBound> sunCalBoundList = new List<Bound.SunCalBound>();
            List<Bound.MainFacadeBound> mainFacadeBoundList = new List<Bound.MainFacadeBound>();


            //将airshaft数据库内容转化为对象
            foreach (var airshaftRow in airshaftArray)
            {
                // Each row becomes one bound of the matching type through the generic
                // ParseAreaBound.
                Bound.Airshaft newAirshaft = ParseAreaBound<Bound.Airshaft>(airshaftRow);
                airshaftList.Add(newAirshaft);
            }

            //将halfArea数据库内容转化为对象
            foreach (var halfareaRow in halfAreaArray)
            {
                Bound.HalfAreaBound newHalfArea = ParseAreaBound<Bound.HalfAreaBound>(halfareaRow);
                halfAreaList.Add(newHalfArea);
            }

            //将zeroArea数据库内容转化为对象
            foreach (var zeroAreaRow in zeroAreaArray)
            {
                Bound.ZeroAreaBound newZeroArea = ParseAreaBound<Bound.ZeroAreaBound>(zeroAreaRow);
                zeroAreaList.Add(newZeroArea);
            }

            //将sunCalBound数据库内容转化为对象
            foreach (var sunCalBoundRow in sunCalBoundArray)
            {
                Bound.SunCalBound newSunCalBound = ParseAreaBound<Bound.SunCalBound>(sunCalBoundRow);
                sunCalBoundList.Add(newSunCalBound);
            }

            //将mainFacadeBound数据库内容转化为对象
            foreach (var mainFacadeBoundRow in mainFacadeBoundArray)
            {
                Bound.MainFacadeBound newMainFacadeBound = ParseAreaBound<Bound.MainFacadeBound>(mainFacadeBoundRow);
                mainFacadeBoundList.Add(newMainFacadeBound);
            }
            
            
            // The outline and all five bound lists are set on a fresh BuildingProfile, including
            // lists that are empty.
            BuildingProfile newBuildingProfile = new BuildingProfile();
            newBuildingProfile.SetProfile(profilePolyline);
            newBuildingProfile.SetAirshaft(airshaftList);
            newBuildingProfile.SetHalfArea(halfAreaList);
            newBuildingProfile.SetZeroArea(zeroAreaList);
            newBuildingProfile.SetSunCalBound(sunCalBoundList);
            newBuildingProfile.SetMainFacadeBound(mainFacadeBoundList);
            
            return newBuildingProfile;
        }

        //将数据库中的数据转化为MyUnit
        //由于数据库的设计，需要进行2次查询
        private MyUnit ParseUnit(string buildingPrototypeId, string unitId, MySqlConnection connection)
        {
            //1. 根据unitId先在Unit_In_One_Floor中获得单元的位置和偏移
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "unit_id", unitId },
            };
            // A unit id with no placement row yields null; only the first row is used.
            var unitInOneFloorArray = SQLSelectRowsByColumns("unit_in_one_floor", searchParameters, connection);
            if (unitInOneFloorArray.Count == 0)
            {
                return null;
            }
            var unitInOneFloorObj = unitInOneFloorArray[0];

            // building_base_offset must be present, because it is converted to MyVector below.
            var unitOffset = unitInOneFloorObj["building_base_offset"] as string;
            if (unitOffset == null)
            {
                return null;
            }

            //2. 在Unit_Library中根据Unit_In_One_Floor获得的baseUnitID去获得Unit原数据
            var baseUnitId = unitInOneFloorObj["base_unit_id"] as string;
            if (baseUnitId == null)
            {
                return null;
            }

            // The dictionary is replaced, not changed, for the second lookup by base unit id.
            searchParameters = new Dictionary<string, object>
            {
                { "unit_id", baseUnitId },
            };
            // unit_library is keyed by unit_id, so the base unit id from the placement row serves
            // as that key.
            var unitArray = SQLSelectRowsByColumns("unit_library", searchParameters, connection);
            if (unitArray.Count == 0)
            {
                return null;
            }
            var unitObj = unitArray[0];

            var pointsJson = unitObj["points"] as string;
            if (pointsJson == null)
            {
                return null;
            }

            // Json.NET returns null for the literal JSON null, so that case is rejected here as
            // well as a NULL column.
            List<MyPoint> points = JsonConvert.DeserializeObject<List<MyPoint>>(pointsJson);
            if (points == null)
            {
                return null;
            }

            var roomsJson = unitObj["rooms"] as string;
            if (roomsJson == null)
            {
                return null;
            }

            List<MyRoom> myRooms = JsonConvert.DeserializeObject<List<MyRoom>>(roomsJson);
            if (myRooms == null)
            {
                return null;
            }

            double innerArea = Convert.ToDouble(unitObj["inner_area"]);

            var tag = unitObj["tag"] as string;
            if(tag == null)
            {
                return null;
            }

            // The raw value is kept so DBNull can be told apart from a string.
            var subtagIndicator = unitObj["subtag"];
            // A NULL subtag becomes an empty string, while a NULL base_offset becomes a null
            // offset.
            var subtag = subtagIndicator == DBNull.Value ? string.Empty : (string)subtagIndicator;

            var offsetJson = unitObj["base_offset"] as string;
            MyVector? offset;
            // Both a NULL column and an empty string give a null offset.
            if(offsetJson == null || offsetJson == string.Empty)
            {
                offset = null;
            }
            else
            {
                // Conversion from the stored string goes through the explicit cast operator on
                // MyVector; the format it accepts is defined there.
                offset = (MyVector)offsetJson;
            }
            

            // unitOffset was checked for null above, so this conversion only sees stored text.
            MyVector buildingBaseOffset = (MyVector)unitOffset;

            var mutationTagJson = unitInOneFloorObj["unit_mutation_tag"] as string;
            if(mutationTagJson == null)
            {
                return null;
            }

            // Converted through MutationTag's explicit conversion from string; a NULL tag has
            // already returned null above.
            MutationTag mutationTag = (MutationTag)mutationTagJson;
            //3. 创建Unit对象并返回

            var newUnit = new MyUnit(points, buildingBaseOffset, innerArea, tag, subtag, double.NaN, double.NaN, mutationTag, offset, unitId, baseUnitId);
            // Rooms are attached after construction through SetRoom.
            newUnit.SetRoom(myRooms);
            return newUnit;
        }

        /// <summary>
        /// 读取组合方案
        /// </summary>
        private void CalSolutionsReader(MySqlConnection connection, int commitId)
        {
            // For each solution linked to the commit, this loads its building counts and prototype
            // ids and resolves those ids against BuildingTypeManager.BuildingPrototypes. It then
            // completes the solution and adds it to DesignOptions.CalSolutions.
            Dictionary<string, object> searchParameters = new Dictionary<string, object>
            {
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "commit_id", commitId }
            };
            var relationshipArray = SQLSelectRowsByColumns("cal_solution_commit_relationship", searchParameters, connection);

            for (int i = 0; i < relationshipArray.Count; i++)
            {
                var solutionId = relationshipArray[i]["solution_id"] as string;
                // A direct cast, so is_selected must come back as bool and must not be NULL.
                var isSelected = (bool)relationshipArray[i]["is_selected"];

                var columnSearchParameters = new Dictionary<string, object>
                {
                    { "solution_id", solutionId},
                };
                //读取cal_solutions表
                
                var calSolutionsArray = SQLSelectRowsByColumns("cal_solutions_table", columnSearchParameters, connection);
                // Assumes the solution row exists; a missing one throws at calSolutionsArray[0].
                var buildingNumsJson = calSolutionsArray[0]["building_nums"] as string;
                var prototypeIdJson = calSolutionsArray[0]["prototype_ids"] as string;

                //类型对象化
                var buildingNums = JsonConvert.DeserializeObject<Dictionary<string, double>>(buildingNumsJson);
                var prototypeIdList = JsonConvert.DeserializeObject<List<string>>(prototypeIdJson);
                List<BuildingPrototype> prototypeList = new List<BuildingPrototype>();
                //根据数据库id找到prototype对象添加到新解的prototypeList中
                foreach (var prototypeId in prototypeIdList)
                {
                    // Only prototypes present in BuildingPrototypes are matched, so
                    // BuildingPrototypeReader must run first. Ids that are not found are dropped
                    // without error, and duplicate ids in the list add the prototype twice.
                    foreach (var prototype in BuildingTypeManager.BuildingPrototypes)
                    {
                        if (prototypeId == prototype.ID)
                        {
                            prototypeList.Add(prototype);
                        }
                    }
                }

                CalSolution newSolution = new CalSolution(buildingNums, prototypeList, solutionId);
                newSolution.IsSelected = isSelected;
                // CalCompleteData runs after IsSelected is set, so it sees the stored selection.
                newSolution.CalCompleteData();
                DesignOptions.CalSolutions.Add(newSolution);
            }
            // Called once after the loop, also when no solutions were found.
            MyCommand.AddCalSolutionsToViewModel();

        }

        private void GenerationReader()
        {

        }

        //创造泛型解析函数，解析数据库
        private T ParseAreaBound<T>(Dictionary<string, object> data) where T : Bound.FunctionBound
        {
            // T is built by reflection with the arguments profile, offset vector, null and guid.
            // Every bound type used here therefore needs a public constructor taking those
            // arguments in that order; otherwise the catch below reports a parse error. A NULL
            // guid is passed as null.
            var guid = data["guid"] as string;

            var profileString = data["profile"] as string;
            // A NULL profile yields an empty polyline rather than failing.
            Polyline profile = new Polyline();
            if (profileString != null)
            {
                // The profile column holds a JSON-serialized Rhino Polyline.
                profile = JsonConvert.DeserializeObject<Polyline>(profileString);
            }

            // Expects "x,y,z" text, for example "1.5,0,3" becomes Vector3d(1.5, 0, 3). A NULL
            // value throws at Split, and fewer than three parts throws at the index. Parsing uses
            // the current culture's decimal separator.
            var offsetInput = data["buildingbase_offset_vector"] as string;
            string[] offsetArray = offsetInput.Split(',');
            Vector3d offsetVec3d = new Vector3d(Convert.ToDouble(offsetArray[0]),
                                                Convert.ToDouble(offsetArray[1]),
                                                Convert.ToDouble(offsetArray[2]));

            // The first instance is built only to turn constructor failures into a typed message;
            // the returned object is a second, separate construction.
            try
            {
                T bound = (T)Activator.CreateInstance(typeof(T), profile, offsetVec3d, null, guid);
            }
            catch (Exception)
            {
                throw new Exception($"解析{typeof(T)}数据出错");
            }

            return (T)Activator.CreateInstance(typeof(T), profile, offsetVec3d, null, guid);
        }


        #region SQL辅助函数

        private List<Dictionary<string, object>> SQLSelectRowsByColumns(string tableName, Dictionary<string, object> searchParameters, MySqlConnection connection)
        {
            var resultList = new List<Dictionary<string, object>>();
            // 动态构建 WHERE 子句
            string whereClause = string.Join(" AND ", searchParameters.Select(kv => $"{kv.Key} = @{kv.Key}"));
            string query = $"SELECT * FROM {tableName} WHERE {whereClause}";

            try
            {
                using (var command = new MySqlCommand(query, connection))
                {
                    // 动态添加后续命令参数，防止 SQL 注入攻击
                    foreach (var param in searchParameters)
                    {
                        // A null value (for example a null commitId in GetGenerationDatas) becomes
                        // "column = NULL", which matches no row in SQL, so that search returns an
                        // empty list.
                        command.Parameters.AddWithValue($"@{param.Key}", param.Value);
                    }

                    // The reader is read to the end and disposed before returning. A MySQL
                    // connection allows only one open reader, so this lets callers run the next
                    // query on the same connection while looping over the returned list.
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>();
                            for (int j = 0; j < reader.FieldCount; j++)
                            {
                                string columnName = reader.GetName(j);
                                // NULL columns arrive as DBNull.Value, not null, which is why
                                // callers use "as string" or compare against DBNull.Value.
                                object columnValue = reader.GetValue(j);
                                // SELECT * on a single table gives unique column names, so Add
                                // does not meet a duplicate key.
                                row.Add(columnName, columnValue);
                            }
                            resultList.Add(row);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Only driver errors are wrapped; the message keeps the driver text after the
                // prefix.
                throw new System.InvalidOperationException("数据库错误：" + ex.Message);
            }

            // Returns an empty list when nothing matches; callers that index [0] rely on at least
            // one row.
            return resultList;
        }

        /// <summary>
        /// Returns only the first row matching a single column filter, or an empty dictionary when
        /// none matches.
        /// </summary>
        [Obsolete]
        private Dictionary<string, object> SQLSelectRow(string tableName, string searchColumn, object searchValue, MySqlConnection connection)
        {
            var resultRow = new Dictionary<string, object>();



            string query = $@"SELECT * 
                          FROM {tableName}
                          WHERE {searchColumn} = @searchValue";

            try
            {
                using (var command = new MySqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@searchValue", searchValue);
                    using (var reader = command.ExecuteReader())
                    {
                        // Only one row is read; any further matching rows are ignored.
                        if (reader.Read())
                        {
                            for (int j = 0; j < reader.FieldCount; j++)
                            {
                                string columnName = reader.GetName(j);
                                object columnValue = reader.GetValue(j);
                                resultRow.Add(columnName, columnValue);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new System.InvalidOperationException("数据库错误：" + ex.Message);
            }

            return resultRow;


        }
        #endregion

    }
}
