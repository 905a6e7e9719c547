using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sellerix.Probability.Common.Types;
using StackExchange.Redis;

namespace Sellerix.Probability.RCAL.Services
{
    /// <summary>
    /// Сервис кэша вероятностей выпадения предметов в Redis.
    /// </summary>
    public static class BaseItemProbabilityCacheService
    {
        /// <summary>
        /// Запись таблиц выпадения под заданной версией одной транзакцией Redis: хэш "probabilities:{версия}"
        /// (поле: идентификатор контейнера, значение: его группы предметов в JSON) и текущая версия в
        /// "probabilities:version".
        /// </summary>
        /// <param name="dictionary">Группы предметов по идентификаторам контейнеров.</param>
        /// <param name="version">Версия вероятностей выпадения предметов.</param>
        /// <param name="redis">Интерфейс клиента Redis.</param>
        /// <param name="count">Количество записанных контейнеров.</param>
        /// <returns>Возвращает true, если Redis принял всю запись.</returns>
        public static bool UpdateCache(IDictionary<int, List<SlotArea>> dictionary, int version, IDatabase redis,
            out int count)
        {
            // For example, version 3 gives key "probabilities:3".
            var key = $"probabilities:{version}";
            // Queued commands are sent only by Execute, and their tasks complete with it, so they
            // are not awaited.
            var transaction = redis.CreateTransaction();

            // Deleting first means containers missing from the new dictionary do not linger when
            // the same version is written again.
            transaction.KeyDeleteAsync(key);
            transaction.HashSetAsync(key, dictionary
                .Select(x => new HashEntry(x.Key, JsonSerializer.Serialize(x.Value)))
                .ToArray());
            // This is set in the same transaction, so a reader never sees the new version before
            // its hash.
            transaction.StringSetAsync("probabilities:version", version);

            var executed = transaction.Execute();
            // This is the number of containers, not slots: 3 tables give 3, and a failed
            // transaction gives 0.
            count = executed ? dictionary.Count : 0;

            return executed;
        }
    }
}
