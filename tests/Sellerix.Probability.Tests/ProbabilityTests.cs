/*
 * Integration tests that run the library's tasks against a real PostgreSQL database and Redis.
 * Every step runs in its own repository library through Unit, which creates and disposes it. Each
 * test starts from truncated tables, but Redis keys are not cleared. Parallel runs are turned off
 * because all tests share one database and one Redis database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.DAL.Repository.Base;
using Sellerix.Probability.GlobalServices.Logics;
using StackExchange.Redis;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellerix.Probability.Tests
{
    /// <summary>
    /// Задачи библиотеки на PostgreSQL и Redis, запущенных .ci/run; каждая единица работы — своя библиотека репозиториев.
    /// </summary>
    public class ProbabilityTests
    {
        /// <summary>
        /// Uses the environment variable when it is set, otherwise a local test database separate
        /// from the example's database.
        /// </summary>
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("SELLERIX_PROBABILITY_DB")
            ?? "Host=localhost;Username=sellerix;Password=sellerix;Database=sellerix_probability_tests";

        /// <summary>
        /// The tests use Redis database 1, and every test shares this one connection.
        /// </summary>
        private static readonly IDatabase Redis = ConnectionMultiplexer.Connect(
            Environment.GetEnvironmentVariable("SELLERIX_PROBABILITY_REDIS") ?? "localhost:6379").GetDatabase(1);

        /// <summary>
        /// Container 1 has two slot areas: one drops container 2 twice, the other drops ten of
        /// items 20 or 21 under numeric limit "1". Container 2's limit "x" is not a number, so
        /// HasLimit is false for it. Container 3 has a slot area with no items.
        /// </summary>
        private static readonly Dictionary<int, List<SlotArea>> Tables = new Dictionary<int, List<SlotArea>>
        {
            [1] = new List<SlotArea>
            {
                new SlotArea(2, new[] { Item(2, "1", 1) }, null),
                new SlotArea(10, new[] { Item(20, "1", 1), Item(21, "1", 1) }, "1")
            },
            [2] = new List<SlotArea> { new SlotArea(3, new[] { Item(10, "3", 1) }, "x") },
            [3] = new List<SlotArea> { new SlotArea(1, new KeyValuePair<BaseItemIdLevel, double>[0], null) }
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It creates
        /// the schema if needed and empties all three tables in one TRUNCATE, using delimited table
        /// names taken from the model.
        /// </summary>
        public ProbabilityTests()
        {
            Unit(repo =>
            {
                repo.BaseContext.Database.EnsureCreated();
                repo.BaseContext.ExecuteSql($"TRUNCATE {repo.GetTableName<BaseItemSlot>()}, " +
                    $"{repo.GetTableName<BaseItemProbability>()}, {repo.GetTableName<CustomParameter>()}");
            });
        }

        [Fact]
        public void UpdateProbability_ReplacesTables_RaisesVersion_AndFillsCache()
        {
            var other = new Dictionary<int, List<SlotArea>>
            {
                [5] = new List<SlotArea> { new SlotArea(1, new[] { Item(50, "1", 1) }, null) }
            };
            var count = 0;

            // The first load runs before any LastExcelFileName row exists. The test expects that
            // row to still be absent afterwards.
            Unit(repo => ProbabilityLogic.UpdateProbability(Tables, "a.xlsx", repo, Redis, out count));
            Assert.Equal(3, count);
            Assert.False(Unit(repo => repo.Get<ICustomParameterRepository>().Any((byte) CustomParameterType.LastExcelFileName)));

            Unit(repo => CustomParameterGlobalService.FirstOrCreate(repo, CustomParameterType.LastExcelFileName));
            // The second load must replace container 1's rows entirely and raise the version from
            // 1 to 2.
            Unit(repo => ProbabilityLogic.UpdateProbability(other, "b.xlsx", repo, Redis, out count));

            Assert.Equal(1, count);
            Assert.Equal(Json(other), Json(Unit(BaseItemProbabilityService.Select)));
            Assert.Empty(Unit(repo => repo.Get<IBaseItemProbabilityRepository>().Query(dropedBaseItemId: 1, slotId: 0).ToList()));
            Assert.Equal("2", Parameter(CustomParameterType.ProbabilitiesVersion));
            Assert.Equal("b.xlsx", Parameter(CustomParameterType.LastExcelFileName));
            Assert.Equal(2, (int) Redis.StringGet("probabilities:version"));
            // The cache key carries the new version, so container 5 is read from hash
            // "probabilities:2", field 5.
            Assert.Equal(Json(other[5]), (string?) Redis.HashGet("probabilities:2", 5));
        }

        [Fact]
        public void UpdateProbability_LeavesDatabaseAsItWas_WhenSavingFails()
        {
            Unit(repo => ProbabilityLogic.UpdateProbability(Tables, "a.xlsx", repo, Redis, out _));
            // A null quantity text is expected to make saving fail.
            var broken = new Dictionary<int, List<SlotArea>>
            {
                [5] = new List<SlotArea> { new SlotArea(1, new[] { Item(50, null!, 1) }, null) }
            };

            Assert.ThrowsAny<Exception>(() =>
                Unit(repo => ProbabilityLogic.UpdateProbability(broken, "b.xlsx", repo, Redis, out _)));

            // After the failure, the version and the stored tables must still match the first
            // load, so nothing from the failed load may persist.
            Assert.Equal("1", Parameter(CustomParameterType.ProbabilitiesVersion));
            Assert.Equal(Json(Tables), Json(Unit(BaseItemProbabilityService.Select)));
        }

        [Fact]
        public void UpdateCache_WritesDatabaseTables_UnderStoredVersion()
        {
            Unit(repo => ProbabilityLogic.UpdateProbability(Tables, "a.xlsx", repo, Redis, out _));
            // Deletes the cache written by the load, so only UpdateCache can bring the keys back.
            Redis.KeyDelete(new RedisKey[] { "probabilities:1", "probabilities:version" });
            var count = 0;

            Assert.True(Unit(repo => ProbabilityLogic.UpdateCache(repo, Redis, out count)));

            Assert.Equal(3, count);
            // UpdateCache must write under the stored version 1, not a new one.
            Assert.Equal(1, (int) Redis.StringGet("probabilities:version"));
            Assert.Equal(Json(Tables[1]), (string?) Redis.HashGet("probabilities:1", 1));
        }

        [Fact]
        public void Get_RollsSlotAreas_WithLimit_AndOpensContainedContainers()
        {
            Store();

            var items = Unit(repo => ProbabilityLogic.Get(1, repo).ToList());

            // The two copies of container 2 must come out first as item 10 with quantity "3". Then
            // ten entries from the second slot area follow, all with one item id.
            Assert.Equal(new[] { "10:3", "10:3" }, items.Take(2).Select(x => $"{x.BaseItemId}:{x.Value}"));
            Assert.Equal(10, items.Skip(2).Count());
            Assert.Single(items.Skip(2).Select(x => x.BaseItemId).Distinct());
        }

        [Fact]
        public void Get_GivesNothingForUnknownKey_AndThrowsOnSlotAreaWithoutItems()
        {
            Store();

            // An unknown container gives an empty result. A slot area with no items is expected to
            // throw a plain Exception with the message "List is empty".
            Assert.Empty(Unit(repo => ProbabilityLogic.Get(99, repo).ToList()));
            var exception = Assert.Throws<Exception>(() => Unit(repo => ProbabilityLogic.Get(3, repo).ToList()));
            Assert.Equal("List is empty", exception.Message);
        }

        [Fact]
        public void DropTables_AreStoredReadAndCleared()
        {
            Store();
            Assert.Equal(Json(Tables), Json(Unit(BaseItemProbabilityService.Select)));

            // Deleting slot areas must also remove their probabilities, which relies on the
            // cascade delete.
            Unit(BaseItemSlotService.Delete);
            Assert.Empty(Unit(BaseItemProbabilityService.Select));
            Assert.Empty(Unit(repo => repo.Get<IBaseItemProbabilityRepository>().Query(dropedBaseItemId: 1, slotId: 0).ToList()));

            Store();
            Unit(BaseItemProbabilityService.Delete);
            // Deleting only the probabilities keeps all three containers and their slot areas, now
            // with empty item lists.
            Assert.Equal(3, Unit(BaseItemProbabilityService.Select).Count);
            Assert.All(Unit(BaseItemProbabilityService.Select).Values.SelectMany(x => x),
                slotArea => Assert.Empty(slotArea.ProbabilityItems));
        }

        [Fact]
        public void Settings_AreCreatedWithDefaults_UpdatedAndCounted()
        {
            // On a truncated table, FirstOrCreate creates the defaults "0" and "" and saves them,
            // so Any then finds the row.
            Assert.Equal("0", Parameter(CustomParameterType.ProbabilitiesVersion));
            Assert.Equal("", Parameter(CustomParameterType.LastExcelFileName));
            Assert.True(Unit(repo => repo.Get<ICustomParameterRepository>().Any((byte) CustomParameterType.ProbabilitiesVersion)));

            Unit(repo =>
            {
                CustomParameterGlobalService.Update(repo, CustomParameterType.ProbabilitiesVersion, "41");
                CustomParameterGlobalService.Update(repo, CustomParameterType.LastExcelFileName, "a.xlsx");
                // Update alone does not persist the values; SaveChanges in the same unit of work
                // does.
                repo.BaseContext.SaveChanges();
            });

            Assert.Equal("a.xlsx", Parameter(CustomParameterType.LastExcelFileName));
            // The version goes from "41" to 42. For "a.xlsx", which is not a number, the test
            // expects 1.
            Assert.Equal(42, Unit(repo => CustomParameterGlobalService.IncreaseVersion(repo, CustomParameterType.ProbabilitiesVersion)));
            Assert.Equal(1, Unit(repo => CustomParameterGlobalService.IncreaseVersion(repo, CustomParameterType.LastExcelFileName)));
        }

        /// <summary>
        /// Writes Tables in a single unit of work; Insert itself is not expected to save.
        /// </summary>
        private static void Store()
            => Unit(repo =>
            {
                BaseItemSlotService.Insert(Tables, repo);
                repo.BaseContext.SaveChanges();
            });

        /// <summary>
        /// Reads through FirstOrCreate, so reading a missing parameter creates it with its default.
        /// </summary>
        private static string Parameter(CustomParameterType type)
            => Unit(repo => CustomParameterGlobalService.FirstOrCreate(repo, type).Value);

        /// <summary>
        /// Wraps an action as a function that returns 0, so both overloads share the one disposal
        /// path.
        /// </summary>
        private static void Unit(Action<IProbabilityRepositoryLibrary> work) => Unit(repo => { work(repo); return 0; });

        /// <summary>
        /// The library is disposed on return, so any query must be materialized inside the work,
        /// for example with ToList.
        /// </summary>
        private static T Unit<T>(Func<IProbabilityRepositoryLibrary, T> work)
        {
            using var repo = new ProbabilityRepositoryLibrary(ConnectionString);
            return work(repo);
        }

        private static KeyValuePair<BaseItemIdLevel, double> Item(int baseItemId, string value, double probability)
            => new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel(baseItemId, value), probability);

        /// <summary>
        /// Serializes both sides to JSON, so tables are compared by content instead of by
        /// reference.
        /// </summary>
        private static string Json(object value) => JsonSerializer.Serialize(value);
    }
}
