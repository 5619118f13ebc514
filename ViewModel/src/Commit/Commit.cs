/*
 * Keeps text entries in a chain linked both ways through ParentCommit and ChildCommit, and turns a
 * chain into JSON and back. Ids come from one static counter shared by every instance. The
 * constructor that takes an explicit id moves that counter past it, so entries built later with
 * automatic ids do not repeat a loaded id. Serialize walks from an entry toward its ancestors.
 * Deserialize first builds every node in a dictionary keyed by id, then links them, and returns
 * the entry that has no parent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModel.Commit
{
    public class Commit
    {
        /// <summary>
        /// Next automatic id; every instance shares it, and only ResetID sets it back to 0.
        /// </summary>
        private static int nextID = 0;

        public int Id { get; set; }
        public string Content { get; set; }
        public Commit ParentCommit { get; set; }
        public Commit ChildCommit { get; set; }

        public Commit(string content)
        {
            Id = nextID++;
            Content = content;
        }

        public Commit(int id, string content)
        {
            Id = id;
            Content = content;
            // For example, loading ids 0, 3 and 7 in any order raises a lower counter to 8, so the
            // next automatic id is 8.
            nextID = Math.Max(nextID, id + 1);
        }

        public static Commit FindLastCommit(Commit head)
        {
            var current = head;
            // Follows child links until it reaches the entry with no child; head must not be null,
            // and a chain that links back on itself would never end.
            while (current.ChildCommit != null)
            {
                current = current.ChildCommit;
            }
            return current;
        }

        public static void ResetID()
        {
            nextID = 0;
        }

        /// <summary>
        /// Walks parent links starting from this commit, so the output holds this entry and its
        /// ancestors, newest first. This entry is written as the last one, with no child.
        /// </summary>
        public string Serialize()
        {
            var commits = new List<CommitDto>();
            var current = this;
            while (current != null)
            {
                commits.Add(new CommitDto
                {
                    Id = current.Id,
                    Content = current.Content,
                    ParentId = current.ParentCommit?.Id,
                    ChildId = current == this ? null : current.ChildCommit?.Id
                });
                current = current.ParentCommit;
            }
            return JsonConvert.SerializeObject(commits);
        }

        public static Commit Deserialize(string jsonString)
        {
            var commits = JsonConvert.DeserializeObject<List<CommitDto>>(jsonString);
            // ToDictionary throws if two entries share an id.
            var commitDictionary = commits.ToDictionary(c => c.Id, c => new Commit(c.Id, c.Content));

            // Every ParentId or ChildId written in the JSON belongs to an entry in the same list.
            foreach (var commitDto in commits)
            {
                if (commitDto.ParentId.HasValue)
                {
                    commitDictionary[commitDto.Id].ParentCommit = commitDictionary[commitDto.ParentId.Value];
                }

                if (commitDto.ChildId.HasValue)
                {
                    commitDictionary[commitDto.Id].ChildCommit = commitDictionary[commitDto.ChildId.Value];
                }
            }

            // Returns the oldest entry, the one without a parent, or null when the list is empty.
            return commitDictionary.Values.FirstOrDefault(c => c.ParentCommit == null);
        }

        public override string ToString()
        {
            return $"{Id},{Content}";
        }
    }

    public class CommitDto
    {
        public int Id { get; set; }
        public string Content { get; set; }
        public int? ParentId { get; set; }
        public int? ChildId { get; set; }
    }
}
