/*
 * Holds the shared MySQL connection string and a set of table name constants. The shared instance
 * is built lazily on the first access to Instance. Its constructor builds the connection string
 * from the port, database name, user and password held by ViewModel.Server.Instance, so those
 * settings must be in place before that first access. CodeQueryService reads ConnectionString from
 * this instance when it is constructed.
 */
using MySql.Data.MySqlClient;
using System;

namespace AutoPlanning.Database
{
    internal class DatabaseService
    {
        #region 私有属性和构造函数   
        /// <summary>
        /// With its default thread-safety mode, Lazy runs the factory at most once, even when
        /// several threads read Instance at the same time, and not before the first read.
        /// </summary>
        private static Lazy<DatabaseService> instance = new Lazy<DatabaseService>(() => new DatabaseService());
        #endregion

        #region 常用表格名称
        // 存储项目基本信息的表格名称
        public const string PROJECT_TABLE = "project_table";
        // 户型库
        public const string UNIT_LIBRARY = "unit_library";
        // 楼标准库
        public const string CREATING_BUILDING_PROTOTYPES = "creating_building_prototype_table";
        public const string CREATING_BUILDING_PROTOTYPE_COMMIT_RELATIONSHIP = "creating_building_prototype_commit_relationship";
        // 修正楼标准库
        public const string USING_BUILDING_PROTOTYPES = "using_building_prototype_table";
        public const string USING_BUILDING_PROTOTYPE_COMMIT_RELATIONSHIP = "using_building_prototype_commit_relationship";
        // 用户楼标准库
        public const string CUSTOM_BUILDING_PROTOTYPES = "custom_building_prototype_table";
        public const string CUSTOM_BUILDING_PROTOTYPE_COMMIT_RELATIONSHIP = "custom_building_prototype_commit_relationship";
        // 单元标准楼层户型库
        public const string UNIT_IN_ONE_FLOOR = "unit_in_one_floor";
        // 剖面库
        public const string PROFILE_TABLE = "profile_table";
        // 风井库
        public const string AIRSHAFT_TABLE = "airshaft_table";
        // 半覆盖区域
        public const string HALFAREA_TABLE = "halfarea_table";
        // 全覆盖区域
        public const string ZEROAREA_TABLE = "zeroarea_table";
        // 日照区域
        public const string SUNCALBOUND_TABLE = "suncalbound_table";
        // 主面阔边框
        public const string MAINFACADE_BOUND_TABLE = "mainfacade_bound_table";
        // 存储存储各过程参数比例的表格名称
        public const string RATIO_SETTINGS = "ratio_settings";
        // 存储优选方案的表格名称
        public const string CAL_SOLUTIONS_TABLE = "cal_solutions_table";
        public const string CAL_SOLUTION_COMMIT_RELATIONSHIP = "cal_solution_commit_relationship";
        // 存储Rhino转案模板的表格名称
        public const string BUILDING_TEMPLATE_TABLE = "building_template_table";
        // 楼明细表
        public const string GENERATION_BUILDINGS_TABLE = "generation_buildings_table";
        // 生成结果表
        public const string GENERATION_TABLE = "generation_table";
        // Eto的表格
        public const string GLOBAL_MANAGERS = "global_managers";
        // Commit表格
        public const string COMMIT_TABLE = "commit_table";
        #endregion

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        #region 构造函数和析构函数   
        /// <summary>
        /// 获取唯一的DatabaseService实例
        /// </summary>
        public static DatabaseService Instance
        {
            // Each access returns the same object, so a value assigned to ConnectionString is seen
            // by every later reader of Instance.
            get { return instance.Value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DatabaseService()
        {
            InitService();
        }
        #endregion


        /// <summary>
        /// 初始化服务
        /// </summary>
        void InitService()
        {
            // The settings are read only once, at construction, so later changes in
            // ViewModel.Server.Instance take effect only if ConnectionString is reassigned.
            // ToString on the builder joins the set fields into key=value pairs.
            var builder = new MySqlConnectionStringBuilder
            {
                Server = "db-server.example",
                Port = ViewModel.Server.Instance.DatabasePort,
                Database = ViewModel.Server.Instance.DatabaseName,
                UserID = ViewModel.Server.Instance.DatabaseUserId,
                Password = ViewModel.Server.Instance.DatabasePassword
            };
            ConnectionString = builder.ToString();
        }
    }
}
