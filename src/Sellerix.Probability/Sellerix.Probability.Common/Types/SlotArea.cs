using System.Collections.Generic;

namespace Sellerix.Probability.Common.Types
{
    /// <summary>
    /// Группа предметов таблицы выпадения контейнера.
    /// </summary>
    public class SlotArea
    {
        /// <summary>
        /// Создание группы предметов.
        /// </summary>
        public SlotArea(int count, KeyValuePair<BaseItemIdLevel, double>[] probabilityItems, string? dropSlotLimit)
        {
            Count = count;
            // The given array itself is kept, so later changes to it show through
            // ProbabilityItems.
            ProbabilityItems = probabilityItems;
            // Null text gives no DropSlotLimit. Any other text, even "x", creates one, so HasLimit
            // tests the parsed number rather than presence.
            DropSlotLimit = dropSlotLimit == null ? null : new DropSlotLimit(dropSlotLimit);
        }

        /// <summary>
        /// Количество выпадающих предметов.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Предметы с вероятностями выпадения.
        /// </summary>
        public IList<KeyValuePair<BaseItemIdLevel, double>> ProbabilityItems { get; }

        /// <summary>
        /// Ограничение группы, null если его нет.
        /// </summary>
        public DropSlotLimit? DropSlotLimit { get; }

        /// <summary>
        /// Есть ли у группы числовое ограничение.
        /// </summary>
        public bool HasLimit => DropSlotLimit?.Limit != null;
    }
}
