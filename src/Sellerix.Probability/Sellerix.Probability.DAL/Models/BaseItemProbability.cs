namespace Sellerix.Probability.DAL.Models
{
    /// <summary>
    /// Вероятность выпадения предмета в группе предметов.
    /// </summary>
    public class BaseItemProbability
    {
        /// <summary>
        /// Создание вероятности выпадения предмета.
        /// </summary>
        public BaseItemProbability(int dropedBaseItemId, short slot, int baseItemId, string value, double probability,
            BaseItemSlot? baseItemSlot)
            : this(dropedBaseItemId, slot, baseItemId, value, probability)
        {
            // With the slot linked, the context takes DropedBaseItemId and Slot from it as the
            // foreign key when both are saved together.
            BaseItemSlot = baseItemSlot;
        }

        /// <summary>
        /// EF Core cannot bind a navigation through a constructor, so it materializes rows through
        /// this scalar-only one. BaseItemSlot is then filled in by the context.
        /// </summary>
        private BaseItemProbability(int dropedBaseItemId, short slot, int baseItemId, string value, double probability)
        {
            DropedBaseItemId = dropedBaseItemId;
            Slot = slot;
            BaseItemId = baseItemId;
            Value = value;
            Probability = probability;
        }

        /// <summary>
        /// Идентификатор контейнера.
        /// </summary>
        public int DropedBaseItemId { get; private set; }

        /// <summary>
        /// Номер группы в контейнере.
        /// </summary>
        public short Slot { get; private set; }

        /// <summary>
        /// Идентификатор выпадающего предмета.
        /// </summary>
        public int BaseItemId { get; private set; }

        /// <summary>
        /// Количество предмета в виде текста.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Вероятность выпадения.
        /// </summary>
        public double Probability { get; private set; }

        /// <summary>
        /// Группа предметов, к которой относится предмет.
        /// </summary>
        public BaseItemSlot? BaseItemSlot { get; private set; }
    }
}
