using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace Sellerix.Probability.DAL.Repository.Base
{
    /// <summary>
    /// Библиотека репозиториев доступа к данным о вероятностях выпадения предметов.
    /// </summary>
    public interface IProbabilityRepositoryLibrary
    {
        /// <summary>
        /// Контекст базы данных, общий для всех репозиториев библиотеки.
        /// </summary>
        ProbabilityContext BaseContext { get; }

        /// <summary>
        /// Репозиторий по его интерфейсу.
        /// </summary>
        TRepository Get<TRepository>() where TRepository : class;

        /// <summary>
        /// Имя таблицы сущности в виде, пригодном для SQL.
        /// </summary>
        string GetTableName<TEntity>();
    }

    /// <summary>
    /// Библиотека репозиториев над одним контекстом: одна на единицу работы.
    /// </summary>
    public class ProbabilityRepositoryLibrary : IProbabilityRepositoryLibrary, IDisposable
    {
        /// <summary>
        /// Keyed by repository interface type, not by concrete class.
        /// </summary>
        private readonly Dictionary<Type, object> _repositories;

        /// <summary>
        /// Создание библиотеки по строке подключения к PostgreSQL.
        /// </summary>
        public ProbabilityRepositoryLibrary(string connectionString)
        {
            // One context is shared by all repositories, so a single SaveChanges on BaseContext
            // writes all their changes together.
            BaseContext = new ProbabilityContext(connectionString);
            // Only these three interfaces are registered. Get with any other type, including a
            // concrete class, throws KeyNotFoundException.
            _repositories = new Dictionary<Type, object>
            {
                [typeof(IBaseItemSlotRepository)] = new BaseItemSlotRepository(BaseContext),
                [typeof(IBaseItemProbabilityRepository)] = new BaseItemProbabilityRepository(BaseContext),
                [typeof(ICustomParameterRepository)] = new CustomParameterRepository(BaseContext)
            };
        }

        /// <inheritdoc />
        public ProbabilityContext BaseContext { get; }

        /// <inheritdoc />
        public TRepository Get<TRepository>() where TRepository : class
            => (TRepository) _repositories[typeof(TRepository)];

        /// <inheritdoc />
        public string GetTableName<TEntity>()
        {
            // TEntity must be mapped in this context. Otherwise entityType is null and the next
            // line throws.
            var entityType = BaseContext.Model.FindEntityType(typeof(TEntity))!;
            // The name is quoted for PostgreSQL, so it can go into raw SQL such as TRUNCATE.
            return BaseContext.GetService<ISqlGenerationHelper>()
                .DelimitIdentifier(entityType.GetTableName()!, entityType.GetSchema());
        }

        /// <inheritdoc />
        public void Dispose() => BaseContext.Dispose();
    }
}
