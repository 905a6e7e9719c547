using System;
using System.Collections.Generic;
using System.Linq;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.DAL.Repository.Base;
using Sellerix.Probability.DAL.Models;

namespace Sellerix.Probability.GlobalServices.Logics
{
    /// <summary>
    /// Сервис для работы с вероятностями выпадения предметов.
    /// </summary>
    public static class BaseItemProbabilityService
    {
        /// <summary>
        /// Выборка данных о вероятностях выпадения предметов.
        /// </summary>
        /// <param name="repo">Репозиторий доступа к данным о вероятностях выпадения предметов.</param>
        /// <returns>Возвращает словарь, ключом которого выступает идентификатор причины выпадения, а значением список контейнеров таблиц выпадения.</returns>
        public static IDictionary<int, List<SlotArea>> Select(IProbabilityRepositoryLibrary repo)
        {
            // Slot rows are grouped by the item that drops them, so each key gets one SlotArea per
            // slot row, in the query's row order. ToList materializes the groups before
            // InitSlotArea runs a further query for each slot.
            return repo.Get<IBaseItemSlotRepository>()
                .Query()
                .GroupBy(x => x.DropedBaseItemId)
                .ToList()
                .ToDictionary(
                    baseItemSlots => baseItemSlots.Key,
                    baseItemSlots => baseItemSlots.Select(x => InitSlotArea(repo, x)).ToList());
        }

        private static SlotArea InitSlotArea(IProbabilityRepositoryLibrary repo, BaseItemSlot baseItemSlot)
            => new SlotArea(baseItemSlot.Count,
                ProbabilityItemsToKeyValuePairs(repo, baseItemSlot.DropedBaseItemId, baseItemSlot.Slot),
                baseItemSlot.DropSlotLimit);

        /// <summary>
        /// Each key joins the dropped item id with its Value string. The double is a relative
        /// weight, not a normalized probability, because draws in ProbabilityLogic scale by the sum
        /// of weights.
        /// </summary>
        private static KeyValuePair<BaseItemIdLevel, double>[] ProbabilityItemsToKeyValuePairs(
            IProbabilityRepositoryLibrary repo,
            int baseItemId,
            short slotId)
        {
            var probabilityItems = repo.Get<IBaseItemProbabilityRepository>()
                .Query(dropedBaseItemId: baseItemId, slotId: slotId)
                .ToList();

            return probabilityItems
                .Select(baseItemProbability => new KeyValuePair<BaseItemIdLevel, double>(
                    new BaseItemIdLevel(baseItemProbability.BaseItemId, baseItemProbability.Value),
                    baseItemProbability.Probability))
                .ToArray();
        }

        /// <summary>
        /// Создание данных о вероятностях выпадения предмета.
        /// </summary>
        /// <param name="repo">Репозиторий хранения данных о вероятностях выпадения предметов.</param>
        /// <param name="probabilityItems">Данные о вероятностях выпадения предмета.</param>
        /// <param name="baseItemSlot">Данные о группе предметов, к которым относится предмет.</param>
        public static void Create(
            IProbabilityRepositoryLibrary repo,
            IEnumerable<KeyValuePair<BaseItemIdLevel, double>> probabilityItems,
            BaseItemSlot baseItemSlot)
        {
            List<BaseItemProbability> baseItemProbabilities = new List<BaseItemProbability>();

            foreach (KeyValuePair<BaseItemIdLevel, double> keyValuePair in probabilityItems)
            {
                // Every row takes DropedBaseItemId and Slot from baseItemSlot, so the slot must
                // exist first. An empty probabilityItems adds no rows.
                baseItemProbabilities.Add(new BaseItemProbability(
                    baseItemSlot.DropedBaseItemId,
                    baseItemSlot.Slot,
                    keyValuePair.Key.BaseItemId,
                    keyValuePair.Key.Value,
                    keyValuePair.Value,
                    null));
            }

            // This only adds to the repository; the rows are written by the caller's SaveChanges.
            repo.Get<IBaseItemProbabilityRepository>()
                .AddRange(baseItemProbabilities);
        }

        public static void Delete(IProbabilityRepositoryLibrary repo)
        {
            var baseItemProbabilityTableName = repo.GetTableName<BaseItemProbability>();

            // One SQL statement removes every probability row, bypassing entity tracking.
            var sql = $"DELETE FROM {baseItemProbabilityTableName}";

            repo.BaseContext.ExecuteSql(sql);
        }
    }
}
