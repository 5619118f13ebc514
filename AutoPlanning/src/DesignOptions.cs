/*
 * Static store for the current calculation solutions and generated design options. Reset first
 * releases the display objects of each option and of its child generations, then empties the
 * lists. PreCalSolutions is left as it is.
 */
using AutoPlanning.Manager;
using System.Collections.Generic;

namespace AutoPlanning
{
    public static class DesignOptions
    {
        public static List<PreCalSolution> PreCalSolutions { get;  set; } = new List<PreCalSolution>();
        public static List<CalSolution> CalSolutions { get; set; } = new List<CalSolution>();
        public static List<CompositionSolution> CompositionSolutions { get; set; } = new List<CompositionSolution>();

        public static List<MyGeneration> Options { get; set; } = new List<MyGeneration>();

        public static void Reset()
        {
            CalSolutions.Clear();
            CompositionSolutions.Clear();
            foreach (MyGeneration option in Options)
            {
                option.ClearDisplayObject();
                foreach (MyGeneration childGen in option.ChildGeneration)
                {
                    // The null-conditional skips empty child slots, but each top-level option is
                    // dereferenced directly.
                    childGen?.ClearDisplayObject();
                }
            }
            Options.Clear();
        }
    }
}
