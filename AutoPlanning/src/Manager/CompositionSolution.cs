/*
 * Holds building templates as a list of groups and summarizes each group.
 */
using System.Collections.Generic;

namespace AutoPlanning.Manager
{
    public class CompositionSolution
    {
        public List<List<BuildingTemplate>> TemplateList { get; set; }

        public CompositionSolution()
        {
            TemplateList = new List<List<BuildingTemplate>>();
        }

        public override string ToString()
        {
            string s = "";
            foreach (var bt in TemplateList)
            {
                // Each group must be non-empty because bt[0] is read; two groups of 3 and 2 give
                // "A:3;B:2;".
                s += string.Format("{0}:{1};", bt[0], bt.Count);
            }

            return s;
        }
    }

}
