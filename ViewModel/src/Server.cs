/*
 * Keeps one process-wide holder of database connection settings, filled through setters after
 * creation. Alongside it are constants for the server host, a download endpoint name, and separate
 * preview-image folders for debug and release.
 */
using System;

namespace ViewModel
{
    public class Server
    {
        public const string SERVER_ADDRESS = "planning-server.example";
        public const string FILE_DOWNLOAD_PORT = "download_template_file";
        public const string DEBUG_BUILDING_PREVIEW_ADDRESS = "/home/www/AutoSitePlan/Database/测试/楼型预览图";
        public const string RELEASE_BUILDING_PREVIEW_ADDRESS = "/home/www/AutoSitePlan/Database/生产/楼型预览图";

        public string DatabaseName { get; set; }
        public uint DatabasePort { get; set; }
        public string DatabaseUserId { get; set; }
        public string DatabasePassword { get; set; }

        /// <summary>
        /// Lazy with default settings builds the instance only once, even if several threads read
        /// Instance for the first time together.
        /// </summary>
        private static readonly Lazy<Server> instance = new Lazy<Server>(() =>
        {
            return new Server();
        });

        public static Server Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private Server()
        {
        }
    }
}
