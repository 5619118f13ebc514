/*
 * Turns a map of building tags to required counts into a few ways of covering those counts with
 * dual compositions (two tags joined by '-') and single tags, then builds CompositionSolution
 * objects from them. The constructor runs everything in order. It collects duals from connectable
 * connectors whose two tags both have a positive count. It runs Calculate to test subsets of duals
 * and tags for an exact match of the counts, and FilterResult keeps up to three results in
 * Results. OutputCompositionSolution is meant to be called afterwards, because it maps dual tags
 * back through the DualList filled by that same constructor run.
 */
using System;
using System.Linq;
using ViewModel;
using AutoPlanning.Manager;
using System.Collections.Generic;

namespace AutoPlanning
{
    public class DualSolutionCalculator
    {
        /// <summary>
        /// Counts finished results across every FindCombinations call on this instance and is never
        /// reset, so once it reaches maxResults later calls add nothing.
        /// </summary>
        private int foundResults;
        /// <summary>
        /// Each entry maps a dual tag such as "A-B" or a single tag such as "A" to the number of
        /// times it is used.
        /// </summary>
        public List<Dictionary<string, int>> Results { get; set; }
        /// <summary>
        /// Holds the DualTag of each entry in DualList, in the same order; both lists are filled by
        /// GetCalculatedCombinations.
        /// </summary>
        public List<string> Combinations { get; set; }
        public List<DualComposition> DualList { get; set; }
        private Dictionary<string, int> InitialCounts { get; set; }
        /// <summary>
        /// Memo for FindCombinations, keyed only by the remaining counts in tag-name order: for
        /// example, {B:1, A:3} gives "3,1".
        /// </summary>
        private Dictionary<string, List<Dictionary<string, int>>> cache = new Dictionary<string, List<Dictionary<string, int>>>();

        private int maxResults = 200;

        public DualSolutionCalculator(Dictionary<string, int> counts)
        {
            Results = new List<Dictionary<string, int>>();
            InitialCounts = counts;

            // This must run before Calculate, since it fills the Combinations list that is copied
            // on the next line.
            GetCalculatedCombinations();
            List<string> combinations = new List<string>(Combinations);
            var results= Calculate(InitialCounts, combinations);

            if (results.Count > 0)
            {
                FilterResult(results);
 
            }
        }
        /// <summary>
        /// Depth-first backtracking: for each tag with a remaining count, largest first, it
        /// consumes as much as possible through every dual containing that tag, then separately
        /// tries using one unit of the tag alone. counts and currentCombination are changed in
        /// place and restored after each recursive call, so both are unchanged when the call
        /// returns.
        /// </summary>
        private List<Dictionary<string, int>> FindCombinations(Dictionary<string, int> counts, List<string> combinations, Dictionary<string, int> currentCombination)
        {
            string cacheKey = string.Join(",", counts.OrderBy(c => c.Key).Select(c => c.Value));
            if (cache.ContainsKey(cacheKey))
            {
                return cache[cacheKey];
            }

            var results = new List<Dictionary<string, int>>();
            // Stops branching once the instance-wide cap of finished results is reached.
            if (foundResults >= maxResults)
            {
                return results;
            }

            // Every count is used up, so this is a complete result; it is copied because
            // currentCombination keeps changing as the search backtracks.
            if (counts.Values.All(c => c == 0))
            {
                results.Add(new Dictionary<string, int>(currentCombination));
                foundResults++;
                return results;
            }

            // The matching entries are snapshotted before the loop body starts changing values in
            // counts.
            foreach (var item in counts.Where(c => c.Value > 0).OrderByDescending(c => c.Value).ToList())
            {
                // The match is by substring, so a tag that is part of a longer tag also selects
                // duals of the longer one.
                var combinable = combinations.Where(c => c.Contains(item.Key)).ToList();
                foreach (var combination in combinable)
                {
                    // The code expects "X-Y" tags here and reads both halves.
                    var parts = combination.Split('-');
                    if (counts.ContainsKey(parts[0]) && counts.ContainsKey(parts[1]))
                    {
                        
                        if (parts[0] == parts[1]) // If the combination is the same item twice
                        {
                            if (counts[parts[0]] > 1) // If there are at least 2 items left
                            {
                                // Uses as many pairs as fit: for example, a count of 5 gives 2
                                // pairs, which leaves 1.
                                int numCombine = counts[parts[0]] / 2;
                                counts[parts[0]] -= 2 * numCombine;
                                if (!currentCombination.ContainsKey(combination))
                                {
                                    currentCombination[combination] = 0;
                                }
                                currentCombination[combination] += numCombine;
                                results.AddRange(FindCombinations(counts, combinations, currentCombination));
                                // backtrack
                                counts[parts[0]] += 2 * numCombine;
                                currentCombination[combination] -= numCombine;
                                if (currentCombination[combination] == 0)
                                {
                                    currentCombination.Remove(combination);
                                }
                            }
                        }
                        else // If the combination is between two different items
                        {
                            if (counts[parts[0]] > 0 && counts[parts[1]] > 0) // If there is at least 1 of each item left
                            {
                                // Uses as many as the smaller side allows: for example, A:3 and
                                // B:5 combine 3 times, which leaves A:0 and B:2.
                                int numCombine = Math.Min(counts[parts[0]], counts[parts[1]]);
                                counts[parts[0]] -= numCombine;
                                counts[parts[1]] -= numCombine;
                                if (!currentCombination.ContainsKey(combination))
                                {
                                    currentCombination[combination] = 0;
                                }
                                currentCombination[combination] += numCombine;
                                results.AddRange(FindCombinations(counts, combinations, currentCombination));
                                // backtrack
                                counts[parts[0]] += numCombine;
                                counts[parts[1]] += numCombine;
                                currentCombination[combination] -= numCombine;
                                if (currentCombination[combination] == 0)
                                {
                                    currentCombination.Remove(combination);
                                }
                            }
                        }
                    }
                }
                // Single-tag branch, tried after every dual for this tag has been explored.
                if (counts[item.Key] > 0)
                {
                    counts[item.Key]--;
                    if (!currentCombination.ContainsKey(item.Key))
                    {
                        currentCombination[item.Key] = 0;
                    }
                    currentCombination[item.Key]++;
                    results.AddRange(FindCombinations(counts, combinations, currentCombination));
                    // backtrack
                    counts[item.Key]++;
                    currentCombination[item.Key]--;
                    if (currentCombination[item.Key] == 0)
                    {
                        currentCombination.Remove(item.Key);
                    }
                }
            }
 
            // Results are stored for this remaining-count state, so reaching the same counts again
            // returns this list directly.
            cache[cacheKey] = results;
            return results;
        }




        /// <summary>
        /// Deduplicates up to the first 3000 results by a content signature and stops once 21
        /// unique ones are collected. It then orders them by fewest distinct entries and appends
        /// the first two to Results.
        /// </summary>
        private void ResultFilter(List<Dictionary<string, int>> results)
        {
            HashSet<string> uniqueKeys = new HashSet<string>();
            int count = 0;

            List<Dictionary<string, int>> FinalFilter = new List<Dictionary<string, int>>();


            for (int i = 0; i < Math.Min(results.Count, 3000); i++) // Limiting it to 3000 to reduce computation
            {
                if (count > 20)
                {
                    break;
                }
          

                List<string> keys = new List<string>();
                // Create a list of strings representing the dictionary's entries
                foreach (var item in results[i])
                {
                    // Entries become "tag:count" strings that are sorted before joining, so
                    // {A-B:2, C:1} and {C:1, A-B:2} produce the same signature.
                    keys.Add(string.Format("{0}:{1}", item.Key, item.Value));
                }
                // Sort the keys
                keys.Sort();
                // Join the sorted keys into a single string and check if it's unique

                string key = string.Join(",", keys);

                if (uniqueKeys.Add(key))
                {
                    count++;
                    Dictionary<string, int> result = new Dictionary<string, int>();

                    foreach (var item in results[i])
                    {
                        result.Add(item.Key, item.Value);
                    }
                    FinalFilter.Add(result);
                }

            }

            // OrderBy is stable, so results with the same number of entries keep their original
            // order.
            FinalFilter = FinalFilter.OrderBy(dict => dict.Keys.Count).ToList();


            for (int i = 0; i < 2; i++)
            {
                Results.Add(FinalFilter[i]);
            }
            if (Results.Count < 1)
            {
                throw new InvalidOperationException("No efficient dual solution found");
            }

        }
        /// <summary>
        /// Keeps results with fewer than three entries per tag, sorts them by total usage, and
        /// copies up to three into Results.
        /// </summary>
        private void FilterResult(List<Dictionary<string, int>> results)
        {
            // InitialCounts no longer holds zero-count tags here, because Calculate removed them
            // from this same dictionary. For example, two remaining tags allow results with at
            // most 5 entries.
            int leftOver = InitialCounts.Count;
            var list = new List<Dictionary<string, int>>();
            foreach (var result in results)
            {
                if (result.Count < leftOver * 3)
                {
                    list.Add(result);
                }
            }
                // The largest sum of usage counts comes first. OrderByDescending is stable, so
                // ties keep Calculate's order, which runs from smallest subset size upward.
                list = list.OrderByDescending(dict => dict.Values.Sum()).ToList();
            var numberOfResult = 3;
            for (int i = 0; i < Math.Min(numberOfResult, list.Count); i++)
            {
                Results.Add(list[i]);
            }
        }
        /// <summary>
        /// Each result becomes one CompositionSolution, with one inner template list per key
        /// holding as many BuildingTemplates as that key's count. Solutions are appended to the
        /// shared DesignOptions.CompositionSolutions, so each call adds another full set.
        /// </summary>
        public void OutputCompositionSolution()
        {

            foreach (var result in Results)
            {
                var compostionSolution = new CompositionSolution();

                foreach (var combinations in result.Keys)
                {
                    var compostionList = combinations.Split('-');
                    // A key containing '-' is a dual tag; only the first DualList entry with that
                    // tag is used, and a key with no match adds nothing.
                    if (compostionList.Length > 1)
                    {
                        foreach (var dual in DualList)
                        {
                            if (dual.DualTag == combinations)
                            {
                                List<BuildingTemplate> buildingTemplatesTogether = new List<BuildingTemplate>();
                                // A count of 3 yields three separate templates built from the same
                                // dual.
                                for (int i = 0; i < result[combinations]; i++)
                                {
                                    BuildingTemplate buildingTemplate = new BuildingTemplate(dual);
                                    buildingTemplatesTogether.Add(buildingTemplate);
                                }

                                compostionSolution.TemplateList.Add(buildingTemplatesTogether);
                                break;
                            }
                        }

                    }
                    // A single tag is matched against every building prototype, and each prototype
                    // with that Tag adds its own group because the loop does not stop at the first
                    // match.
                    if (compostionList.Length == 1)
                    {
                        foreach (var prototype in BuildingTypeManager.BuildingPrototypes)
                        {
                            if (prototype.Tag == combinations)
                            {
                                List<BuildingTemplate> buildingTemplatesTogether = new List<BuildingTemplate>();
                                for (int i = 0; i < result[combinations]; i++)
                                {
                                    BuildingTemplate buildingTemplate = new BuildingTemplate(prototype);
                                    buildingTemplatesTogether.Add(buildingTemplate);
                                }
                                compostionSolution.TemplateList.Add(buildingTemplatesTogether);
                            }
                        }
                    }
                    if (compostionList.Length < 1)
                    {
                        throw new InvalidOperationException("Composition Dictionary Exception");
                    }
                }
                DesignOptions.CompositionSolutions.Add(compostionSolution);
            }


        }

        /// <summary>
        /// Rebuilds Combinations and DualList from scratch. A dual that appears under several
        /// connectable connectors is added once per appearance.
        /// </summary>
        private void GetCalculatedCombinations()
        {
            Combinations = new List<string>();
            DualList = new List<DualComposition>();
            foreach (MainViewModel.Connector connector in MainViewModel.Instance.ConnectorList)
            {
                if (connector.IsConnectable == true)
                {
                    foreach (DualComposition dualComposition in connector.DualCompositionList)
                    {
                        if (DualIsSufficient(dualComposition))
                        {
                            Combinations.Add(dualComposition.DualTag);
                            DualList.Add(dualComposition);
                        }

                    }
                }


            }
        }

        /// <summary>
        /// Removes zero counts, builds a candidate list of unique duals followed by single tags,
        /// and, for each subset size k from 2 to the tag count + 1, tries k-item subsets with
        /// FindSolution. Sizes run in parallel, and each stops after its own result quota. If
        /// nothing matches, the counts dictionary itself is returned as the only result.
        /// </summary>
        public List<Dictionary<string, int>> Calculate(Dictionary<string, int> initialCounts, List<string> combinations)
        {
            // Zero-count tags are removed from the passed dictionary itself. If one stayed,
            // FindSolution would reject every subset: the tag would be missing from the totals, or
            // any item covering it has a count of at least 1, so its total could never be 0.
            List<string> keysToRemove = new List<string>();
            foreach (var keyValuePair in initialCounts)
            {
                if (keyValuePair.Value == 0)
                {
                    keysToRemove.Add(keyValuePair.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                initialCounts.Remove(key);
            }


            List<KeyValuePair<string, int>> sortedCounts = initialCounts.OrderByDescending(item => item.Value).ToList();

            // false sorts before true, so duals with two different tags come before same-tag duals
            // such as "A-A".
            combinations = combinations.OrderBy(s => s.Split('-').Distinct().Count() == 1).ToList();
            combinations = GetUniqueCombo(combinations);
            // Single tags are appended after the duals, largest count first, so a subset can mix
            // duals with lone tags.
            foreach (var kv in sortedCounts)
            {
                combinations.Add(kv.Key);
            }
            // Every count may have been zero, leaving the dictionary empty.
            var maxValue = initialCounts.Values.DefaultIfEmpty(0).Max();
            // k takes the values 2 through tag count + 1: for example, 3 tags give k = 2, 3, 4,
            // which fill slots 0 to 2.
            var start = initialCounts.Keys.Count + 2;

            var solutionList = new List<Dictionary<string, int>>[start - 2];

            // Each k writes only its own slot, and the later flattening reads slots in order, so
            // results are grouped by ascending k whatever the thread timing.
            System.Threading.Tasks.Parallel.For(2, start, k =>
            {
                solutionList[k - 2] = new List<Dictionary<string, int>>();
                // Smaller subsets may keep more results: with 3 tags, k = 2 keeps 4, k = 3 keeps 3
                // and k = 4 keeps 2.
                int resultNum = System.Math.Max(2, initialCounts.Keys.Count + 3 - k);
                if (solutionList[k - 2].Count >= resultNum)
                {
                    return;
                }
                var foundCombinations = new Dictionary<int, List<string>>();
                // Enumerates every k-item subset of the candidates, which is C(m, k) strings for m
                // candidates.
                SelectCombinations(combinations, k, 0, new List<string>(), foundCombinations);

                foreach (var combsKey in foundCombinations)
                {
                    if (solutionList[k - 2].Count >= resultNum)
                    {
                        break;
                    }

                    foreach (var comb in combsKey.Value)
                    {
                        // Subsets were joined with "++++", so splitting assumes no tag contains
                        // that sequence.
                        var combination = comb.Split(new string[] { "++++" }, StringSplitOptions.None);
                        // Cheap coverage check that avoids the exhaustive FindSolution search for
                        // subsets that leave some tag uncovered.
                        if (IsSufficient(initialCounts, combination))
                        {
                            var result = FindSolution(initialCounts, combination);
                            if (result != null)
                            {
                                solutionList[k - 2].Add(result);
                                if (solutionList[k - 2].Count >= resultNum)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            });

            var solution_new = solutionList.SelectMany(x => x).ToList();
            // Fallback: the counts themselves read as single-tag usage, so {A:3, B:1} means A used
            // 3 times alone and B once.
            if (solution_new.Count == 0)
            {
                solution_new.Add(initialCounts);
            }

            return solution_new;
        }

        /// <summary>
        /// Returns true only when the dual's left and right tags both have a positive count in
        /// InitialCounts.
        /// </summary>
        private bool DualIsSufficient(DualComposition dualComposition)
        {
            var isSufficient = false;
            var L = false;
            var R = false;
            foreach (string key in InitialCounts.Keys)
            {
                if (key == dualComposition.LeftBuildingTag)
                {
                    if (InitialCounts[key] > 0)
                    {
                        L = true;
                        break;
                    }
                }
            }
            foreach (string key in InitialCounts.Keys)
            {
                if (key == dualComposition.RightBuildingTag)
                {
                    if (InitialCounts[key] > 0)
                    {
                        R = true;
                        break;
                    }
                }
            }
            if (L && R)
            {
                isSufficient = true;
            }


            return isSufficient;
        }

        /// <summary>
        /// Requires every tag to appear in some item by substring, so "A" counts as covered by
        /// "AB-C".
        /// </summary>
        private bool IsSufficient(Dictionary<string, int> initialCounts, string[] combinations)
        {
            foreach (var key in initialCounts.Keys)
            {
                bool found = false;
                foreach (var combination in combinations)
                {
                    if (combination.Contains(key))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recursively builds k-item subsets in index order, joins each with "++++", and files it
        /// under the subset size, which always equals the top-level k. The bound i &lt;= Count - k
        /// leaves enough later items for the remaining picks; for example, 4 items and k = 2 give 6
        /// subsets. currentCombinations is shared and restored after each pick.
        /// </summary>
        public void SelectCombinations(List<string> initialCombinations, int k, int start, List<string> currentCombinations, Dictionary<int, List<string>> foundCombinations)
        {
            if (k == 0)
            {
                var s = string.Join("++++", currentCombinations);
                if (!foundCombinations.ContainsKey(currentCombinations.Count))
                {
                    foundCombinations[currentCombinations.Count] = new List<string>();
                }
                foundCombinations[currentCombinations.Count].Add(s);


            }
            else
            {
                for (int i = start; i <= initialCombinations.Count - k; i++)
                {

                    currentCombinations.Add(initialCombinations[i]);
                    SelectCombinations(initialCombinations, k - 1, i + 1, currentCombinations, foundCombinations);
                    currentCombinations.RemoveAt(currentCombinations.Count - 1);
                }

            }

        }
        /// <summary>
        /// Odometer search over counts 0 to maxValue for each item. It succeeds when the per-tag
        /// totals equal initialCounts exactly and each item is used at least once, and it returns
        /// null after trying all (maxValue+1)^k states. For example, with {A:3, B:1} and items
        /// ["A-B", "A"], it returns A-B:1 and A:2.
        /// </summary>
        public Dictionary<string, int> FindSolution(Dictionary<string, int> initialCounts, string[] combinations)
        {

            Dictionary<string, int> currentCombination = new Dictionary<string, int>();

            var maxValue = initialCounts.Values.Max();
            foreach (var combination in combinations)
            {
                currentCombination[combination] = 0;
            }

            while (true)
            {
                // Check if the current combination solves the problem
                Dictionary<string, int> totalCounts = new Dictionary<string, int>();
                // A dual adds its count to each side, so "A-A" with a count of 2 adds 4 to A.
                foreach (var comb in combinations)
                {
                    var compostionList = comb.Split('-');
                    foreach (var building in compostionList)
                    {
                        if (!totalCounts.ContainsKey(building))
                        {
                            totalCounts[building] = 0;
                        }
                        totalCounts[building] += currentCombination[comb];

                    }
                }

                bool solved = true;

                foreach (var kvp in initialCounts)
                {
                    if (!totalCounts.ContainsKey(kvp.Key) || totalCounts[kvp.Key] != kvp.Value)
                    {
                        solved = false;
                        break;
                    }

                }

                if (solved)
                {

                    foreach (var current in currentCombination.Values)
                    {
                        if (current == 0)
                        {
                            solved = false;
                            break;
                        }
                    }
                }

                if (solved)
                {

                    return currentCombination;
                }


                bool find = true;

                // The first item advances fastest. When an item passes maxValue it resets to 0 and
                // carries into the next one, and a carry out of the last item means every state
                // has been tried.
                foreach (var combination in combinations)
                {

                    currentCombination[combination]++;
                    if (currentCombination[combination] <= maxValue)
                    {
                        find = false;
                        break;
                    }
                    currentCombination[combination] = 0;


                }

                if (find)
                {
                    break;
                }

            }



            return null;
        }

        /// <summary>
        /// Keeps the first orientation of each two-part tag and drops its reverse and exact
        /// repeats: for example, ["A-B", "B-A", "A-C"] becomes ["A-B", "A-C"]. Same-tag duals
        /// repeat their own reverse, so repeats of those are dropped too.
        /// </summary>
        private List<string> GetUniqueCombo(List<string> combinations)
        {
            // Do dual connection
            HashSet<string> combinationSet = new HashSet<string>();
            List<string> uniqueList = new List<string>();
            foreach (var combination in combinations)
            {
                var compostionList = combination.Split('-');
                if (compostionList.Length == 2)
                {
                    var reversed = compostionList[1] + "-" + compostionList[0];

                    if (!combinationSet.Contains(reversed) && !combinationSet.Contains(combination))
                    {
                        uniqueList.Add(combination);
                        combinationSet.Add(combination);
                    }
                }
                else
                {
                    uniqueList.Add(combination);
                }
            }
            return uniqueList;
        }
    }
}
