using System.Linq;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository.Base;

namespace Sellerix.Probability.DAL.Repository
{
    /// <summary>
    /// Репозиторий настроечных параметров.
    /// </summary>
    public interface ICustomParameterRepository
    {
        /// <summary>
        /// Поиск параметра по типу, null если его нет.
        /// </summary>
        CustomParameter? Find(byte id);

        /// <summary>
        /// Добавление параметра.
        /// </summary>
        void Add(CustomParameter customParameter);

        /// <summary>
        /// Есть ли параметр заданного типа.
        /// </summary>
        bool Any(byte id);
    }

    /// <summary>
    /// Репозиторий настроечных параметров на EF Core.
    /// </summary>
    public class CustomParameterRepository : ICustomParameterRepository
    {
        /// <summary>
        /// The context is shared and never saved here. Find looks at tracked entities first, so it
        /// sees a parameter added earlier in the same unit of work. Any always queries the database
        /// and misses unsaved ones.
        /// </summary>
        private readonly ProbabilityContext _context;

        /// <summary>
        /// Создание репозитория над контекстом.
        /// </summary>
        public CustomParameterRepository(ProbabilityContext context) => _context = context;

        /// <inheritdoc />
        public CustomParameter? Find(byte id) => _context.Find<CustomParameter>(id);

        /// <inheritdoc />
        public void Add(CustomParameter customParameter) => _context.Add(customParameter);

        /// <inheritdoc />
        public bool Any(byte id) => _context.Set<CustomParameter>().Any(x => x.Id == id);
    }
}
