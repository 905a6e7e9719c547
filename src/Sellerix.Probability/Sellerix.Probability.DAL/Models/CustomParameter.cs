using System;

namespace Sellerix.Probability.DAL.Models
{
    /// <summary>
    /// Настроечный параметр SellerixProbability.
    /// </summary>
    public class CustomParameter
    {
        /// <summary>
        /// Создание настроечного параметра.
        /// </summary>
        public CustomParameter(byte id, string value, DateTime changedAt)
        {
            // Id is a CustomParameterType value cast to byte. The context never generates it, so
            // the caller must always supply it.
            Id = id;
            Value = value;
            ChangedAt = changedAt;
        }

        /// <summary>
        /// Тип параметра.
        /// </summary>
        public byte Id { get; private set; }

        /// <summary>
        /// Значение параметра.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Время последнего изменения.
        /// </summary>
        public DateTime ChangedAt { get; set; }
    }
}
