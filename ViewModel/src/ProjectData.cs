/*
 * Pairs a project name with an id, which is either the given one or a new GUID string when none is
 * passed.
 */
using System;

namespace ViewModel
{
    public class ProjectData
    {
        public string Name { get; set; }
        public string ProjectID { get; set; }

        public ProjectData(string name, string id = null)
        {
            Name = name;
            InitID(id);
        }

        /// <summary>
        /// Can be called again later; it replaces the id, and draws a new GUID when passed null.
        /// </summary>
        public void InitID(string id)
        {
            ProjectID = id ?? Guid.NewGuid().ToString();
        }
    }
}
