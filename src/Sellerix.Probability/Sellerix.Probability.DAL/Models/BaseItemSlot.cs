namespace Sellerix.Probability.DAL.Models
{
    /// <summary>
    /// Группа предметов таблицы выпадения контейнера.
    /// </summary>
    public class BaseItemSlot
    {
        /// <summary>
        /// Создание группы предметов.
        /// </summary>
        public BaseItemSlot(int dropedBaseItemId, short slot, int count, string? dropSlotLimit)
        {
            // Parameter names match the properties so EF Core can build rows through this
            // constructor. DropedBaseItemId and Slot together form the key, so a container holds
            // each slot number once.
            DropedBaseItemId = dropedBaseItemId;
            Slot = slot;
            Count = count;
            DropSlotLimit = dropSlotLimit;
        }

        /// <summary>
        /// Идентификатор контейнера.
        /// </summary>
        public int DropedBaseItemId { get; private set; }

        /// <summary>
        /// Номер группы в контейнере, начиная с 0.
        /// </summary>
        public short Slot { get; private set; }

        /// <summary>
        /// Количество выпадающих предметов.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Текст ограничения группы.
        /// </summary>
        public string? DropSlotLimit { get; private set; }
    }
}
