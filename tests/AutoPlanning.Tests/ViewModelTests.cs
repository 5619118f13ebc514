/*
 * Checks view-model types in memory: the commit chain's text round trip, a unit's transform,
 * mirroring and planes, the project list's filtering, and matching of unit shapes. Commits are
 * linked both ways by hand before serialising, and the chain that comes back is walked from its
 * head with FindLastCommit. The project-list test replaces the whole collection and then adds to
 * it, so the filtered list must follow both changes.
 */
using System.Collections.Generic;
using System.Linq;
using MyToolkit;
using ViewModel;
using ViewModel.Commit;
using Xunit;

namespace AutoPlanning.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void CommitChainReadsBackAndNewCommitsGoOnAfterIt()
        {
            var root = new Commit(0, "新建项目");
            var child = new Commit(1, "编辑楼型 + 配比测算") { ParentCommit = root };
            root.ChildCommit = child;
            var last = new Commit(2, "方案生成") { ParentCommit = child };
            child.ChildCommit = last;

            // Serialising the last commit is expected to write the whole chain, and Deserialize to
            // return its root, not the commit it was called on.
            Commit head = Commit.Deserialize(last.Serialize());
            Assert.Equal("新建项目", head.Content);
            Assert.Equal("方案生成", Commit.FindLastCommit(head).Content);
            // A new commit's id is expected to be above the largest seen so far, here 2.
            Assert.True(new Commit("调整方案").Id > 2);

            // Saved after stepping back once: the chain ends at the current commit.
            head = Commit.Deserialize(child.Serialize());
            Assert.Equal("编辑楼型 + 配比测算", Commit.FindLastCommit(head).Content);
        }

        [Fact]
        public void UnitMovesWithItsTransformAndMirrorsInItsBuilding()
        {
            var points = new List<MyPoint> { new MyPoint(0, 0, 0), new MyPoint(10, 0, 0), new MyPoint(10, 12, 0), new MyPoint(0, 12, 0) };
            var unit = new MyUnit(points, new MyVector(5, 0, 0), 100, "A");
            // The translation sits in the last column, so this moves the unit by (100, 50, 0).
            var move = new MyTransform { m_00 = 1, m_11 = 1, m_22 = 1, m_33 = 1, m_03 = 100, m_13 = 50 };
            unit.UpdateTransform(move);
            Assert.Equal(unit.BaseUnitPoints.Select(p => p.X + 100), unit.RealUnitPoints.Select(p => p.X));
            Assert.Equal(unit.BaseUnitPoints.Select(p => p.Y + 50), unit.RealUnitPoints.Select(p => p.Y));

            unit.MirrorInBuilding();
            Assert.Equal(MutationTag.Mirror, unit.MutateTag);
            // Mirroring negates the offset's X, from 5 to -5, and flips the points to X ≤ 0.
            Assert.Equal(-5, unit.BuildingBaseOffsetVector.DeltaX);
            Assert.All(unit.RealUnitPoints, p => Assert.True(p.X <= 0));

            // Setting the unit plane where it stands keeps it there when the building plane is set again.
            var turned = new MyPlane(new MyPoint(0, 0, 0), new MyVector(0, 1, 0), new MyVector(-1, 0, 0), new MyVector(0, 0, 1));
            unit.SetBaseBuildingPlane(turned);
            // Setting the unit plane to its current value and then the building plane again must
            // not move the unit twice. The expected origin (0, -5) is the offset (-5, 0) turned by
            // a plane whose X axis is world Y.
            unit.SetUnitPlane(unit.UnitPlane);
            unit.SetBaseBuildingPlane(turned);
            Assert.Equal(0, unit.UnitPlane.Origin.X, 9);
            Assert.Equal(-5, unit.UnitPlane.Origin.Y, 9);

            // A unit turned on its own plane keeps its axes when mirrored.
#pragma warning disable CS0612
            var turnedUnit = new MyUnit(4, 6, turned, "B", "");
#pragma warning restore CS0612
            turnedUnit.SelfMirrorByYAxis();
            // The plane's X axis starts as (0,1,0) and is expected to stay so after the mirror.
            Assert.Equal(1, turnedUnit.UnitPlane.XAxis.DeltaY, 9);
        }

        [Fact]
        public void ProjectListFollowsANewCollection()
        {
            var projects = new ProjectViewModel(null, null);
            projects.ProjectDataList = new System.Collections.ObjectModel.ObservableCollection<ProjectData> { new ProjectData("一期") };
            Assert.Single(projects.FilteredProjectDataList);
            projects.ProjectDataList.Add(new ProjectData("二期"));
            Assert.Equal(2, projects.FilteredProjectDataList.Count);
        }

        [Fact]
        public void UnitsOfOneShapeMatchDespiteRoundingNoise()
        {
            var points = new List<MyPoint> { new MyPoint(0, 0, 0), new MyPoint(10, 0, 0), new MyPoint(10, 12, 0), new MyPoint(0, 12, 0), new MyPoint(0, 0, 0) };
            var noisy = new List<MyPoint> { new MyPoint(1e-9, 0, 0), new MyPoint(10, 0, 0), new MyPoint(10, 12, 0), new MyPoint(-1e-9, 12, 0), new MyPoint(1e-9, 0, 0) };
            var unit = new MyUnit(points, new MyVector(0, 0, 0), 100, "A");
            // Points that differ by 1e-9 in X count as the same shape. Doubling X gives a 20 by 12
            // outline that does not match.
            Assert.True(unit.CompareUnitWithSameTag(new MyUnit(noisy, new MyVector(0, 0, 0), 100, "A")));
            Assert.False(unit.CompareUnitWithSameTag(new MyUnit(points.Select(p => new MyPoint(p.X * 2, p.Y, 0)).ToList(), new MyVector(0, 0, 0), 100, "A")));
        }
    }
}
