/*
 * Loads province and city coordinate records from a JSON file embedded in the assembly and looks
 * up one city's latitude and longitude. GetLocation drives the flow. It deserializes the whole
 * resource on every call, then uses GetCity to find a record matching both names exactly. It
 * parses that record's stored strings as numbers. When loading or lookup fails, it keeps fixed
 * default coordinates and shows a message box instead of throwing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace MyToolkit
{
    public class CityData
    {
        public string Province { get; set; }
        public string City { get; set; }
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class Root
    {
        public List<CityData> Data { get; set; }
    }

    public class DataProcess
    {
        public static Root DeserializeJsonFile()
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The manifest name must match the embedded file's resource name. Newtonsoft maps the
            // JSON keys onto Root.Data and the CityData properties by name.
            using (Stream stream = assembly.GetManifestResourceStream("MyToolkit.UpdatedCity.json"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string result = reader.ReadToEnd();
                    Root root = JsonConvert.DeserializeObject<Root>(result);
                    return root;
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first record whose Province and City both equal the
        /// arguments, using ordinal case-sensitive string equality. Returns null when nothing
        /// matches.
        /// </summary>
        public static CityData GetCity(Root root, string province, string city)
        {
            foreach (CityData cityData in root.Data)
            {
                if (cityData.Province == province && cityData.City == city)
                {
                    return cityData;
                }
            }
            return null;
        }

        public static void GetLocation(string province, string city, out double latitude, out double longitude)
        {
            Root root = DeserializeJsonFile();
            // The defaults are assigned before any check because out parameters must be set on
            // every path, including the two early returns below.
            latitude = 31.14;
            longitude = 121.29;
            if (root != null)
            {
                CityData cityData = GetCity(root, province, city);
                if (cityData != null)
                {
                    // Invariant culture makes a dot the decimal separator whatever the machine's
                    // regional settings are. A string that is not a number throws FormatException
                    // here.
                    latitude = double.Parse(cityData.Latitude, CultureInfo.InvariantCulture);
                    longitude = double.Parse(cityData.Longitude, CultureInfo.InvariantCulture);
                }
                else
                {
                    MessageBox.Show("未找到对应城市信息");
                    return;
                }
            }
            else
            {
                MessageBox.Show("数据库资源加载未成功");
                return;
            }
        }

    }
}
