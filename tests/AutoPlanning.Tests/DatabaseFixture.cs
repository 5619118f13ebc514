using System;
using System.Reflection;
using System.Runtime.Serialization;
using AutoPlanning.Manager;
using ViewModel;
using Xunit;

namespace AutoPlanning.Tests
{
    /// <summary>
    /// The local MariaDB that .ci/services starts (db-server.example points at this machine), and
    /// the city the managers read, set as the window would set it: the window itself cannot load
    /// here (MainViewModel holds WPF types), so LocationManager gets the city directly.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            Server.Instance.DatabaseName = Environment.GetEnvironmentVariable("DB_NAME") ?? "autoplanning";
            Server.Instance.DatabasePort = uint.Parse(Environment.GetEnvironmentVariable("DB_PORT") ?? "3306");
            Server.Instance.DatabaseUserId = Environment.GetEnvironmentVariable("DB_USER") ?? "planner";
            Server.Instance.DatabasePassword = Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "planner";
        }

        public static void SetLocation(string province, string city)
        {
            var location = (LocationManager)FormatterServices.GetUninitializedObject(typeof(LocationManager));
            location.Province = province;
            location.City = city;
            typeof(LocationManager).GetField("_lazyInstance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Lazy<LocationManager>(() => location));
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
