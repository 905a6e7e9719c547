using System.Globalization;

namespace Sellerix.Probability.Common.Types
{
    /// <summary>
    /// Ограничение группы предметов.
    /// </summary>
    public class DropSlotLimit
    {
        /// <summary>
        /// Создание ограничения из его текста.
        /// </summary>
        public DropSlotLimit(string source)
        {
            Source = source;
            // Only an invariant-culture integer gives a Limit. Text such as "x" or "1.5" keeps
            // Source but leaves Limit null, so HasLimit is false.
            Limit = int.TryParse(source, NumberStyles.Integer, CultureInfo.InvariantCulture, out var limit)
                ? limit
                : null;
        }

        /// <summary>
        /// Исходный текст ограничения.
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// Число из текста ограничения, null если текст не число.
        /// </summary>
        public int? Limit { get; }
    }
}
