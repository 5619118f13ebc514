/*
 * Round-trips projects, commits, profiles, bounds and units through Uploader and Reader on the
 * local MariaDB. Each test uses a random user id or fresh GUIDs, so rows from earlier runs are
 * unlikely to change what it reads. Reader methods fill shared objects such as
 * CurrentProjectInfo.Instance and CommitManager.Instance instead of returning values. The tests
 * therefore read those objects after each call, and they reset CurrentCommitNode first so a
 * left-over node cannot pass. The prototype test opens one connection and hands it to every upload
 * and parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoPlanning.Database;
using MyToolkit;
using MySql.Data.MySqlClient;
using ViewModel;
using ViewModel.Commit;
using ViewModel.UserInfo;
using Xunit;

namespace AutoPlanning.Tests
{
    /// <summary>
    /// What Uploader writes to the database and Reader reads back, on the local MariaDB.
    /// </summary>
    [Collection("Database")]
    public class StorageTests
    {
        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Only instance members are looked up here, unlike the Call in ServiceTests, which
                // also takes static members through a Type target.
                return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        [Fact]
        public void ProjectAndItsFirstCommitReadBackUntilDeleted()
        {
            // The random user id keeps the used-name list to this run's project, which is why
            // exactly one name is expected.
            new LoginInfo { UserId = new Random().Next(1000, 100000) };
            new CurrentProjectInfo();
            string projectId = Guid.NewGuid().ToString();
            new Uploader().SyncNewProject("小区规划", projectId);

            var reader = new Reader();
            reader.GetUsedProjectNames();
            Assert.Equal(new List<string> { "小区规划" }, CurrentProjectInfo.Instance.UsedNames);
            // Cleared so the assert below can pass only if ReadCommitHistory sets a node.
            CommitManager.Instance.CurrentCommitNode = null;
            reader.ReadCommitHistory();
            Assert.Equal("新建项目", CommitManager.Instance.CurrentCommitNode.Content);

            // After the soft delete the project no longer counts as a used name.
            new Uploader().SoftDeleteUserProject(projectId);
            reader.GetUsedProjectNames();
            Assert.Empty(CurrentProjectInfo.Instance.UsedNames);
        }

        [Fact]
        public void ProjectChosenFromTheListOpensWithItsHistory()
        {
            // This range starts where the first test's range ends (its upper bound of 100000 is
            // exclusive), so the two tests never share a user.
            new LoginInfo { UserId = new Random().Next(100000, 200000) };
            new CurrentProjectInfo();
            new Uploader().SyncNewProject("一期", Guid.NewGuid().ToString());
            string projectId = Guid.NewGuid().ToString();
            new Uploader().SyncNewProject("二期", projectId);

            // A new session: the list is read and the second project chosen through the search.
            new CurrentProjectInfo();
            // The view model is created before ReadUserProject, and the search below is expected
            // to see the projects that call reads.
            var projects = new ProjectViewModel(null, null);
            new Reader().ReadUserProject();
            // Only the second name contains the keyword, so index 0 of the filtered list selects
            // it, and selecting it is expected to make it the current project.
            projects.SearchKeyWord = "二";
            projects.ProjectSelectedIndex = 0;
            Assert.Equal(projectId, CurrentProjectInfo.Instance.ProjectId);
            Assert.Equal("二期", CurrentProjectInfo.Instance.Name);
            CommitManager.Instance.CurrentCommitNode = null;
            new Reader().ReadCommitHistory();
            Assert.Equal("新建项目", CommitManager.Instance.CurrentCommitNode.Content);
        }

        [Fact]
        public void PrototypeOutlineBoundsAndUnitsReadBack()
        {
            string unitId = Guid.NewGuid().ToString();
            var points = new List<MyPoint> { new MyPoint(0, 0, 0), new MyPoint(10, 0, 0), new MyPoint(10, 12, 0), new MyPoint(0, 12, 0) };
            var unit = new MyUnit(points, new MyVector(1.5, -2.25, 0), 100.5, "A", "", mutationTag: MutationTag.Mirror, id: unitId, baseUnitId: unitId);
            var prototype = new BuildingPrototype { BuildingProfile = PlanningTests.Profile(), UnitsOneFloor = new List<MyUnit> { unit } };
            // NewID gives the prototype the id that each upload writes and each parse below looks
            // up.
            prototype.NewID();
            var uploader = new Uploader();
            var reader = new Reader();

            using (var connection = new MySqlConnection(DatabaseService.Instance.ConnectionString))
            {
                connection.Open();
                uploader.UploadBuildingProfile(prototype, connection);
                uploader.UploadAreaBoundInstances(prototype, connection);
                uploader.UploadUnitsOneFloor(prototype, connection);
                // The unit's library row is written through the uploader's private helpers.
                // UnitDatas builds the row and UploadDictionaryToOneTable stores it in
                // unit_library.
                Call(uploader, "UploadDictionaryToOneTable", "unit_library", connection, new List<Dictionary<string, object>> { (Dictionary<string, object>)Call(uploader, "UnitDatas", unit) });

                var profile = (BuildingProfile)Call(reader, "ParseBuildingProfile", prototype.ID, connection);
                Assert.Equal(prototype.BuildingProfile.RealProfile.ToArray(), profile.RealProfile.ToArray());
                Assert.Equal(prototype.BuildingProfile.AirShafts.Single().ID, profile.AirShafts.Single().ID);
                Assert.Equal(prototype.BuildingProfile.AirShafts.Single().Profile.ToArray(), profile.AirShafts.Single().Profile.ToArray());
                Assert.Equal(prototype.BuildingProfile.HalfAreaBounds.Single().ID, profile.HalfAreaBounds.Single().ID);
                // The Profile has no sun-calculation bounds, so the empty list shows that a kind
                // with no rows reads back as an empty list, not as null.
                Assert.Single(profile.ZeroAreaBounds);
                Assert.Empty(profile.SunCalBounds);

                var back = (MyUnit)Call(reader, "ParseUnit", prototype.ID, unitId, connection);
                Assert.Equal("A", back.Tag);
                Assert.Equal(100.5, back.InnerArea);
                Assert.Equal(MutationTag.Mirror, back.MutateTag);
                // The offset's Y, -2.25, is checked so the sign is shown to survive storage.
                Assert.Equal(-2.25, back.BuildingBaseOffsetVector.DeltaY);
            }
        }
    }
}
