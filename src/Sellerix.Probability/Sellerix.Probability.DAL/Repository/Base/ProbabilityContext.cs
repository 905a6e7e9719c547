/*
 * Maps the drop tables and settings onto PostgreSQL through Npgsql. The connection string is kept
 * from the constructor and applied in OnConfiguring, so each instance configures itself without
 * injected options.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Probability.DAL.Models;

namespace Sellerix.Probability.DAL.Repository.Base
{
    /// <summary>
    /// Контекст базы данных вероятностей выпадения предметов в PostgreSQL.
    /// </summary>
    public class ProbabilityContext : DbContext
    {
        private readonly string _connectionString;

        /// <summary>
        /// Создание контекста по строке подключения.
        /// </summary>
        public ProbabilityContext(string connectionString) => _connectionString = connectionString;

        /// <summary>
        /// Выполнение SQL-команды.
        /// </summary>
        public int ExecuteSql(string sql) => Database.ExecuteSqlRaw(sql);

        /// <inheritdoc />
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseNpgsql(_connectionString);

        /// <inheritdoc />
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A slot area is keyed by container id plus slot number, so a container cannot hold
            // two areas with the same number.
            modelBuilder.Entity<BaseItemSlot>().HasKey(x => new { x.DropedBaseItemId, x.Slot });

            modelBuilder.Entity<BaseItemProbability>(entity =>
            {
                // The probability row has no key property of its own, so a shadow "Id" serves as
                // the key. This lets one slot area list the same item more than once.
                entity.Property<int>("Id");
                entity.HasKey("Id");
                // The foreign key reuses the same two columns as the slot key. Deleting a slot
                // area removes its probabilities by cascade, and the tests check this after
                // BaseItemSlotService.Delete.
                entity.HasOne(x => x.BaseItemSlot)
                    .WithMany()
                    .HasForeignKey(x => new { x.DropedBaseItemId, x.Slot })
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // The parameter id is the byte value of CustomParameterType chosen by the caller, so
            // the database must not generate it.
            modelBuilder.Entity<CustomParameter>().Property(x => x.Id).ValueGeneratedNever();
        }
    }
}
