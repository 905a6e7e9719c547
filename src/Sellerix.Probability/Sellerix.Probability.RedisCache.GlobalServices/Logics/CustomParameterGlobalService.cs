using System;
using System.Globalization;
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Repository;
using Sellerix.Probability.DAL.Repository.Base;

namespace Sellerix.Probability.GlobalServices.Logics
{
    /// <summary>
    /// Сервис для работы с настроечными параметрами задач SellerixProbability.
    /// </summary>
    public static class CustomParameterGlobalService
    {
        /// <summary>
        /// Обновление настроечного параметра задач SellerixProbability.
        /// </summary>
        /// <param name="repo">Репозиторий хранения настроечных параметров SellerixProbability.</param>
        /// <param name="customParameterType">Тип настроечного параметра SellerixProbability.</param>
        /// <param name="value">Новое значение настроечного параметра SellerixProbability.</param>
        public static void Update(IProbabilityRepositoryLibrary repo, CustomParameterType customParameterType, string value)
        {
            // Only the entity in memory changes, and nothing is saved here, so the caller's
            // SaveChanges persists the value. A missing parameter is created and saved first.
            var customParameter = FirstOrCreate(repo, customParameterType);
            customParameter.Value = value;
        }

        /// <summary>
        /// Увеличение версии вероятностей выпадения предметов.
        /// </summary>
        /// <param name="repo">Репозиторий хранения настроечных параметров SellerixProbability.</param>
        /// <param name="customParameterType">Тип настроечного параметра SellerixProbability.</param>
        /// <returns>Возвращает новое значение версии вероятностей выпадения предметов.</returns>
        public static int IncreaseVersion(IProbabilityRepositoryLibrary repo, CustomParameterType customParameterType)
        {
            var customParameter = FirstOrCreate(repo, customParameterType);
            return IncreaseVersion(customParameter);
        }

        /// <summary>
        /// Выборка сущности настроечного параметра SellerixProbability по заданному типу. Новый объект создастся, если
        /// искомого параметра нет в базе данных.
        /// </summary>
        /// <param name="repo">Репозиторий хранения настроечных параметров SellerixProbability.</param>
        /// <param name="parameterType">Тип настроечного параметра SellerixProbability.</param>
        /// <returns>Возвращает сущность настроечного параметра SellerixProbability.</returns>
        public static CustomParameter FirstOrCreate(IProbabilityRepositoryLibrary repo,
            CustomParameterType parameterType)
            => repo.Get<ICustomParameterRepository>().Find((byte) parameterType) ??
               CreateDefaultAndSave(repo, parameterType);

        private static CustomParameter CreateDefaultAndSave(IProbabilityRepositoryLibrary repo,
            CustomParameterType parameterType)
        {
            var parameter = CreateDefault(repo, parameterType);
            // This saves immediately, so the default row exists even if the caller never saves.
            repo.BaseContext.SaveChanges();

            return parameter;
        }

        private static CustomParameter CreateDefault(IProbabilityRepositoryLibrary repo, CustomParameterType parameterType)
        {
            var parameter = CreateDefault(parameterType);
            repo.Get<ICustomParameterRepository>().Add(parameter);

            return parameter;
        }

        private static CustomParameter CreateDefault(CustomParameterType parameterType)
        {
            string value;

            switch (parameterType)
            {
                case CustomParameterType.ProbabilitiesVersion:
                    // A new ProbabilitiesVersion starts at "0", so the first IncreaseVersion
                    // returns 1. Other parameter types default to an empty string.
                    value = 0.ToString(CultureInfo.InvariantCulture);
                    break;
                default:
                    value = string.Empty;
                    break;
            }

            return new CustomParameter((byte) parameterType, value, DateTime.UtcNow);
        }

        private static int IncreaseVersion(CustomParameter customParameter)
        {
            // A missing or non-numeric value counts as 0, so "abc" becomes "1" instead of failing.
            if (!int.TryParse(customParameter.Value, out int version))
            {
                version = 0;
            }

            version++;
            customParameter.Value = version.ToString(CultureInfo.InvariantCulture);
            // ChangedAt is stamped in UTC on each increment. As with Update, nothing is saved
            // here.
            customParameter.ChangedAt = DateTime.UtcNow;

            return version;
        }
    }
}
