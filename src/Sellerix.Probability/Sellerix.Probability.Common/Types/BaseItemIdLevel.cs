namespace Sellerix.Probability.Common.Types
{
    /// <summary>
    /// Предмет и его количество.
    /// </summary>
    public class BaseItemIdLevel
    {
        /// <summary>
        /// Создание предмета с количеством.
        /// </summary>
        public BaseItemIdLevel(int baseItemId, string value)
        {
            // Value stays text and is never parsed here; null is not rejected, and the tests
            // expect saving a null value to fail.
            BaseItemId = baseItemId;
            Value = value;
        }

        /// <summary>
        /// Идентификатор базового предмета.
        /// </summary>
        public int BaseItemId { get; }

        /// <summary>
        /// Количество предмета в виде текста.
        /// </summary>
        public string Value { get; }
    }
}
