/*
 * Rebuilds and serves item drop probabilities. UpdateProbability replaces the stored slots in one
 * transaction, bumps the stored version and pushes the data to Redis under it, while UpdateCache
 * republishes the stored data under the current version. Get rolls a container's contents: each
 * slot area optionally narrows to a weighted sample, is filled to its count by weighted draws, and
 * any drawn container is opened recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Sellerix.Common;
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL.Repository.Base;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.RCAL.Services;
using StackExchange.Redis;

namespace Sellerix.Probability.GlobalServices.Logics
{
    /// <summary>
    /// Логика управления вероятностями выпадения предметов.
    /// </summary>
    public class ProbabilityLogic
    {
        /// <summary>
        /// Метод обновления вероятностей.
        /// </summary>
        /// <param name="dictionary">Данные о вероятностях выпадения предметов, получаемые по источникам
        /// выпадения с групп предметов.</param>
        /// <param name="fileName">Имя файла с данными о последнем обновлении вероятностей.</param>
        /// <param name="repo">Библиотека репозиториев доступа к данным о вероятностях выпадения предметов.</param>
        /// <param name="redis">Интерфейс клиента Redis используемый для взаимодействия с кэшем вероятностей
        /// выпадения предметов.</param>
        /// <param name="count">Количество обновленных данных в кэше вероятностей выпадения предметов.</param>
        /// <exception cref="Exception">Выбрасывает исключение если обновление кэша вероятностей
        /// не прошло успешно.</exception>
        public static void UpdateProbability(
            IDictionary<int, List<SlotArea>> dictionary,
            string fileName,
            IProbabilityRepositoryLibrary repo,
            IDatabase redis,
            out int count)
        {
            using var transaction = new TransactionScope();

            try
            {
                // The file name is written only if its parameter row already exists; calling
                // Update alone would create the row through FirstOrCreate.
                if (repo.Get<ICustomParameterRepository>().Any((byte) CustomParameterType.LastExcelFileName))
                {
                    CustomParameterGlobalService.Update(repo,
                        CustomParameterType.LastExcelFileName,
                        fileName);
                }

                // A missing version row is first saved as "0", so the first update yields 1; the
                // new number tags the cache.
                var version = CustomParameterGlobalService.IncreaseVersion(repo, CustomParameterType.ProbabilitiesVersion);

                // Slot rows are cleared with raw SQL before Insert writes the dictionary's areas,
                // numbered again from 0.
                BaseItemSlotService.Delete(repo);
                BaseItemSlotService.Insert(dictionary, repo);

                repo.BaseContext.SaveChanges();

                // Complete comes before the cache update, so the database changes are committed
                // when the scope is disposed, even if the cache update below fails and throws.
                transaction.Complete();

                if (!BaseItemProbabilityCacheService.UpdateCache(
                    dictionary,
                    version,
                    redis,
                    out count))
                {
                    throw new Exception("UpdateProbability can not update probability cache");
                }
            }
            catch (Exception)
            {
                // Disposing a scope that was not completed rolls back every change above,
                // including a version row created by FirstOrCreate; the exception is rethrown
                // unchanged.
                transaction.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Republishes without bumping the version; a missing version row is created as "0", and
        /// int.Parse throws if the stored text is not an integer.
        /// </summary>
        public static bool UpdateCache(IProbabilityRepositoryLibrary repo, IDatabase redis, out int count)
        {
            var dictionary = BaseItemProbabilityService.Select(repo);

            var customParameter = CustomParameterGlobalService
                .FirstOrCreate(repo, CustomParameterType.ProbabilitiesVersion);

            return BaseItemProbabilityCacheService.UpdateCache(
                dictionary,
                int.Parse(customParameter.Value),
                redis,
                out count);
        }

        /// <summary>
        /// Выбор предметов из открываемого контейнера в соответствии с вероятностями из базы данных.
        /// </summary>
        /// <param name="key">Идентификатор открываемого контейнера.</param>
        /// <param name="repo">Репозиторий записей вероятностей выпадения предметов.</param>
        /// <returns>Возвращает список содержимого контейнера.</returns>
        public static IEnumerable<BaseItemIdLevel> Get(int key, IProbabilityRepositoryLibrary repo)
        {
            // Loads the whole dictionary on each call; as an iterator nothing runs until
            // enumeration, and a key that is not a container yields nothing.
            if (!BaseItemProbabilityService.Select(repo).TryGetValue(key, out var slotAreas))
            {
                yield break;
            }

            foreach (var slotArea in slotAreas)
            {
                var sum = slotArea.ProbabilityItems.Sum(x => x.Value);

                var baseItemIdLevels = GetBaseItemIdLevels(GetLimitedProbabilityItems(slotArea, sum), slotArea);

                foreach (BaseItemIdLevel baseItemIdLevel in baseItemIdLevels.SelectMany(item => TryOpen(item, repo)))
                {
                    yield return baseItemIdLevel;
                }
            }
        }

        private static IEnumerable<BaseItemIdLevel>
            GetBaseItemIdLevels(IList<KeyValuePair<BaseItemIdLevel, double>> probabilityItems,
                SlotArea slotArea)
        {
            // Recomputed over the candidates, where limited sampling can repeat an item, giving
            // repeats more weight in the fill draws.
            var sum = probabilityItems.Sum(x => x.Value);

            int count = 0;

            List<BaseItemIdLevel> baseItemIdLevels = new List<BaseItemIdLevel>();

            // With a limit, sampled candidates are taken in order while capacity remains, each key
            // Value parsed as the quantity it fills.
            if (slotArea.HasLimit)
            {
                foreach (var probabilityItem in probabilityItems)
                {
                    int baseItemCount = int.Parse(probabilityItem.Key.Value);
                    // For example, Count 5 with candidates "3" and "4" adds both as count goes 3,
                    // then 5, and later candidates are skipped.
                    baseItemCount = Math.Min(slotArea.Count - count, baseItemCount);

                    if (baseItemCount > 0)
                    {
                        baseItemIdLevels.Add(probabilityItem.Key);
                        count += baseItemCount;
                    }
                }
            }

            // Any remaining capacity, or all of it without a limit, is filled by weighted draws; a
            // quantity larger than the space left counts only that space.
            while (count < slotArea.Count)
            {
                var baseItemIdLevel = GetRandomElement(probabilityItems, sum);
                baseItemIdLevels.Add(baseItemIdLevel);

                int baseItemCount = int.Parse(baseItemIdLevel.Value);
                baseItemCount = Math.Min(slotArea.Count - count, baseItemCount);
                count += baseItemCount;
            }

            return baseItemIdLevels;
        }

        private static IList<KeyValuePair<BaseItemIdLevel, double>>
            GetLimitedProbabilityItems(SlotArea slotArea, double sum)
        {
            var keyValuePairs = new List<KeyValuePair<BaseItemIdLevel, double>>();

            if (!slotArea.HasLimit)
            {
                return slotArea.ProbabilityItems.ToList();
            }

            var count = 0;
            // Relies on HasLimit meaning DropSlotLimit and its Limit are set. Draws Limit items
            // with replacement over the whole area; a Limit of 0 leaves the list empty, so the
            // fill draw throws when Count is above 0.
            while (count < slotArea.DropSlotLimit!.Limit!.Value)
            {
                var keyValuePair = GetRandomProbabilityItem(slotArea.ProbabilityItems, sum);
                keyValuePairs.Add(keyValuePair);
                count++;
            }

            return keyValuePairs;
        }

        private static IEnumerable<BaseItemIdLevel> TryOpen(BaseItemIdLevel baseItemIdLevel,
            IProbabilityRepositoryLibrary repo)
        {
            // An item whose id is a dictionary key is a container, so it is replaced by its own
            // contents rolled through Get.
            if (!BaseItemProbabilityService.Select(repo).ContainsKey(baseItemIdLevel.BaseItemId))
            {
                yield return baseItemIdLevel;
                yield break;
            }

            var containerContent = Get(baseItemIdLevel.BaseItemId, repo);
            foreach (var containedItem in containerContent)
            {
                yield return containedItem;
            }
        }

        private static BaseItemIdLevel GetRandomElement(IList<KeyValuePair<BaseItemIdLevel, double>> keyValuePairs,
            double sum)
        {
            if (keyValuePairs.Count == 0)
            {
                throw new Exception("List is empty");
            }

            // Roulette-wheel pick: with weights 0.2, 0.5, 0.3 and a draw of 0.6, the first check
            // fails, 0.4 remains, and the second item is returned.
            var randValue = RandomRange(0, sum);
            foreach (KeyValuePair<BaseItemIdLevel, double> keyValuePair in keyValuePairs)
            {
                if (randValue <= keyValuePair.Value)
                {
                    return keyValuePair.Key;
                }

                randValue -= keyValuePair.Value;
            }

            // Вряд ли это когда-нибудь сработает, но мало ли ...
            return keyValuePairs[keyValuePairs.Count - 1].Key;
        }

        /// <summary>
        /// Same weighted walk as GetRandomElement, but it returns the whole pair so the sampled
        /// candidates keep their weights for later draws.
        /// </summary>
        private static KeyValuePair<BaseItemIdLevel, double> GetRandomProbabilityItem(
            IList<KeyValuePair<BaseItemIdLevel, double>> keyValuePairs, double sum)
        {
            if (keyValuePairs.Count == 0)
            {
                throw new Exception("List is empty");
            }

            var randValue = RandomRange(0, sum);
            foreach (KeyValuePair<BaseItemIdLevel, double> keyValuePair in keyValuePairs)
            {
                if (randValue <= keyValuePair.Value)
                {
                    return keyValuePair;
                }

                randValue -= keyValuePair.Value;
            }

            // Вряд ли это когда-нибудь сработает, но мало ли ...
            return keyValuePairs[keyValuePairs.Count - 1];
        }

        private static double RandomRange(double min, double max)
        {
            // A value r from CustomRandom.RandomRange() maps to min + r*(max-min), so r = 0.25
            // over 0 to 8 gives 2.
            return CustomRandom.RandomRange() * (max - min) + min;
        }
    }
}
