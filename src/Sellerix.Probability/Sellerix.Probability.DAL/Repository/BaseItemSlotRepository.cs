using System.Linq;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository.Base;

namespace Sellerix.Probability.DAL.Repository
{
    /// <summary>
    /// Репозиторий групп предметов.
    /// </summary>
    public interface IBaseItemSlotRepository
    {
        /// <summary>
        /// Запрос групп предметов.
        /// </summary>
        IQueryable<BaseItemSlot> Query();

        /// <summary>
        /// Добавление группы предметов.
        /// </summary>
        BaseItemSlot Add(BaseItemSlot baseItemSlot);
    }

    /// <summary>
    /// Репозиторий групп предметов на EF Core.
    /// </summary>
    public class BaseItemSlotRepository : IBaseItemSlotRepository
    {
        /// <summary>
        /// The context is shared and not owned here. Add only starts tracking and returns the
        /// tracked entity. The row is written when the caller calls SaveChanges on BaseContext.
        /// </summary>
        private readonly ProbabilityContext _context;

        /// <summary>
        /// Создание репозитория над контекстом.
        /// </summary>
        public BaseItemSlotRepository(ProbabilityContext context) => _context = context;

        /// <inheritdoc />
        public IQueryable<BaseItemSlot> Query() => _context.Set<BaseItemSlot>();

        /// <inheritdoc />
        public BaseItemSlot Add(BaseItemSlot baseItemSlot) => _context.Add(baseItemSlot).Entity;
    }
}
