using System.Collections.Generic;
using System.Linq;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository.Base;

namespace Sellerix.Probability.DAL.Repository
{
    /// <summary>
    /// Репозиторий вероятностей выпадения предметов.
    /// </summary>
    public interface IBaseItemProbabilityRepository
    {
        /// <summary>
        /// Запрос предметов группы контейнера.
        /// </summary>
        IQueryable<BaseItemProbability> Query(int dropedBaseItemId, short slotId);

        /// <summary>
        /// Добавление вероятностей выпадения предметов.
        /// </summary>
        void AddRange(IEnumerable<BaseItemProbability> baseItemProbabilities);
    }

    /// <summary>
    /// Репозиторий вероятностей выпадения предметов на EF Core.
    /// </summary>
    public class BaseItemProbabilityRepository : IBaseItemProbabilityRepository
    {
        /// <summary>
        /// The context belongs to the library and is shared, not owned here, so nothing in this
        /// class saves or disposes it. AddRange only marks rows as added until SaveChanges on
        /// BaseContext. Query runs nothing until it is enumerated.
        /// </summary>
        private readonly ProbabilityContext _context;

        /// <summary>
        /// Создание репозитория над контекстом.
        /// </summary>
        public BaseItemProbabilityRepository(ProbabilityContext context) => _context = context;

        /// <inheritdoc />
        public IQueryable<BaseItemProbability> Query(int dropedBaseItemId, short slotId)
            => _context.Set<BaseItemProbability>()
                .Where(x => x.DropedBaseItemId == dropedBaseItemId && x.Slot == slotId);

        /// <inheritdoc />
        public void AddRange(IEnumerable<BaseItemProbability> baseItemProbabilities)
            => _context.AddRange(baseItemProbabilities);
    }
}
