/*
 * Builds r-length combinations and permutations as lazily evaluated LINQ sequences and can turn
 * them into nested lists. Combinations and Permutations extend every shorter result by one value
 * it does not yet contain, while PermutationsNoneUnique chooses by position. In all three, r must
 * be at least 1, because smaller values never reach the base case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoPlanning
{
    class PermuAndCombin
    {
        //Combinations
        public static IEnumerable<IEnumerable<T>> Combinations<T>(IEnumerable<T> values, int r)
        {
            if (r == 1)
            {
                return values.Select(t => new T[] { t });
            }
            else
            {
                // Appends only values greater than the last one by the default comparer, so each
                // set appears once and in ascending order. For example, {1, 2, 3} with r = 2 gives
                // (1,2), (1,3), (2,3).
                return Combinations(values, r - 1).SelectMany(t => values.Where(v => !t.Contains(v) && Comparer<T>.Default.Compare(v, t.Last()) > 0), (t1, t2) => t1.Concat(new T[] { t2 }));
            }
        }


        //Permutations
        public static IEnumerable<IEnumerable<T>> Permutations<T>(IEnumerable<T> values, int r)
        {
            if (r == 1)
            {
                return values.Select(t => new T[] { t });
            }
            else
            {
                // Values are excluded by equality through Contains, so equal input values count as
                // one. For example, {1, 2, 3} with r = 2 yields 6 ordered pairs.
                return Permutations(values, r - 1).SelectMany(t => values.Where(o => !t.Contains(o)), (t1, t2) => t1.Concat(new T[] { t2 }));
            }
        }


        //PermutationsNoneUnique
        public static IEnumerable<IEnumerable<T>> PermutationsNoneUnique<T>(IEnumerable<T> values, int r)
        {
            if (r == 1)
            {
                foreach (var value in values)
                {
                    yield return new T[] { value };

                }
            }
            else
            {
                foreach (var (value, index) in values.Select((v, i) => (v, i)))
                {
                    // Removes only the chosen position, so equal values each stay a choice and
                    // equal permutations repeat (callers drop the repeats).
                    var remainingValues = values.Where((v, i) => i != index);
                    foreach (var permutation in PermutationsNoneUnique(remainingValues, r - 1))
                    {
                        yield return new T[] { value }.Concat(permutation);
                    }
                }
            }
        }

        /// <summary>
        /// 拆解为嵌套的IEnumerable是为了输出中间结果的IEnumerator变量，不然无法计算完Combinations/Permutations才能
        /// 因为两个函数变量没有执行，yield语句都还没执行所以没有结果
        /// ConvertToNestedList 就是转换回原本的类型（list）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="nestedEnumerable"></param>
        /// <returns></returns>
        //输出类型从IEnumerator转化为List
        public static List<List<T>> ConvertToNestedList<T>(IEnumerable<IEnumerable<T>> nestedEnumerable)
        {
            // Forces full evaluation of every inner sequence. For large r this can be the costly
            // step.
            return nestedEnumerable.Select(innerEnumerable => innerEnumerable.ToList()).ToList();
        }
    }
}
