/*
 * Keeps static lists of building types and prototypes, plus a list subtype that renames a
 * prototype's Tag when the same Tag is already in that list. Calling Add on BuildingPrototypes
 * goes through that renaming, and ContainBuildingPrototype looks prototypes up by Tag alone. Reset
 * empties all four lists together.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace AutoPlanning
{
    public static class BuildingTypeManager
    {

        public static List<PreBuildingType> PreBuildingTypes = new List<PreBuildingType>();
        public static List<BuildingPrototype> ImportedPrototypes = new List<BuildingPrototype>();

        public static BuildingPrototypeList BuildingPrototypes = new BuildingPrototypeList();
        /// <summary>
        /// The field is typed List&lt;BuildingPrototype&gt;, so Add calls through it bind to
        /// List.Add and skip the Tag adjustment, even though the object is a BuildingPrototypeList.
        /// </summary>
        public static List<BuildingPrototype> CustomBuildingPrototypes = new BuildingPrototypeList();
        /// <summary>
        /// Matches on Tag only, so two different objects with the same Tag count as contained; an
        /// empty BuildingPrototypes gives false.
        /// </summary>
        public static bool ContainBuildingPrototype(BuildingPrototype prototype)
        {
            bool contain = false;
            foreach (var existingPrototype in BuildingPrototypes)
            {
                if (existingPrototype.Tag == prototype.Tag)
                {
                    contain= true;
                    break;
                }
            }
            return contain;
        }
       
        public static void Reset()
        {
            PreBuildingTypes.Clear();
            ImportedPrototypes.Clear();
            BuildingPrototypes.Clear();
            CustomBuildingPrototypes.Clear();
        }
    }
    public class BuildingPrototypeList : List<BuildingPrototype>
    {
        /// <summary>
        /// This hides List.Add rather than overriding it, so the renaming only runs when the call
        /// is made through a BuildingPrototypeList-typed reference; AddRange and Insert also bypass
        /// it.
        /// </summary>
        public new void Add(BuildingPrototype prototype)
        {
            AdjustTagIfNecessary(prototype);
            base.Add(prototype);
        }
        // Add a utility method to adjust the Tag Id
        public void AdjustTagIfNecessary(BuildingPrototype prototype, bool newId=true)
        {
            // Check if the Tag already exists
            if (this.Any(b => b.Tag == prototype.Tag))
            {
                // Find the first free trailing number
                int counter = 1;
                // Tries suffixes 1, 2, 3 and so on until one is free; for example, with "A" and
                // "A1" present, a new "A" becomes "A2".
                while (this.Any(b => b.Tag == prototype.Tag + counter.ToString()))
                {
                    counter++;
                }

                // Update the Tag with the new trailing number
                prototype.Tag += counter.ToString();
                // The ID is regenerated only when the Tag was actually renamed, and only if newId
                // is true.
                if(newId)prototype.NewID();
            }
        }
    }
}
