/*
 * Writes the planning state held in memory into MySQL tables, covering building prototypes with
 * their units, profiles and bounds, unit library, templates, ratios, solutions, generations and
 * commits, and posts preview bitmaps to an HTTP upload service. Public methods read values from
 * singletons such as LoginInfo, CurrentProjectInfo, CommitManager and BuildingTypeManager into
 * column-to-value dictionaries. They pass these to SQLInsert for one row or to
 * UploadDictionaryToOneTable for a batch, and both issue INSERT ... ON DUPLICATE KEY UPDATE, so a
 * repeat upload overwrites rows with matching keys. A caller's connection is reused and left open;
 * without one, a method opens and closes its own. Rows tagged with a commit ID need
 * CommitManager.Instance.CurrentCommitNode set, which SyncCommit does.
 */
using AutoPlanning.Bound;
using AutoPlanning.Manager;
using MyToolkit;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using ViewModel;
using ViewModel.Commit;
using ViewModel.UserInfo;
using AutoPlanning.Database;

namespace AutoPlanning.Database
{
    /// <summary>
    /// Holds no instance fields, so separate instances behave alike. The only shared state is the
    /// static RefreshCreatingBuildingPrototype flag, which BasicBuildingPrototypeData reads and
    /// UploadCreatedBuildingPrototypes sets to false. Everything else is read from singletons and
    /// static managers when a method runs, so the uploaded values reflect their state at that
    /// moment.
    /// </summary>
    internal class Uploader
    {
        // 以下是上传一整行到各个数据库表中的方法：

        public static bool RefreshCreatingBuildingPrototype { get; set; }

        // 上传GlobalManager
        public void UploadGlobalManager(MySqlConnection connection = null)
        {
            // The caller's connection is never closed here; only a connection opened by this
            // method is closed in finally.
            bool connectionProvided = (connection != null);

            // A failure in Open is a MySqlException and is wrapped by the catch below. SQLInsert
            // already turns its own MySqlException into InvalidOperationException, which passes
            // through this catch unchanged. The same shape repeats in the other methods that take
            // an optional connection.
            try
            {
                // 如果没有提供连接，则新建一个连接
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Every value is read while the dictionary is built, so a null CurrentCommitNode
                // throws NullReferenceException here, before any SQL runs. The three manager blobs
                // go in as whatever SerializedData holds.
                var data = new Dictionary<string, object>
                {
                    { "setting_manager", SettingManager.Instance.SerializedData },
                    { "site_manager", MySiteManager.Instance.SerializedData },
                    { "location_manager", LocationManager.Instance.SerializedData },
                    { "user_id", LoginInfo.Instance.UserId },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id }
                };

                // One upsert row per call. If a row with the same unique key exists, every listed
                // column, the three blobs included, is overwritten with these values.
                SQLInsert("global_managers", data, connection);
            }
            catch (MySqlException ex)
            {
                // Callers receive only the text of the MySqlException; it is not attached as an
                // inner exception.
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                // 如果连接是在这个方法中创建的，那么在方法结束时关闭它
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        // 上传AreaBoundInstances
        public void UploadAreaBoundInstances(BuildingPrototype buildingPrototype, MySqlConnection connection)
        {
            // A prototype with no profile uploads no bounds at all. The batch variant below reads
            // BuildingProfile without this check, so its prototypes need a profile.
            if (buildingPrototype.BuildingProfile == null) return;

            // The five lists are read here and each one is enumerated inside UploadAreaBound. A
            // null list throws when its foreach starts, inside that list's own transaction.
            List<Airshaft> airshafts = buildingPrototype.BuildingProfile.AirShafts;
            List<HalfAreaBound> halfAreaBounds = buildingPrototype.BuildingProfile.HalfAreaBounds;
            List<ZeroAreaBound> zeroAreaBounds = buildingPrototype.BuildingProfile.ZeroAreaBounds;
            List<SunCalBound> sunCalBounds = buildingPrototype.BuildingProfile.SunCalBounds;
            List<MainFacadeBound> mainFacadeBounds = buildingPrototype.BuildingProfile.MainFacadeBounds;

            // Each call opens and commits its own transaction, so the five tables are not atomic
            // as a group. If the suncal insert fails, the airshaft, halfarea and zeroarea rows
            // already committed stay stored. The caller's connection must already be open, because
            // BeginTransaction needs an open connection.
            UploadAreaBound(buildingPrototype.ID, airshafts, connection, "airshaft_table");
            UploadAreaBound(buildingPrototype.ID, halfAreaBounds, connection, "halfarea_table");
            UploadAreaBound(buildingPrototype.ID, zeroAreaBounds, connection, "zeroarea_table");
            UploadAreaBound(buildingPrototype.ID, sunCalBounds, connection, "suncalbound_table");
            UploadAreaBound(buildingPrototype.ID, mainFacadeBounds, connection, "mainfacade_bound_table");
        }

        // 上传新导入的楼型的AreaBoundInstances
        public void UploadAreaBoundInstances(List<BuildingPrototype> buildingPrototypes, MySqlConnection connection)
        {
            // All five row lists are built before any SQL runs. A prototype whose BuildingProfile
            // is null therefore throws here, and nothing is written.
            var airshaftData = AirshaftDatas(buildingPrototypes);
            var halfAreaBoundData = HalfAreaBoundDatas(buildingPrototypes);
            var zeroAreaBoundData = ZeroAreaBoundDatas(buildingPrototypes);
            var sunCalBoundData = SunCalBounds(buildingPrototypes);
            var mainFacadeBoundData = MainFacadeBounds(buildingPrototypes);

            // Each table gets one batched upsert, with no transaction around the five, so an error
            // in a later table leaves the earlier tables written. A bound kind that no prototype
            // has gives an empty list, and nothing is written for that table.
            UploadDictionaryToOneTable("airshaft_table", connection, airshaftData);
            UploadDictionaryToOneTable("halfarea_table", connection, halfAreaBoundData);
            UploadDictionaryToOneTable("zeroarea_table", connection, zeroAreaBoundData);
            UploadDictionaryToOneTable("suncalbound_table", connection, sunCalBoundData);
            UploadDictionaryToOneTable("mainfacade_bound_table", connection, mainFacadeBoundData);
        }

        /// <summary>
        /// 用来上传AreaBoundInstances
        /// </summary>
        /// <param name="areaBounds"></param>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        private void UploadAreaBound(string buildingPrototypeId, IEnumerable<FunctionBound> areaBounds, MySqlConnection connection, string tableName)
        {
            // All bounds of one kind for one prototype are committed together. If an insert
            // throws, the using block disposes the uncommitted transaction, and none of that
            // table's rows are kept.
            using (var transaction = connection.BeginTransaction())
            {
                // An empty areaBounds still begins and commits a transaction that holds no
                // statements.
                foreach (var areaBound in areaBounds)
                {
                    // Profile is stored as indented JSON text, the same format AreaBoundData uses
                    // for the batch path, so rows from either path read back the same way.
                    string profileJson = JsonConvert.SerializeObject(areaBound.Profile, Formatting.Indented);
                    // The offset vector is handed to the parameter as the Vector3d value itself,
                    // not serialised to JSON like Profile.
                    Vector3d vector = areaBound.BuildingBaseOffsetVector;
                    var data = new Dictionary<string, object>
                    {
                        { "guid", areaBound.ID },
                        { "building_prototype_id", buildingPrototypeId },
                        { "profile", profileJson},
                        { "buildingbase_offset_vector", vector }
                    };

                    // Passing the transaction is what puts each insert inside it. Because of the
                    // upsert, uploading the same bound ID again overwrites its row.
                    SQLInsert(tableName, data, connection, transaction);
                }

                // Reached only when every insert in the loop succeeded; the commit makes the whole
                // list visible at once.
                transaction.Commit();
            }
        }

        /// <summary>
        /// This method and the four helpers below differ only in which bound list they read. Each
        /// flattens every prototype's bounds into one row list tagged with the prototype ID.
        /// </summary>
        private List<Dictionary<string, object>> MainFacadeBounds(List<BuildingPrototype> buildingPrototypes)
        {
            List<Dictionary<string, object>> mainfacadeBoundDatas = new List<Dictionary<string, object>>();
            foreach (var buildingPrototype in buildingPrototypes)
            {
                string buildingPrototypeId = buildingPrototype.ID;
                var mainfacadeBounds = buildingPrototype.BuildingProfile.MainFacadeBounds;
                List<Dictionary<string, object>> mainfacadeBoundData = AreaBoundData(buildingPrototypeId, mainfacadeBounds);
                // Rows keep prototype order, then each prototype's bound order. For example,
                // prototype P1 with two bounds and P2 with one give rows P1, P1, P2, which become
                // value tuples 0, 1 and 2 in the batch statement.
                mainfacadeBoundDatas.AddRange(mainfacadeBoundData);
            }

            return mainfacadeBoundDatas;
        }

        private List<Dictionary<string, object>> SunCalBounds(List<BuildingPrototype> buildingPrototypes)
        {
            List<Dictionary<string, object>> sunCalBoundDatas = new List<Dictionary<string, object>>();
            foreach (var buildingPrototype in buildingPrototypes)
            {
                string buildingPrototypeId = buildingPrototype.ID;
                var sunCalBounds = buildingPrototype.BuildingProfile.SunCalBounds;
                List<Dictionary<string, object>> sunCalBoundData = AreaBoundData(buildingPrototypeId, sunCalBounds);
                sunCalBoundDatas.AddRange(sunCalBoundData);
            }

            return sunCalBoundDatas;
        }

        private List<Dictionary<string, object>> ZeroAreaBoundDatas(List<BuildingPrototype> buildingPrototypes)
        {
            List<Dictionary<string, object>> zeroareaBoundDatas = new List<Dictionary<string, object>>();
            foreach (var buildingPrototype in buildingPrototypes)
            {
                string buildingPrototypeId = buildingPrototype.ID;
                var zeroareaBounds = buildingPrototype.BuildingProfile.ZeroAreaBounds;
                List<Dictionary<string, object>> zeroareaBoundData = AreaBoundData(buildingPrototypeId, zeroareaBounds);
                zeroareaBoundDatas.AddRange(zeroareaBoundData);
            }

            return zeroareaBoundDatas;
        }

        private List<Dictionary<string, object>> HalfAreaBoundDatas(List<BuildingPrototype> buildingPrototypes)
        {
            List<Dictionary<string, object>> halfareaBoundDatas = new List<Dictionary<string, object>>();
            foreach (var buildingPrototype in buildingPrototypes)
            {
                string buildingPrototypeId = buildingPrototype.ID;
                var halfareaBounds = buildingPrototype.BuildingProfile.HalfAreaBounds;
                List<Dictionary<string, object>> halfareaBoundData = AreaBoundData(buildingPrototypeId, halfareaBounds);
                halfareaBoundDatas.AddRange(halfareaBoundData);
            }

            return halfareaBoundDatas;
        }

        private List<Dictionary<string, object>> AirshaftDatas(List<BuildingPrototype> buildingPrototypes)
        {
            List<Dictionary<string, object>> airshaftDatas = new List<Dictionary<string, object>>();
            foreach (var buildingPrototype in buildingPrototypes)
            {
                string buildingPrototypeId = buildingPrototype.ID;
                var airshafts = buildingPrototype.BuildingProfile.AirShafts;
                List<Dictionary<string, object>> airshaftData = AreaBoundData(buildingPrototypeId, airshafts);
                airshaftDatas.AddRange(airshaftData);
            }

            return airshaftDatas;
        }

        /// <summary>
        /// The keys must stay identical and in the same order as in UploadAreaBound, because both
        /// feed the same tables. The batch upsert also relies on a uniform key set.
        /// </summary>
        private List<Dictionary<string, object>> AreaBoundData(string buildingPrototypeId, IEnumerable<FunctionBound> areaBounds)
        {
            List<Dictionary<string, object>> datas = new List<Dictionary<string, object>>();
            foreach (var areaBound in areaBounds)
            {
                string profileJson = JsonConvert.SerializeObject(areaBound.Profile, Formatting.Indented);
                Vector3d vector = areaBound.BuildingBaseOffsetVector;
                var data = new Dictionary<string, object>
                    {
                        { "guid", areaBound.ID },
                        { "building_prototype_id", buildingPrototypeId },
                        { "profile", profileJson},
                        { "buildingbase_offset_vector", vector }
                    };
                // One row per bound. An empty areaBounds returns an empty list, which the batch
                // writer skips.
                datas.Add(data);
            }
            return datas;
        }


        // 上传UnitLibrary
        public void UploadUnitLibrary()
        {
            // All imported units go in one batch upsert keyed by the table's unique key.
            string tableName = "unit_library";
            // Rows are built before the connection opens, so a failure while serialising a unit
            // happens before any database work.
            List<Dictionary<string, object>> datas = new List<Dictionary<string, object>>();
            foreach (var unit in EditViewModel.Instance.ImportedUnitLibrary)
            {
                var data = UnitDatas(unit);
                datas.Add(data);
            }

            try
            {
                // The using block closes and disposes the connection on success and on failure. If
                // ImportedUnitLibrary is empty, the connection is still opened, but
                // UploadDictionaryToOneTable issues no statement.
                using (MySqlConnection connection = new MySqlConnection(DatabaseService.Instance.ConnectionString))
                {
                    connection.Open();
                    UploadDictionaryToOneTable(tableName, connection, datas);
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Points and Rooms are stored as indented JSON text, while inner_area and tag are passed
        /// as plain values. Every unit produces the same five keys in this order, which fixes the
        /// column order of the unit_library batch.
        /// </summary>
        private Dictionary<string, object> UnitDatas(MyUnit unit)
        {
            string unitId = unit.UnitID;
            double innerArea = unit.InnerArea;
            string tag = unit.Tag;
            List<MyPoint> points = unit.BaseUnitPoints;
            string pointsJson = JsonConvert.SerializeObject(points, Formatting.Indented);
            string roomsJson = JsonConvert.SerializeObject(unit.Rooms, Formatting.Indented);
            var data = new Dictionary<string, object>
                {
                    { "unit_id", unitId },
                    { "inner_area", innerArea },
                    { "tag", tag },
                    { "points", pointsJson },
                    { "rooms", roomsJson}
                };

            return data;
        }


        // 上传UnitInOneFloor
        public void UploadUnitsOneFloor(BuildingPrototype buildingPrototype, MySqlConnection connection)
        {
            // Writes one upsert per unit with no transaction, so units before a failing one stay
            // stored. Uploading a unit again with an unchanged ID overwrites its earlier row.
            string tableName = "unit_in_one_floor";
            string buildingPrototypeId = buildingPrototype.ID;
            // An empty UnitsOneFloor writes nothing and returns normally.
            for (int i = 0; i < buildingPrototype.UnitsOneFloor.Count; ++i)
            {
                var unit = buildingPrototype.UnitsOneFloor[i];
                // 因为进入编辑模式时就进行了UUID的生成，所以这里直接使用；如果以后有变化，需要改在载入编辑模式时进行UUID生成
                string unitId = unit.UnitID;
                string baseUnitId = unit.BaseUnitID;
                // The offset vector and the mutation tag go to the parameters as their own values;
                // they are not converted to JSON or strings here.
                MyVector offsetVector = unit.BuildingBaseOffsetVector;
                MutationTag mutateTag = unit.MutateTag;
                var data = new Dictionary<string, object>
                {
                    { "building_prototype_id", buildingPrototypeId },
                    { "unit_id", unitId },
                    { "base_unit_id", baseUnitId },
                    { "building_base_offset", offsetVector },
                    { "unit_mutation_tag", mutateTag }
                };
                SQLInsert(tableName, data, connection);
            }
        }

        /// <summary>
        /// Same keys and order as UploadUnitsOneFloor, so both paths write compatible rows to
        /// unit_in_one_floor.
        /// </summary>
        private List<Dictionary<string, object>> UnitsOneFloorDatas(BuildingPrototype buildingPrototype)
        {
            // Rows follow UnitsOneFloor order. UploadCreatedBuildingPrototypes joins these lists
            // across prototypes into one batch.
            List<Dictionary<string, object>> datas = new List<Dictionary<string, object>>();
            string buildingPrototypeId = buildingPrototype.ID;
            for (int i = 0; i < buildingPrototype.UnitsOneFloor.Count; ++i)
            {
                var unit = buildingPrototype.UnitsOneFloor[i];
                // 因为进入编辑模式时就进行了UUID的生成，所以这里直接使用；如果以后有变化，需要改在载入编辑模式时进行UUID生成
                string unitId = unit.UnitID;
                string baseUnitId = unit.BaseUnitID;
                MyVector offsetVector = unit.BuildingBaseOffsetVector;
                MutationTag mutateTag = unit.MutateTag;
                var data = new Dictionary<string, object>
                {
                    { "building_prototype_id", buildingPrototypeId },
                    { "unit_id", unitId },
                    { "base_unit_id", baseUnitId },
                    { "building_base_offset", offsetVector },
                    { "unit_mutation_tag", mutateTag }
                };

                datas.Add(data);
            }

            return datas;
        }


        // 上传BuildingProfile
        public void UploadBuildingProfile(BuildingPrototype buildingPrototype, MySqlConnection connection)
        {
            // Without a profile the method returns without writing, so this call leaves no
            // profile_table row for the prototype.
            if (buildingPrototype.BuildingProfile == null) return;

            string tableName = "profile_table";
            // Only RealProfile is stored, as indented JSON in out_profile. The profile's bound
            // lists are written by the bound upload methods instead.
            string profile = JsonConvert.SerializeObject(buildingPrototype.BuildingProfile.RealProfile, Formatting.Indented);

            try
            {
                var data = new Dictionary<string, object>
                {
                    { "building_prototype_id", buildingPrototype.ID },
                    { "out_profile", profile }
                };

                SQLInsert(tableName, data, connection);
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        /// <summary>
        /// RealProfile is serialised without the null check that UploadBuildingProfile has.
        /// </summary>
        private Dictionary<string, object> BuildingProfileDatas(BuildingPrototype buildingPrototype)
        {
            string profile = JsonConvert.SerializeObject(buildingPrototype.BuildingProfile.RealProfile, Formatting.Indented);
            var data = new Dictionary<string, object>
                {
                    { "building_prototype_id", buildingPrototype.ID },
                    { "out_profile", profile }
                };

            return data;
        }

        // 上传BuildingPrototype
        public void UploadCreatedBuildingPrototypes(MySqlConnection connection = null)
        {
            bool connectionProvided = (connection != null);

            try
            {
                // 如果没有提供连接，则新建一个连接
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                List<Dictionary<string, object>> bpDatas = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> unitOneFloorDatas = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> buildingProfileDatas = new List<Dictionary<string, object>>();
                // The loop only builds rows, and no SQL runs until it ends. A null BuildingProfile
                // on any prototype throws inside BasicBuildingPrototypeData before any table is
                // touched, though a preview may already have been posted for it or an earlier
                // prototype.
                for (int i = 0; i < BuildingTypeManager.ImportedPrototypes.Count; ++i)
                {
                    var prototype = BuildingTypeManager.ImportedPrototypes[i];

                    // BasicBuildingPrototypeData may upload a preview image per prototype when the
                    // refresh flag is set. An HTTP failure here aborts before any row is written.
                    var bpData = BasicBuildingPrototypeData(prototype);
                    var unitOneFloorData = UnitsOneFloorDatas(prototype);
                    var buildingProfileData = BuildingProfileDatas(prototype);
                    bpDatas.Add(bpData);
                    // AddRange flattens the units of all prototypes into one list, while the
                    // prototype and profile lists get exactly one row per prototype.
                    unitOneFloorDatas.AddRange(unitOneFloorData);
                    buildingProfileDatas.Add(buildingProfileData);
                }

                // Tables are written in this order as separate statements with no shared
                // transaction: prototype rows, unit rows, profile rows, then the five bound
                // tables. A failure part way through leaves the earlier tables written.
                UploadDictionaryToOneTable("creating_building_prototype_table", connection, bpDatas);
                UploadDictionaryToOneTable("unit_in_one_floor", connection, unitOneFloorDatas);
                UploadDictionaryToOneTable("profile_table", connection, buildingProfileDatas);
                // The list overload is used here, so the bounds share this connection and each
                // bound kind is written as one batch.
                UploadAreaBoundInstances(BuildingTypeManager.ImportedPrototypes, connection);

                // The flag is cleared only after every table succeeded. After a failure, the next
                // call uploads previews again.
                RefreshCreatingBuildingPrototype = false;
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is wrapped; exceptions from the preview upload propagate
                // unchanged.
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                // 如果连接是在这个方法中创建的，那么在方法结束时关闭它
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// Writes every prototype currently in use as one batch, tagged "using" to select the ID
        /// column name.
        /// </summary>
        public void UploadUsingBuildingPrototypes(MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                var datas = new List<Dictionary<string, object>>();
                // Iterates the prototypes now in BuildingTypeManager.BuildingPrototypes. An empty
                // list gives no rows, so no statement runs.
                for (int i = 0; i < BuildingTypeManager.BuildingPrototypes.Count; ++i)
                {
                    var buildingPrototype = BuildingTypeManager.BuildingPrototypes[i];
                    var data = DetailedBuildingPrototypeData(buildingPrototype, "using");
                    datas.Add(data);
                }

                // The upsert only adds or updates rows. A prototype removed from the list since an
                // earlier call keeps its row in the table.
                UploadDictionaryToOneTable("using_building_prototype_table", connection, datas);
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Same flow as UploadUsingBuildingPrototypes, but over CustomBuildingPrototypes and with
        /// the "custom" layout, so the ID goes to custom_building_prototype_id.
        /// </summary>
        public void UploadCustomBuildingPrototypes(MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                var datas = new List<Dictionary<string, object>>();
                for (int i = 0; i < BuildingTypeManager.CustomBuildingPrototypes.Count; ++i)
                {
                    var buildingPrototype = BuildingTypeManager.CustomBuildingPrototypes[i];
                    var data = DetailedBuildingPrototypeData(buildingPrototype, "custom");
                    datas.Add(data);
                }

                UploadDictionaryToOneTable("custom_building_prototype_table", connection, datas);

            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// Writes one prototype row with SQLInsert. If the refresh flag is set, its preview is
        /// posted first. Unlike UploadCreatedBuildingPrototypes, this method leaves the flag as it
        /// is afterwards.
        /// </summary>
        public void UploadBasicBuildingPrototype(BuildingPrototype buildingPrototype, MySqlConnection connection)
        {
            try
            {
                string tableName = "creating_building_prototype_table";
                // Errors from the preview step arrive as InvalidOperationException or WebException
                // and are not caught by the MySqlException handler below.
                var bpData = BasicBuildingPrototypeData(buildingPrototype);

                SQLInsert(tableName, bpData, connection);
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Batch upsert of many rows in one INSERT ... ON DUPLICATE KEY UPDATE statement. Every row
        /// must carry the same keys in the same order. The column list and the update clause are
        /// both taken from the last row only, and each value tuple is written in its own row's key
        /// order. An empty list returns without touching the database.
        /// </summary>
        private void UploadDictionaryToOneTable(string tableName, MySqlConnection connection, List<Dictionary<string, object>> datas)
        {
            if (datas.Count == 0) return;

            var valueClauses = new List<string>();
            var updatedClauses = new List<string>();

            string columns = string.Empty;
            string updateClause = string.Empty;
            for (int i = 0; i < datas.Count; ++i)
            {
                var data = datas[i];
                // Each pass overwrites columns and updateClause, so only the last row's keys reach
                // the SQL. A row with different keys would misalign its values against the column
                // list.
                columns = string.Join(",", data.Keys);
                // Parameter names are prefixed with the row index so rows don't collide. For
                // example, row 0 and row 12 with key "tag" become @0tag and @12tag.
                string valueClause = "(" + string.Join(",", data.Keys.Select(k => "@" + i + k)) + ")";
                // VALUES(col) makes a duplicate-key row take the value from the incoming tuple. So
                // one clause serves every row in the batch.
                updateClause = string.Join(",", data.Keys.Select(k => $"{k}=VALUES({k})"));
                valueClauses.Add(valueClause);
                updatedClauses.Add(updateClause);
            }

            // 构建SQL命令
            string valuesClause = string.Join(",", valueClauses);
            // The clause from the last row is used; updatedClauses is built but not read.
            string updateSqlClause = updateClause;
            // Example with two rows of keys a and b: INSERT INTO t (a,b) VALUES
            // (@0a,@0b),(@1a,@1b) ON DUPLICATE KEY UPDATE a=VALUES(a),b=VALUES(b). Table and
            // column names are placed in the SQL text and only values are bound as parameters, so
            // each key must be a valid column of tableName.
            string sql = $"INSERT INTO {tableName} ({columns}) VALUES {valuesClause} ON DUPLICATE KEY UPDATE {updateSqlClause}";

            try
            {
                // The whole batch is one command. Its parameter count is rows times keys, so 100
                // rows of five keys bind 500 parameters.
                using (MySqlCommand command = new MySqlCommand(sql, connection))
                {
                    // 添加参数，以防SQL注入
                    for (int i = 0; i < datas.Count; ++i)
                    {
                        var data = datas[i];
                        foreach (var pair in data)
                        {
                            // The names added here must match the ones built into valueClause,
                            // namely "@" + row index + key.
                            command.Parameters.AddWithValue($"@{i}{pair.Key}", pair.Value);
                        }
                    }

                    // 执行命令
                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        /// <summary>
        /// The preview path depends on the static RefreshCreatingBuildingPrototype flag. When
        /// false, no upload happens, and the path is assembled from the project name, project ID
        /// and prototype ID. When true, the image is uploaded first and the server's returned path
        /// is stored.
        /// </summary>
        private Dictionary<string, object> BasicBuildingPrototypeData(BuildingPrototype buildingPrototype)
        {
            // The bitmap is read here but sent only when the refresh flag is set.
            Bitmap preview = buildingPrototype.PreviewBitmap;
            string previewDir = string.Empty;
            // 判断是否需要上传图片：RefreshCreatingBuildingPrototype是基于bpls.prototypes的，但buildingPrototypeIds性质不一样，不可同日而语，单独设置项目标志检测
            if (!RefreshCreatingBuildingPrototype)
            {
                // 不需要刷新时,说明原图片服务器中已经有该图片,那么根据ID和项目参数构建目标服务器的路径
                string projectName = CurrentProjectInfo.Instance.Name;
                string projectId = CurrentProjectInfo.Instance.ProjectId;
                // Example: project "A", ID "p1", prototype "b7" gives .../楼型预览图/A(p1)/b7.png. This
                // follows the same "name(id)" form that UploadBitmapFile sends in
                // X-Custom-ProjectInfo.
                previewDir = "/home/www/AutoSitePlan/Database/生产/楼型预览图/" + projectName + "(" + projectId + ")" + "/" + buildingPrototype.ID + ".png";
            }
            // 需要刷新时,需要先上传该图片(这里会上传一个临时值,在同步时会上传真正的值),再引用数据库中返回的路径
            else
            {
                // The prototype ID serves as the file name, so the server receives ID.png. The
                // post is synchronous, and an empty body or a failed HTTP request throws before
                // the try below is reached.
                string previewResponseJson = UploadBuildingPrototypePreview(preview, buildingPrototype.ID);
                // Any failure, including an unsuccessful response or unparsable JSON, is rethrown
                // with only the message kept. The caller's batch then stops before any SQL runs
                // for this prototype set.
                try
                {
                    // When Success is true, Info becomes the stored preview path.
                    var previewResponse = JsonConvert.DeserializeObject<Response>(previewResponseJson);
                    if (!previewResponse.Success)
                        throw new InvalidOperationException("预览图生成/上传错误");
                    previewDir = previewResponse.Info;

                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("预览图返回错误：" + ex.Message);
                }
            }


            // Unit IDs are listed in UnitsOneFloor order, the same order UnitsOneFloorDatas uses
            // for the unit_in_one_floor rows.
            List<string> unitIdList = new List<string>();
            foreach (MyUnit unit in buildingPrototype.UnitsOneFloor)
            {
                unitIdList.Add(unit.UnitID);
            }
            // Stored as an indented JSON array of strings; an empty unit list gives "[]".
            string unitOneFloorString = JsonConvert.SerializeObject(unitIdList, Formatting.Indented);

            List<string> airshaftIdList = new List<string>();
            List<string> halfareaIdList = new List<string>();
            List<string> zeroareaIdList = new List<string>();
            List<string> suncalboundIdList = new List<string>();
            List<string> mainfacadeboundIdList = new List<string>();
            // BuildingProfile must be non-null here; there is no guard, unlike
            // UploadBuildingProfile.
            foreach (Airshaft airshaft in buildingPrototype.BuildingProfile.AirShafts)
            {
                airshaftIdList.Add(airshaft.ID);
            }
            foreach (HalfAreaBound halfareaBound in buildingPrototype.BuildingProfile.HalfAreaBounds)
            {
                halfareaIdList.Add(halfareaBound.ID);
            }
            foreach (ZeroAreaBound zeroareaBound in buildingPrototype.BuildingProfile.ZeroAreaBounds)
            {
                zeroareaIdList.Add(zeroareaBound.ID);
            }
            foreach (SunCalBound suncalBound in buildingPrototype.BuildingProfile.SunCalBounds)
            {
                suncalboundIdList.Add(suncalBound.ID);
            }
            foreach (MainFacadeBound mainfacadeBound in buildingPrototype.BuildingProfile.MainFacadeBounds)
            {
                mainfacadeboundIdList.Add(mainfacadeBound.ID);
            }
            // Each ID list becomes its own JSON array column. A bound kind with no entries gives
            // "[]", not null.
            string airShaftString = JsonConvert.SerializeObject(airshaftIdList, Formatting.Indented);
            string halfareaBoundString = JsonConvert.SerializeObject(halfareaIdList, Formatting.Indented);
            string zeroareaBoundString = JsonConvert.SerializeObject(zeroareaIdList, Formatting.Indented);
            string suncalboundString = JsonConvert.SerializeObject(suncalboundIdList, Formatting.Indented);
            string mainfacadeboundString = JsonConvert.SerializeObject(mainfacadeboundIdList, Formatting.Indented);

            // Child IDs are stored as JSON arrays in the prototype row, as well as in their own
            // tables keyed by building_prototype_id.
            var data = new Dictionary<string, object>
            {
                { "building_prototype_id", buildingPrototype.ID },
                { "tag", buildingPrototype.Tag },
                { "type_tag", buildingPrototype.TypeTag },
                { "unit_id_list", unitOneFloorString },
                { "airshaft_id_list", airShaftString },
                { "halfarea_id_list", halfareaBoundString },
                { "zeroarea_id_list", zeroareaBoundString },
                { "suncalbound_id_list", suncalboundString },
                { "mainfacade_bound_id_list", mainfacadeboundString },
                { "user_id", LoginInfo.Instance.UserId },
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "preview_image_url", previewDir },
                { "commit_id", CommitManager.Instance.CurrentCommitNode.Id }
            };

            // Thirteen keys in a fixed order. UploadDictionaryToOneTable needs every prototype row
            // to share that order, and it does because each call builds the same literal.
            return data;
        }

        /// <summary>
        /// Any type other than "using" produces the custom layout. The two layouts differ only in
        /// the name of the ID column, which must match the target table.
        /// </summary>
        private Dictionary<string, object> DetailedBuildingPrototypeData(BuildingPrototype buildingPrototype, string type)
        {
            // All values are read from the prototype and the singletons before branching, so both
            // layouts carry the same data.
            string baseBuildingPrototypeId = buildingPrototype.BasePrototypeID;
            string buildingPrototypeId = buildingPrototype.ID;
            string tag = buildingPrototype.Tag;
            string typeTag = buildingPrototype.TypeTag;
            // HeightData is stored as indented JSON text in height_data.
            string heightData = JsonConvert.SerializeObject(buildingPrototype.HeightData, Formatting.Indented);
            int userId = LoginInfo.Instance.UserId;
            string projectId = CurrentProjectInfo.Instance.ProjectId;

            // The match is exact and case-sensitive. For example, "Using" and "custom" both take
            // the else branch and produce the custom layout.
            if (type == "using")
            {
                return new Dictionary<string, object>
                {
                    { "base_building_prototype_id", baseBuildingPrototypeId },
                    { "using_building_prototype_id", buildingPrototypeId },
                    { "tag", tag },
                    { "type_tag", typeTag },
                    { "height_data", heightData },
                    { "user_id", userId },
                    { "project_id", projectId },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id }
                };
            }
            else
            {
                return new Dictionary<string, object>
                {
                    { "base_building_prototype_id", baseBuildingPrototypeId },
                    { "custom_building_prototype_id", buildingPrototypeId },
                    { "tag", tag },
                    { "type_tag", typeTag },
                    { "height_data", heightData },
                    { "user_id", userId },
                    { "project_id", projectId },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id }
                };
            }
        }

        // BuildingTemplate部分-----------------------------------------------------------
        public void UploadTemplate(BuildingTemplate template, MySqlConnection connection)
        {
            string tableName = "building_template_table";
            string compositionTag = template.CompositionTag;
            string templateId = template.ID;
            // If CompositionTag is neither of the two handled values, data stays empty and is
            // still passed to SQLInsert.
            var data = new Dictionary<string, object>();
            // Unlike TemplateData, this single-row path omits the unused column instead of sending
            // DBNull. On a duplicate key that column keeps its stored value.
            if (compositionTag == "双拼")
            {
                // This branch stores only the dual composition, as indented JSON, and writes no
                // prototype ID.
                string dualComposition = JsonConvert.SerializeObject(template.DualComposition, Formatting.Indented);
                data = new Dictionary<string, object>
                {
                    { "dual_composition", dualComposition },
                    { "composition_tag", compositionTag },
                    { "building_template_id", templateId },
                    { "user_id", LoginInfo.Instance.UserId },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };
            }
            else if (compositionTag == "独栋")
            {
                // 独栋 assumes at least one prototype in the template; an empty list throws here.
                string buildingPrototypeId = template.BuildingPrototypes[0].ID;
                data = new Dictionary<string, object>
                {
                    { "composition_tag", compositionTag },
                    { "building_prototype_id", buildingPrototypeId },
                    { "building_template_id", templateId },
                    { "user_id", LoginInfo.Instance.UserId },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };
            }
            SQLInsert(tableName, data, connection);
        }

        /// <summary>
        /// Both branches emit the same six keys, with DBNull.Value in the column the other branch
        /// fills. This keeps rows from different composition tags aligned in one batch in
        /// UploadDictionaryToOneTable. A tag other than 双拼 or 独栋 yields an empty dictionary.
        /// </summary>
        private Dictionary<string, object> TemplateData(BuildingTemplate template)
        {
            string compositionTag = template.CompositionTag;
            string templateId = template.ID;
            var data = new Dictionary<string, object>();
            if (compositionTag == "双拼")
            {
                string dualComposition = JsonConvert.SerializeObject(template.DualComposition, Formatting.Indented);
                data = new Dictionary<string, object>
                {
                    { "dual_composition", dualComposition },
                    { "composition_tag", compositionTag },
                    {"building_prototype_id",  DBNull.Value},
                    { "building_template_id", templateId },
                    { "user_id", LoginInfo.Instance.UserId },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };
            }
            else if (compositionTag == "独栋")
            {
                // Only the first prototype's ID is stored; any further entries in
                // BuildingPrototypes are not written.
                string buildingPrototypeId = template.BuildingPrototypes[0].ID;
                data = new Dictionary<string, object>
                {
                    { "dual_composition", DBNull.Value},
                    { "composition_tag", compositionTag },
                    { "building_prototype_id", buildingPrototypeId },
                    { "building_template_id", templateId },
                    { "user_id", LoginInfo.Instance.UserId },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };
            }

            return data;
        }

        // RatioSettings部分-----------------------------------------------------------

        public void UploadRatioSettings(MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Both ratio lists go in as indented JSON text, while building_is_prepared takes
                // the bool from IsBTypePrepared.
                string unitRatios = JsonConvert.SerializeObject(MainViewModel.Instance.UnitRatioList1, Formatting.Indented);
                string buildingRatios = JsonConvert.SerializeObject(MainViewModel.Instance.BuildingRatioList, Formatting.Indented);

                var data = new Dictionary<string, object>
            {
                { "building_is_prepared", MainViewModel.Instance.IsBTypePrepared },
                { "unit_ratio_list", unitRatios },
                { "building_ratio_list", buildingRatios },
                { "user_id", LoginInfo.Instance.UserId },
                { "project_id", CurrentProjectInfo.Instance.ProjectId },
                { "commit_id", CommitManager.Instance.CurrentCommitNode.Id }
            };

                // One upsert per call, so calling again for the same key replaces the stored
                // ratios with the current ones.
                SQLInsert("ratio_settings", data, connection);
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        // CalSolution部分-----------------------------------------------------------

        public void UploadCalSolutions(MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Each solution is written, then linked to the current commit, one row at a time.
                // Solutions processed before a failure stay stored.
                foreach (CalSolution calSolution in DesignOptions.CalSolutions)
                {
                    var buildingNums = calSolution.BuildingNums;
                    // The order of the IDs follows the enumeration order of Prototypes.Values.
                    var prototypes = calSolution.Prototypes.Values;

                    List<string> bpIds = new List<string>();
                    foreach (var bp in prototypes)
                    {
                        bpIds.Add(bp.ID);
                    }

                    // Both are stored as indented JSON text next to the plain solution ID.
                    string buildingNumsJson = JsonConvert.SerializeObject(buildingNums, Formatting.Indented);
                    string prototypeIdsJson = JsonConvert.SerializeObject(bpIds, Formatting.Indented);
                    var data = new Dictionary<string, object>
                    {
                        { "building_nums", buildingNumsJson },
                        { "prototype_ids", prototypeIdsJson },
                        { "solution_id", calSolution.ID },
                        { "project_id", CurrentProjectInfo.Instance.ProjectId },
                        { "user_id", LoginInfo.Instance.UserId },
                        { "commit_id", CommitManager.Instance.CurrentCommitNode.Id }
                    };

                    SQLInsert("cal_solutions_table", data, connection);
                    // The relationship row is written right after its solution. A failure there
                    // stops the loop, with this solution stored but not linked to the commit.
                    SyncCalSolutionsCommitRelationship(calSolution, connection);
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        // Generations部分-----------------------------------------------------------
        public void UploadDesignOptions(MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Each option is uploaded before its child generations, and each generation opens
                // no extra connection because this one is passed down.
                foreach (var options in DesignOptions.Options)
                {
                    // Top-level options and their children both go through UploadGeneration, so
                    // they land in the same tables and each one posts its own preview.
                    UploadGeneration(options, connection);
                    foreach (var generation in options.ChildGeneration)
                    {
                        UploadGeneration(generation, connection);
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        public void UploadGenerations(List<MyGeneration> generations, MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // Generations are uploaded in list order on one connection. A failure stops the
                // loop, and earlier generations stay stored.
                for (int i = 0; i < generations.Count; ++i)
                {
                    UploadGeneration(generations[i], connection);
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// Buildings go first, then the info row. The info step uploads the preview over HTTP, so
        /// buildings may be stored even when the preview upload fails.
        /// </summary>
        public void UploadGeneration(MyGeneration generation, MySqlConnection connection = null)
        {
            // UploadDesignOptions and UploadGenerations pass their connection in, and this method
            // then leaves it open for the next generation.
            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                UploadGenerationBuildings(generation, connection);
                UploadGenerationInfo(generation, connection);
            }
            catch (MySqlException ex)
            {
                // The InvalidOperationException from the preview step in UploadGenerationInfo is
                // not a MySqlException and passes through unchanged.
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns one building row and one template row per building, in the same order. The same
        /// template can appear in several rows; the upsert on building_template_table collapses
        /// them by key.
        /// </summary>
        private (List<Dictionary<string, object>>, List<Dictionary<string, object>>) BuildingDatas(MyGeneration generation)
        {
            List<Dictionary<string, object>> buildingDatas = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> templateDatas = new List<Dictionary<string, object>>();
            var buildings = generation.Buildings;
            // One building row and one template row per building, so both lists have
            // buildings.Count entries and index i refers to the same building in each.
            for (int i = 0; i < buildings.Count; ++i)
            {
                var building = buildings[i];
                // Read on each pass but the same for every row; it ties all rows to this
                // generation.
                string generationId = generation.ID;
                string buildingId = building.ID;
                string templateId = building.Template.ID; // 这里只有一个是因为默认建筑中只会有唯一的一个复合关系
                string tag = building.Template.Tag;
                // Position is stored as indented JSON text. The template ID and tag are read
                // straight off building.Template, which must be non-null.
                string positionJson = JsonConvert.SerializeObject(building.Position, Formatting.Indented);

                var data = new Dictionary<string, object>
                {
                    { "generation_id", generationId },
                    { "building_id", buildingId },
                    { "template_id", templateId },
                    { "tag", tag },
                    { "position", positionJson }
                };
                buildingDatas.Add(data);

                // For example, a 双拼 building and a 独栋 building give template rows with the same
                // six keys in the same order. One row has building_prototype_id as DBNull and the
                // other has dual_composition as DBNull, so both fit one batch.
                var template = TemplateData(building.Template);
                templateDatas.Add(template);
            }

            return (buildingDatas, templateDatas);
        }

        /// <summary>
        /// Buildings are written before templates, with no transaction between the two.
        /// </summary>
        public void UploadGenerationBuildings(MyGeneration generation, MySqlConnection connection)
        {
            string generationTable = "generation_buildings_table";
            string templateTable = "building_template_table";

            // An empty Buildings list gives two empty lists, and both uploads below return without
            // SQL.
            var (buildingDatas, templateDatas) = BuildingDatas(generation);

            // 批量插入或更新这些数据
            UploadDictionaryToOneTable(generationTable, connection, buildingDatas);
            // If the building batch succeeds and this one fails, the stored building rows refer to
            // template IDs that have no template row unless an earlier upload stored one.
            UploadDictionaryToOneTable(templateTable, connection, templateDatas);
        }

        public void UploadGenerationInfo(MyGeneration generation, MySqlConnection connection)
        {
            string tableName = "generation_table";

            // This bitmap is posted on every call, whether or not anything in the generation
            // changed.
            Bitmap preview = generation.MonoPreview;
            string previewDir = string.Empty;
            // The preview upload happens before the database row is written. If the server returns
            // no usable path, the generation row is not written at all.
            string previewResponseJson = UploadGenerationPreview(preview, generation.ID);
            try
            {
                // When the response reports Success, its Info becomes the preview_url column.
                var previewResponse = JsonConvert.DeserializeObject<Response>(previewResponseJson);
                if (!previewResponse.Success)
                    throw new InvalidOperationException("预览图生成/上传错误");
                previewDir = previewResponse.Info;

            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("预览图返回错误：" + ex.Message);
            }
            // The flag columns take the generation's current booleans, so a repeat upload
            // overwrites stored states such as is_active and is_favorite.
            var data = new Dictionary<string, object>
            {
                { "generation_id", generation.ID },
                { "is_original", generation.IsOriginal },
                { "is_modified", generation.IsModified },
                { "is_active", generation.IsActive },
                { "sunshine_uptodate", generation.SunshineUptoDate },
                { "preview_url", previewDir },
                { "user_id", LoginInfo.Instance.UserId },
                { "project_id", CurrentProjectInfo.Instance.ProjectId},
                { "commit_id", CommitManager.Instance.CurrentCommitNode.Id },
                { "is_favorite", generation.IsFavorite}
            };

            // parent_gen_id is only sent when present. On a duplicate key an existing parent value
            // is left untouched rather than cleared.
            if (generation.ParentID != null)
            {
                data.Add("parent_gen_id", generation.ParentID);
            }
            // Without a parent the statement lists ten columns; with one, eleven.
            SQLInsert(tableName, data, connection);
        }


        // Commit部分-----------------------------------------------------------

        public void SyncCommit(Commit commit)
        {
            try
            {
                // 如果当前提交节点非空，那么就插入为其子节点，否则直接作为提交链的起点
                if (CommitManager.Instance.CurrentCommitNode != null)
                {
                    // The chain in memory is linked before the database is touched. If the SQL
                    // below fails, the commit is still the current node and still the child of the
                    // previous one.
                    CommitManager.Instance.CurrentCommitNode.ChildCommit = commit;
                    commit.ParentCommit = CommitManager.Instance.CurrentCommitNode;
                }
                // From here on, every upload that reads CurrentCommitNode.Id tags its rows with
                // this commit.
                CommitManager.Instance.CurrentCommitNode = commit;

                // A fresh connection is opened on every call, so these writes cannot share a
                // caller's connection or transaction.
                using (MySqlConnection connection = new MySqlConnection(DatabaseService.Instance.ConnectionString))
                {
                    connection.Open();

                    // 构建提交表数据
                    var commitData = new Dictionary<string, object>
                    {
                        { "project_id", CurrentProjectInfo.Instance.ProjectId },
                        { "commit_id", commit.Id },
                        { "commit_content", commit.Content }
                    };
                    // A root commit has no parent, so parent_commit_id is omitted and the column
                    // keeps whatever the table holds for that key.
                    if (commit.ParentCommit != null)
                    {
                        commitData.Add("parent_commit_id", commit.ParentCommit.Id);
                    }

                    // The commit row is written before the project row, each as its own upsert
                    // with no transaction. A failure in the project write leaves the commit row
                    // stored.
                    SQLInsert("commit_table", commitData, connection);

                    // 构建项目表数据
                    string commitLinkList = CommitManager.Instance.CurrentCommitNode.Serialize();
                    // commit_linklist holds what Serialize returns for the new current node.
                    // latest_commit_id equals commit.Id because CurrentCommitNode was set to
                    // commit above.
                    var projectData = new Dictionary<string, object>
                    {
                        { "project_name", CurrentProjectInfo.Instance.Name },
                        { "user_id", LoginInfo.Instance.UserId },
                        { "project_id", CurrentProjectInfo.Instance.ProjectId },
                        { "commit_linklist", commitLinkList },
                        { "latest_commit_id", CommitManager.Instance.CurrentCommitNode.Id },
                        { "latest_commit_content", commit.Content },
                        { "active", true }
                    };

                    // Upsert on the project key also sets active back to true for a project that
                    // was soft-deleted.
                    SQLInsert("project_table", projectData, connection);
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        // 同步更新建筑原型关系表-----------------------------------------------------------
        /// <summary>
        /// 同步更新建筑原型关系表
        /// </summary>
        public void SyncBuildingPrototypeCommitRelationship()
        {
            // Both relationship kinds are written on one connection without a transaction: rows
            // for prototypes in use first, then rows for imported prototypes.
            try
            {
                using (MySqlConnection connection = new MySqlConnection(DatabaseService.Instance.ConnectionString))
                {
                    connection.Open();

                    // 上传应用原型关系到服务器
                    SyncUsingBuildingPrototypeCommitRelationship(connection);

                    // 上传创建原型关系到服务器
                    SyncCreatingBuildingPrototypeCommitRelationship(connection);

                    connection.Close(); ;
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        // 单独增加更新建筑原型关系表
        private void SyncUsingBuildingPrototypeCommitRelationship(MySqlConnection connection)
        {
            // One upsert per prototype, linking it to the current commit. An empty list writes
            // nothing, and CurrentCommitNode must be non-null whenever the list has entries.
            for (int i = 0; i < BuildingTypeManager.BuildingPrototypes.Count; ++i)
            {
                var buildingPrototype = BuildingTypeManager.BuildingPrototypes[i];

                var data = new Dictionary<string, object>
                {
                    { "using_building_prototype_id", buildingPrototype.ID },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };

                SQLInsert("using_building_prototype_commit_relationship", data, connection);
            }
        }

        /// <summary>
        /// Same as the method above, but over ImportedPrototypes and the creating relationship
        /// table.
        /// </summary>
        private void SyncCreatingBuildingPrototypeCommitRelationship(MySqlConnection connection)
        {
            for (int i = 0; i < BuildingTypeManager.ImportedPrototypes.Count; ++i)
            {
                var buildingPrototype = BuildingTypeManager.ImportedPrototypes[i];

                var data = new Dictionary<string, object>
                {
                    { "creating_building_prototype_id", buildingPrototype.ID },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };

                SQLInsert("creating_building_prototype_commit_relationship", data, connection);
            }
        }

        /// <summary>
        /// The same link as the two private methods above, but batched into one statement for
        /// custom prototypes.
        /// </summary>
        public void SyncCustomBuildingPrototypeCommitRelationship(MySqlConnection connection = null)
        {
            bool connectionProvided = connection != null;
            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                var datas = new List<Dictionary<string, object>>();
                // An empty CustomBuildingPrototypes gives an empty list, and
                // UploadDictionaryToOneTable then returns without a statement.
                for (int i = 0; i < BuildingTypeManager.CustomBuildingPrototypes.Count; ++i)
                {
                    var buildingPrototype = BuildingTypeManager.CustomBuildingPrototypes[i];

                    var data = new Dictionary<string, object>
                {
                    { "custom_building_prototype_id", buildingPrototype.ID },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId }
                };

                    datas.Add(data);
                }

                UploadDictionaryToOneTable("custom_building_prototype_commit_relationship", connection, datas);

            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// is_selected is stored per commit, so the same solution can be selected in one commit and
        /// not in another.
        /// </summary>
        private void SyncCalSolutionsCommitRelationship(CalSolution calSolution, MySqlConnection connection)
        {
            var data = new Dictionary<string, object>
                {
                    { "solution_id", calSolution.ID },
                    { "commit_id", CommitManager.Instance.CurrentCommitNode.Id },
                    { "project_id", CurrentProjectInfo.Instance.ProjectId },
                    { "is_selected", calSolution.IsSelected }
                };

            // Called from UploadCalSolutions right after the solution row, on the same connection.
            SQLInsert("cal_solution_commit_relationship", data, connection);
        }

        /// <summary>
        /// 同步更新最新方案同步到服务器
        /// </summary>
        public void SyncNewProject(string name, string projectId)
        {
            // Resets the commit state and project identity in memory, then lets SyncCommit write
            // the first commit and the project row.
            try
            {
                using (MySqlConnection connection = new MySqlConnection(DatabaseService.Instance.ConnectionString))
                {
                    // This connection is opened but unused; SyncCommit opens its own.
                    connection.Open();

                    // 由于新的开始，需要重置Commit节点
                    Commit.ResetID();
                    // The commit is built before the project ID is set. SyncCommit reads ProjectId
                    // only when it builds its rows, and by then it holds the new value.
                    Commit commit = new Commit("新建项目");

                    // 包括需要重新设置CommitManager的内容
                    // ->首先设置项目ID，只有项目ID确认了之后才能够创建提交树提交事件
                    CurrentProjectInfo.Instance.ProjectId = projectId;
                    CurrentProjectInfo.Instance.Name = name;
                    // Clearing the current node makes SyncCommit skip the parent link, so this
                    // commit becomes the root and its row has no parent_commit_id.
                    CommitManager.Instance.CurrentCommitNode = null;

                    // 上传项目信息到服务器
                    SyncCommit(commit);

                    connection.Close();
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }


        // 生成位图上传-----------------------------------------------------------

        /// <summary>
        /// 生成位图上传
        /// </summary>
        /// <param name="preview"></param>
        /// <param name="fileName"></param>
        private string UploadGenerationPreview(Bitmap preview, string fileName)
        {
            // fileName is the generation ID, so the server receives ID.png on the
            // UploadGenerationPreview route.
            return UploadBitmapFile(preview, fileName, "UploadGenerationPreview");
        }

        /// <summary>
        /// 楼型的预览图
        /// </summary>
        /// <param name="preview">预览图位图</param>
        /// <param name="fileName">文件名，这里使用楼型ID</param>
        private string UploadBuildingPrototypePreview(Bitmap preview, string fileName)
        {
            // portName selects the server route; it is the only difference from the generation
            // preview call.
            return UploadBitmapFile(preview, fileName, "UploadBuildingPrototypePreview");
        }

        /// <summary>
        /// Posts the PNG as multipart form data and returns the raw response body, which callers
        /// parse as a Response. An empty body throws, so callers never get an empty string.
        /// </summary>
        private string UploadBitmapFile(Bitmap file, string fileName, string portName)
        {
            // 提高并发连接数
            ServicePointManager.DefaultConnectionLimit = 50;

            // The image is encoded to PNG in memory, and this using block keeps the stream alive
            // until the request finishes.
            using (MemoryStream ms = new MemoryStream())
            {
                // 将Bitmap转换为二进制数据
                file.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // ToArray copies the PNG bytes, so the request body does not depend on the
                // stream's position.
                byte[] imageBytes = ms.ToArray();

                // 创建HTTP请求
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://uploads.example:7193/" + portName);
                request.Method = "POST";

                // 构造multipart/form-data请求体
                MultipartFormDataContent content = new MultipartFormDataContent();
                ByteArrayContent imageContent = new ByteArrayContent(imageBytes);
                imageContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/png");
                // The server receives the bytes under the form field "file", with fileName plus
                // ".png" as the file name.
                content.Add(imageContent, "file", fileName + ".png");

                // 直接发回数据库调试
                bool debug = false;
                // bool.ToString gives "False", and that text is what this header carries.
                request.Headers.Add("X-Custom-Debug", debug.ToString());

                // 将项目信息加入头文件中，在EncodeHeaderValue中将中文转化为ASCII编码
                string projectName = CurrentProjectInfo.Instance.Name;
                string projectId = CurrentProjectInfo.Instance.ProjectId;
                // Header values must be ASCII, so the Chinese project name is percent-encoded. The
                // server gets "name(id)" with both parts encoded.
                string projectInfo0 = EncodeHeaderValue(CurrentProjectInfo.Instance.Name);
                string projectInfo1 = EncodeHeaderValue(CurrentProjectInfo.Instance.ProjectId);
                // Example: a project named "A B" with ID "p1" gives the header value "A+B(p1)",
                // because UrlEncode turns a space into "+". Non-ASCII characters become %XX
                // sequences of their UTF-8 bytes.
                request.Headers.Add("X-Custom-ProjectInfo", projectInfo0 + "(" + projectInfo1 + ")");

                // ContentLength must be set before GetRequestStream. The multipart content
                // computes its length from the buffered image and headers.
                request.ContentLength = content.Headers.ContentLength.Value;

                // KeepAlive false asks for the connection to be closed after the response, so each
                // upload uses its own connection.
                request.KeepAlive = false;
                // The content type carries the multipart boundary, which must match the body
                // written below.
                request.ContentType = content.Headers.ContentType.ToString();
                try
                {
                    // 发送请求
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // 传递位图文件
                        content.CopyToAsync(requestStream).Wait();
                        // Closing the stream ends the body before GetResponse is called.
                        requestStream.Close();
                        // GetResponse throws WebException for an error status, so only a
                        // successful reply reaches the body check below. That WebException reaches
                        // the caller unwrapped.
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                            {
                                // 处理响应
                                string result = reader.ReadToEnd();
                                // ReadToEnd returns an empty string for an empty body, and this
                                // test rejects it. Any non-empty body is returned as it is, even
                                // if it is not JSON; parsing is left to the caller.
                                if (result == null || result == string.Empty)
                                {
                                    throw new InvalidOperationException("预览图数据为空");
                                }
                                else
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // 得关掉防止误连接
                    request.Abort();
                }
            }
        }


        /// <summary>
        /// 删除推演图片路径上的图片文件
        /// </summary>
        /// <param name="generationId"></param>
        private void DeleteGenerationBitmapFile(string generationId)
        {
            // The delete request sends JSON, not multipart, and puts the generation ID under
            // filePath.
            string serverAdrress = "http://uploads.example:7193/DeleteGenBitmap";

            bool debug = false;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serverAdrress);
            // project_info uses the same name(id) shape as the upload header. Here the name is not
            // percent-encoded, because it travels in the UTF-8 JSON body.
            string content = JsonConvert.SerializeObject(new Dictionary<string, string> { { "filePath", generationId }, { "debug", debug.ToString() }, { "project_info", $"{CurrentProjectInfo.Instance.Name}({CurrentProjectInfo.Instance.ProjectId})" } });
            byte[] bytes = Encoding.UTF8.GetBytes(content);

            request.Method = "POST";
            request.ContentType = "application/json";
            // ContentLength is the UTF-8 byte count, not the string length, so each Chinese
            // character in the project name counts as three bytes.
            request.ContentLength = bytes.Length;

            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Close();
            }
            // The response body is not read. An error status makes GetResponse throw WebException,
            // which HardCleanGeneration does not catch.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                response.Close();
            }
            request.Abort();
        }

        /// <summary>
        /// 彻底删除一个方案
        /// </summary>
        /// <param name="generationId">方案ID</param>
        public void HardCleanGeneration(string generationId, MySqlConnection connection = null)
        {
            // The single condition generation_id drives both deletes.
            var data = new Dictionary<string, object>
            {
                { "generation_id", generationId }
            };

            bool connectionProvided = connection != null;

            try
            {
                if (!connectionProvided)
                {
                    connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                    connection.Open();
                }

                // These are separate statements with no transaction, so each delete stands on its
                // own.
                SQLDelete("generation_table", data, connection);
                // SQLDelete does not wrap its errors, so the catch here wraps its MySqlException
                // instead.
                SQLDelete("generation_buildings_table", data, connection);
                // The file delete runs only after both table deletes succeed. If it fails, the
                // rows are already gone.
                DeleteGenerationBitmapFile(generationId);
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
            finally
            {
                if (!connectionProvided && connection != null)
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// 将用户项目标记为非活动（软删除）
        /// </summary>
        /// <param name="projectId"></param>
        public void SoftDeleteUserProject(string projectId)
        {
            try
            {
                using MySqlConnection connection = new MySqlConnection(DatabaseService.Instance.ConnectionString);
                connection.Open();

                // Both project_id and user_id must match, so another user's project with the same
                // ID is not changed. If nothing matches, the update affects no rows and raises no
                // error.
                var data = new Dictionary<string, object>
                {
                    { "project_id", projectId },
                    { "user_id", LoginInfo.Instance.UserId }
                };

                var modification = new Dictionary<string, object>
                {
                    { "active", false }
                };

                // The statement built is UPDATE project_table SET active = @active WHERE
                // project_id = @project_idCond AND user_id = @user_idCond. The row stays in place,
                // and SyncCommit writing the same project sets active back to true.
                SQLUpdate("project_table", data, modification, connection);

                connection.Close();
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message + "，读取过往项目记录失败");
            }
        }

        /// <summary>
        /// Returns 0 when the table is empty, since MAX(id) then yields DBNull.
        /// </summary>
        private int LastRowId(string tableName, MySqlConnection connection)
        {
            int newId = 0;
            string query = "SELECT MAX(id) FROM " + tableName;

            try
            {
                using (MySqlCommand command = new MySqlCommand(query, connection))
                {
                    object result = command.ExecuteScalar();
                    if (result != DBNull.Value)
                    {
                        // Convert.ToInt32 throws OverflowException when the largest id is above
                        // int.MaxValue; that is not a MySqlException and passes through.
                        newId = Convert.ToInt32(result);
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }

            return newId;
        }

        // SQL 封装-----------------------------------------------------------
        private void SQLInsert(string tableName, Dictionary<string, object> columnData, MySqlConnection connection, MySqlTransaction trans = null)
        {
            // Example with keys a and b: INSERT INTO t (a,b) VALUES (@a,@b) ON DUPLICATE KEY
            // UPDATE a = @a,b = @b. The update clause reuses the insert parameters, so a duplicate
            // row ends up with exactly the supplied values, and columns missing from columnData
            // keep their stored values.
            string columns = string.Join(",", columnData.Keys);
            string parameters = string.Join(",", columnData.Keys.Select(k => "@" + k));
            string updateClause = string.Join(",", columnData.Keys.Select(k => $"{k} = @{k}"));

            string sql = $"INSERT INTO {tableName} ({columns}) VALUES ({parameters}) ON DUPLICATE KEY UPDATE {updateClause}";

            try
            {
                using (MySqlCommand command = new MySqlCommand(sql, connection))
                {
                    foreach (var pair in columnData)
                    {
                        command.Parameters.AddWithValue("@" + pair.Key, pair.Value);
                    }
                    // The command is enlisted only when a transaction is passed in. The connection
                    // then carries that open transaction, as in UploadAreaBound.
                    if (trans != null)
                    {
                        command.Transaction = trans;
                    }
                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }


        /// <summary>
        /// referenceDatas needs at least one entry, because the trailing " AND " is cut off by
        /// length. Unlike the other helpers, exceptions here are not wrapped.
        /// </summary>
        private void SQLDelete(string tableName, Dictionary<string, object> referenceDatas, MySqlConnection connection)
        {
            string sql = $"DELETE FROM {tableName} WHERE ";
            var parameters = new List<MySqlParameter>();

            foreach (var entry in referenceDatas)
            {
                // Example: keys a and b give DELETE FROM t WHERE a = @a AND b = @b once the
                // trailing " AND " is cut.
                sql += $"{entry.Key} = @{entry.Key} AND ";
                parameters.Add(new MySqlParameter($"@{entry.Key}", entry.Value));
            }

            sql = sql.Substring(0, sql.Length - " AND ".Length); // Remove the last " AND "

            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }

                command.ExecuteNonQuery();
            }
        }


        private void SQLUpdate(string tableName, Dictionary<string, object> conditions, Dictionary<string, object> newValues, MySqlConnection connection)
        {
            try
            {
                // The "Cond" suffix keeps condition parameters apart from SET parameters, so one
                // column can appear in both. For example, a condition on active and a new value
                // for active bind @activeCond and @active.
                string condClause = string.Join(" AND ", conditions.Select(kv => $"{kv.Key} = @{kv.Key}Cond"));
                string updateClause = string.Join(",", newValues.Select(kv => $"{kv.Key} = @{kv.Key}"));

                string sql = $"UPDATE {tableName} SET {updateClause} WHERE {condClause}";

                using (MySqlCommand command = new MySqlCommand(sql, connection))
                {
                    foreach (var item in newValues)
                    {
                        command.Parameters.AddWithValue($"@{item.Key}", item.Value);
                    }
                    foreach (var item in conditions)
                    {
                        command.Parameters.AddWithValue($"@{item.Key}Cond", item.Value);
                    }

                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }
        }

        /// <summary>
        /// UrlEncode yields only ASCII, which header values need; a space becomes "+" rather than
        /// "%20".
        /// </summary>
        private string EncodeHeaderValue(string value)
        {
            // 将字符串编码为百分号编码格式
            return WebUtility.UrlEncode(value);
        }



    }
}
