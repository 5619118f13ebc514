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

            Commit head = Commit.Deserialize(last.Serialize());
            Assert.Equal("新建项目", head.Content);
            Assert.Equal("方案生成", Commit.FindLastCommit(head).Content);
            Assert.True(new Commit("调整方案").Id > 2);
        }

        [Fact]
        public void UnitMovesWithItsTransformAndMirrorsInItsBuilding()
        {
            var points = new List<MyPoint> { new MyPoint(0, 0, 0), new MyPoint(10, 0, 0), new MyPoint(10, 12, 0), new MyPoint(0, 12, 0) };
            var unit = new MyUnit(points, new MyVector(5, 0, 0), 100, "A");
            var move = new MyTransform { m_00 = 1, m_11 = 1, m_22 = 1, m_33 = 1, m_03 = 100, m_13 = 50 };
            unit.UpdateTransform(move);
            Assert.Equal(unit.BaseUnitPoints.Select(p => p.X + 100), unit.RealUnitPoints.Select(p => p.X));
            Assert.Equal(unit.BaseUnitPoints.Select(p => p.Y + 50), unit.RealUnitPoints.Select(p => p.Y));

            unit.MirrorInBuilding();
            Assert.Equal(MutationTag.Mirror, unit.MutateTag);
            Assert.Equal(-5, unit.BuildingBaseOffsetVector.DeltaX);
            Assert.All(unit.RealUnitPoints, p => Assert.True(p.X <= 0));
        }
    }
}
