/*
 * Holds the current project's id, name and a list of names already used; each constructor call
 * installs itself as the static Instance and starts with an empty UsedNames list.
 */
using System.Collections.Generic;

namespace ViewModel
{
    public class CurrentProjectInfo
    {
        private string projectId;

        public string ProjectId
        {
            get { return projectId; }
            set { projectId = value; }
        }

        public string Name { get; set; }

        public List<string> UsedNames { get; set; }

        public static CurrentProjectInfo Instance { get; private set; }

        public CurrentProjectInfo()
        {
            Instance = this;
            UsedNames = new List<string>();
        }
    }
}
