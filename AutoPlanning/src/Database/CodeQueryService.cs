/*
 * Looks up regulation values for fire protection, setback spacing and sunlight assessment from
 * MySQL tables in which each row is a city and each column is a parameter. The three public query
 * methods pass a table name and a fallback city to the generic Query. Query opens one connection
 * and reads each enum value from the column named after the enum member. Each value goes through a
 * fallback chain: the requested city, then the given default city, then 上海. Sunlight lookups are
 * split in two, because some of their parameters are read only from the 总体 row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static AutoPlanning.Database.DatabaseParam;

namespace AutoPlanning.Database
{
    internal class CodeQueryService
    {
        private string ConnectionString { get; set; } = string.Empty;

        private const string DEFAULT_PROVINCE = "上海市";
        private const string DEFAULT_CITYNAME = "上海";

        public CodeQueryService()
        {
            // The connection string is copied once here, so a later change to
            // DatabaseService.Instance.ConnectionString does not reach an existing instance.
            ConnectionString = DatabaseService.Instance.ConnectionString;
        }

        /// <summary>
        /// 消防条文代码查询
        /// </summary>
        /// <param name="cityName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Dictionary<FireProtectionParameter, string> FireProtectionCodeQuery(string cityName, List<FireProtectionParameter> parameters)
        {
            const string tableName = "fireprotectioncode_table";
            const string defaultCity = "总体";

            // The fallback order here is the requested city, then 总体, then 上海. For example, a
            // value missing for 北京 is read from the 总体 row, and only if that is empty too from 上海.
            return Query<FireProtectionParameter>(tableName, cityName, parameters, defaultCity);
        }

        /// <summary>
        /// 间距条文代码查询
        /// </summary>
        /// <param name="cityName"></param>
        /// <returns></returns>
        public Dictionary<SetbackIntervalParameter, string> SetbackIntervalCodeQuery(string cityName, List<SetbackIntervalParameter> parameters)
        {
            const string tableName = "setback_interval_code_table";

            // Here the default city and the final fallback are both 上海. An empty value for the
            // requested city therefore leads to the 上海 row being queried twice before an empty
            // string is stored.
            return Query<SetbackIntervalParameter>(tableName, cityName, parameters, DEFAULT_CITYNAME);
        }

        /// <summary>
        /// 日照条文代码查询
        /// </summary>
        /// <param name="cityName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Dictionary<SunlightCodeParameter, string> SunlightAccessmentCodeQuery(string cityName, List<SunlightCodeParameter> parameters)
        {
            const string tableName = "sunlight_accessment_code_table";
            const string defaultCity = "总体";

            // 分开查询日照条文代码中不同城市数据存放条文代码
            // 一部分在总体内，一部分在上海内
            List<SunlightCodeParameter> anotherParams = new List<SunlightCodeParameter>();
            List<SunlightCodeParameter> defaultParams = new List<SunlightCodeParameter>();
            // Splits the request into two groups. referenced_position_height, max_width and
            // reference_year go to defaultParams and are read from the 总体 row whatever city was
            // asked for; every other parameter is read for the requested city with 上海 as fallback.
            foreach (var param in parameters)
            {
                if (param == SunlightCodeParameter.referenced_position_height
                    || param == SunlightCodeParameter.max_width
                    || param == SunlightCodeParameter.reference_year)
                {
                    defaultParams.Add(param);
                }
                else
                {
                    anotherParams.Add(param);
                }
            }
            Dictionary<SunlightCodeParameter, string> anotherCodes = Query<SunlightCodeParameter>(tableName, cityName, anotherParams, DEFAULT_CITYNAME);
            // cityName and defaultCity are both 总体 here, so the chain is 总体, 总体, then 上海. Each of
            // the two Query calls opens its own connection, even when its list is empty.
            Dictionary<SunlightCodeParameter, string> defaultCodes = Query<SunlightCodeParameter>(tableName, defaultCity, defaultParams, defaultCity);

            // The split above makes the two key sets disjoint, so ToDictionary meets each key once
            // and the result holds one entry per requested parameter.
            return anotherCodes.Union(defaultCodes).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>
        /// Opens a single connection, reuses it for every parameter, and closes it when the loop
        /// ends. Each enum member name must match a column of tableName. An empty list still opens
        /// a connection and returns an empty dictionary. A parameter listed twice makes
        /// Dictionary.Add throw ArgumentException. A value found in no city of the chain is stored
        /// as an empty string.
        /// </summary>
        public Dictionary<T, string> Query<T>(string tableName, string cityName, List<T> parameters, string defaultCity) where T : Enum
        {
            Dictionary<T, string> res = new Dictionary<T, string>();
            using (var connection = new MySql.Data.MySqlClient.MySqlConnection(ConnectionString))
            {
                connection.Open();

                foreach (var param in parameters)
                {
                    string code = QueryTableBasedOnCityNameWithConnection(tableName, cityName, param.ToNameString(), connection, defaultCity);
                    res.Add(param, code);
                }
            }
            return res;
        }

        private string QueryTableBasedOnCityNameWithConnection(string tableName, string cityName, string queryKey, MySql.Data.MySqlClient.MySqlConnection connection, string defaultCity)
        {
            // Tries up to three rows in turn and stops at the first non-empty result. A missing
            // row and a NULL column both count as empty, because both end up as an empty string.
            string result = QueryFromDatabaseWithConnection(tableName, cityName, queryKey, connection);
            if (string.IsNullOrEmpty(result))
            {
                result = QueryFromDatabaseWithConnection(tableName, defaultCity, queryKey, connection);
                if (string.IsNullOrEmpty(result))
                {
                    result = QueryFromDatabaseWithConnection(tableName, DEFAULT_CITYNAME, queryKey, connection);
                }
            }
            return result;
        }


        private string QueryFromDatabaseWithConnection(string tableName, string cityName, string queryKey, MySql.Data.MySqlClient.MySqlConnection connection)
        {
            string result = string.Empty;
            string query = $"SELECT `{queryKey}` from {tableName} WHERE city_name = @cityName";

            try
            {
                using (var command = new MySql.Data.MySqlClient.MySqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@cityName", cityName);

                    using (var reader = command.ExecuteReader())
                    {
                        // Only the first matching row is read, so if several rows share a
                        // city_name, the database's row order decides which value is returned. A
                        // NULL column comes back as DBNull, which formats as an empty string.
                        if (reader.Read())
                        {
                            result = $"{reader[queryKey]}";
                        }
                    }
                }
            }
            catch (MySql.Data.MySqlClient.MySqlException ex)
            {
                // Only MySqlException is wrapped here, with its message appended to the prefix;
                // other exceptions propagate unchanged.
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }

            return result;
        }

        [Obsolete]
        private string QueryTableBasedOnCityName(string tableName, string cityName, string queryKey)
        {
            // A two-step chain: the requested city, then 上海, with no separate default city.
            string result = QueryFromDatabase(tableName, cityName, queryKey);
            if (string.IsNullOrEmpty(result))
            {
                result = QueryFromDatabase(tableName, DEFAULT_CITYNAME, queryKey);
            }
            return result;
        }

        [Obsolete]
        private string QueryFromDatabase(string tableName, string cityName, string queryKey)
        {
            string result = string.Empty;

            try
            {
                // Opens and closes a new connection for each single lookup, whereas the
                // WithConnection path shares one connection.
                using (var connection = new MySql.Data.MySqlClient.MySqlConnection(ConnectionString))
                {
                    connection.Open();

                    string sql = "SELECT " + queryKey + " FROM " + tableName + " WHERE city_name = @cityName";
                    using (var command = new MySql.Data.MySqlClient.MySqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@cityName", cityName);

                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result = string.Format("{0}", reader[queryKey]);
                            }
                        }
                    }
                }
            }
            catch (MySql.Data.MySqlClient.MySqlException ex)
            {
                throw new InvalidOperationException("数据库错误：" + ex.Message);
            }

            return result;
        }
    }
}
