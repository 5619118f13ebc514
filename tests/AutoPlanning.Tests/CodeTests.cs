/*
 * Checks that the code-driven managers and the code query service read planning rules from the
 * local database for the city set through DatabaseFixture. Each test first points LocationManager
 * at a city and then reads a manager singleton or calls the query service. Order matters: a
 * manager already created keeps its values until UpdateData runs again. The class is in the
 * Database collection, so its tests share the fixture's connection settings and do not run in
 * parallel with the other database tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoPlanning.Database;
using AutoPlanning.Manager;
using Xunit;
using static AutoPlanning.Database.DatabaseParam;

namespace AutoPlanning.Tests
{
    [Collection("Database")]
    public class CodeTests
    {
        [Fact]
        public void ManagersLoadTheCitysCodes()
        {
            DatabaseFixture.SetLocation("浙江省", "杭州");
            ClearanceSettingManager clearance = ClearanceSettingManager.Instance;
            Assert.Equal(3, clearance.MultistorySetbackDistance);
            Assert.Equal(13, clearance.DistanceBetweenHighriseBuildings);
            Assert.Equal(100, clearance.SuperhighriseBuildingHeightThreshold);
            Assert.Equal((8, 5), clearance.MidHeightWidthLimit);

            SunlightManager sun = SunlightManager.Instance;
            Assert.Equal("大寒日", sun.ReferenceDay);
            Assert.Equal(2, sun.StandardHours);
            Assert.False(sun.IsContinuous);
            Assert.Equal(0.9, sun.ReferencedPositionHeight);
            // Sixteen entries are eight hours at two directions per hour.
            Assert.Equal(16, sun.SunLightList.Count);

            // Shanghai asks for one continuous hour on the winter solstice, 9 to 15 o'clock.
            DatabaseFixture.SetLocation("上海市", "上海");
            // The singleton still holds the values it read for Hangzhou, so it is reloaded before
            // the Shanghai values are checked.
            sun.UpdateData();
            Assert.True(sun.IsContinuous);
            Assert.Equal(1, sun.StandardHours);
            // Twelve entries are the six hours from 9 to 15 o'clock, at two per hour.
            Assert.Equal(12, sun.SunLightList.Count);
        }

        [Fact]
        public void WidthLimitFollowsTheHeightBandOfTheCodes()
        {
            DatabaseFixture.SetLocation("浙江省", "杭州");
            ClearanceSettingManager.Instance.UpdateData();
            // GetWidthLimit is private, so it is reached by reflection and invoked on a fresh
            // prototype for each height.
            var limit = typeof(BuildingPrototype).GetMethod("GetWidthLimit", BindingFlags.NonPublic | BindingFlags.Instance);
            // The rows '3:0,8:5,19:6': no limit up to 8, then 5 up to 19, then 6.
            Assert.Equal(new object[] { 0, 5, 6 }, new[] { 8.0, 19.0, 30.0 }.Select(h => limit.Invoke(new BuildingPrototype(), new object[] { h })));
        }

        [Fact]
        public void CityWithoutRowsFallsBackToTheGeneralAndShanghaiRows()
        {
            var parameters = new List<SunlightCodeParameter> { SunlightCodeParameter.reference_day, SunlightCodeParameter.reference_year };
            // The city name matches no rows, so each expected value comes from the fallback rows
            // the test name describes.
            var codes = new CodeQueryService().SunlightAccessmentCodeQuery("没有这座城", parameters);
            Assert.Equal("冬至日", codes[SunlightCodeParameter.reference_day]);
            Assert.Equal("2024", codes[SunlightCodeParameter.reference_year]);

            var fire = new CodeQueryService().FireProtectionCodeQuery("没有这座城", new List<FireProtectionParameter> { FireProtectionParameter.distance_between_multistory_buildings });
            Assert.Equal("6", fire[FireProtectionParameter.distance_between_multistory_buildings]);
        }
    }
}
