/*
 * Holds one process-wide manager, created on the first read of Instance, that tracks a current
 * position in a commit chain.
 */
using System;

namespace ViewModel.Commit
{
    public class CommitManager
    {
        public int CommitId { get; set; }
        public int ParentCommitId { get; set; }
        public Commit CurrentCommitNode { get; set; }

        private static readonly Lazy<CommitManager> instance = new Lazy<CommitManager>(() =>
        {
            return new CommitManager();
        });

        public static CommitManager Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private CommitManager()
        {
        }

        public void CommitBack()
        {
            // Steps to the parent; at the first entry the position becomes null, and calling this
            // while it is already null throws.
            CurrentCommitNode = CurrentCommitNode.ParentCommit;
        }
    }
}
