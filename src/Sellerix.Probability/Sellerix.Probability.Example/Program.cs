/*
 * Example host that reads the PostgreSQL and Redis addresses from environment variables, falling
 * back to local defaults, and then runs the library's tasks over a small two-container table. It
 * creates the schema, loads the table with a file name, prints both settings, opens container 1
 * three times and rewrites the Redis cache. Each step gets its own repository library inside a
 * using block, so each step is a separate unit of work with its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL.Repository.Base;
using Sellerix.Probability.GlobalServices.Logics;
using StackExchange.Redis;

namespace Sellerix.Probability.Example
{
    /// <summary>
    /// Пример хоста: подключается к PostgreSQL и Redis и запускает задачи библиотеки.
    /// </summary>
    public static class Program
    {
        private static void Main()
        {
            var connectionString = Environment.GetEnvironmentVariable("SELLERIX_PROBABILITY_DB")
                ?? "Host=localhost;Username=sellerix;Password=sellerix;Database=sellerix_probability";
            // The Redis connection stays open for the whole of Main and is disposed when Main
            // returns.
            using var redisConnection = ConnectionMultiplexer.Connect(
                Environment.GetEnvironmentVariable("SELLERIX_PROBABILITY_REDIS") ?? "localhost:6379");
            var redis = redisConnection.GetDatabase();

            // Контейнер 1 дает контейнер 2 или монету (100); контейнер 2 — три предмета, сначала по ограничению 2.
            var tables = new Dictionary<int, List<SlotArea>>
            {
                [1] = new List<SlotArea> { new SlotArea(2, new[] { Item(2, "1", 0.5), Item(100, "1", 0.5) }, null) },
                [2] = new List<SlotArea>
                {
                    new SlotArea(3, new[] { Item(201, "1", 1), Item(202, "2", 1), Item(203, "1", 2) }, "2")
                }
            };

            using (var repo = new ProbabilityRepositoryLibrary(connectionString))
            {
                // EnsureCreated builds the tables only when the database has none; it does not
                // migrate an existing schema.
                repo.BaseContext.Database.EnsureCreated();
                // The tests expect UpdateProbability to record the file name only when the
                // LastExcelFileName row already exists, so that row is created here first.
                CustomParameterGlobalService.FirstOrCreate(repo, CustomParameterType.LastExcelFileName);
            }

            using (var repo = new ProbabilityRepositoryLibrary(connectionString))
            {
                // The count comes back through an out parameter; the tests expect it to equal the
                // number of containers written to the cache.
                ProbabilityLogic.UpdateProbability(tables, "drops.xlsx", repo, redis, out var count);
                Console.WriteLine($"UpdateProbability: count {count}");
            }

            using (var repo = new ProbabilityRepositoryLibrary(connectionString))
            {
                // FirstOrCreate creates a parameter that is still missing, so this read can also
                // write a default row.
                Console.WriteLine("ProbabilitiesVersion: " + CustomParameterGlobalService
                    .FirstOrCreate(repo, CustomParameterType.ProbabilitiesVersion).Value);
                Console.WriteLine("LastExcelFileName: " + CustomParameterGlobalService
                    .FirstOrCreate(repo, CustomParameterType.LastExcelFileName).Value);
            }

            // Each of the three openings uses a fresh library and context, so no tracked entities
            // carry over between runs.
            for (var i = 0; i < 3; i++)
            {
                using var repo = new ProbabilityRepositoryLibrary(connectionString);
                var items = ProbabilityLogic.Get(1, repo).Select(x => $"{x.BaseItemId} x{x.Value}");
                Console.WriteLine("Get(1): " + string.Join(", ", items));
            }

            using (var repo = new ProbabilityRepositoryLibrary(connectionString))
            {
                // This rebuilds the Redis cache from the tables stored in the database and returns
                // whether Redis accepted the write.
                var updated = ProbabilityLogic.UpdateCache(repo, redis, out var count);
                Console.WriteLine($"UpdateCache: {updated}, count {count}");
            }
        }

        /// <summary>
        /// Pairs an item id and its quantity text with a drop probability, the element type that
        /// SlotArea expects.
        /// </summary>
        private static KeyValuePair<BaseItemIdLevel, double> Item(int baseItemId, string value, double probability)
            => new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel(baseItemId, value), probability);
    }
}
