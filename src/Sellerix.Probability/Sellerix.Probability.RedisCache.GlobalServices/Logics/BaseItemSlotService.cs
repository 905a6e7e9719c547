/*
 * Persists slot areas for drop sources. Insert walks each source id's list of SlotArea, stores one
 * BaseItemSlot per area through Create, and then writes that area's weighted items through
 * BaseItemProbabilityService.Create. Delete clears the slot table with one unfiltered SQL DELETE.
 */
using System.Collections.Generic;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.DAL.Repository.Base;

namespace Sellerix.Probability.GlobalServices.Logics
{
    /// <summary>
    /// Сервис для работы с группами предметов, которые участвуют в расчетах выпадения предметов.
    /// </summary>
    public static class BaseItemSlotService
    {
        public static BaseItemSlot Create(IProbabilityRepositoryLibrary repo, int dropedBaseItemId, short slot, int count, string? dropSlotLimit)
            => repo.Get<IBaseItemSlotRepository>()
                .Add(new BaseItemSlot(dropedBaseItemId, slot, count, dropSlotLimit));

        public static void Insert(IDictionary<int, List<SlotArea>> dictionary, IProbabilityRepositoryLibrary repo)
        {
            foreach (var keyValuePair in dictionary)
            {
                // Area numbers restart at 0 for each source id and follow list order, so an area's
                // slot number is its position in the list.
                short areaNumber = 0;
                foreach (var slotArea in keyValuePair.Value)
                {
                    // An area without a drop limit is stored with a null limit text.
                    var baseItemSlot = Create(repo, keyValuePair.Key, areaNumber, slotArea.Count,
                        slotArea.DropSlotLimit?.Source);
                    BaseItemProbabilityService.Create(repo, slotArea.ProbabilityItems, baseItemSlot);
                    areaNumber++;
                }
            }
        }

        public static void Delete(IProbabilityRepositoryLibrary repo)
        {
            var baseItemSlotTableName = repo.GetTableName<BaseItemSlot>();

            var sql = $"DELETE FROM {baseItemSlotTableName}";

            repo.BaseContext.ExecuteSql(sql);
        }
    }
}
