namespace Sellerix.Probability.Common.Enums
{
    /// <summary>
    /// Тип настроечного параметра SellerixProbability.
    /// </summary>
    public enum CustomParameterType : byte
    {
        /// <summary>
        /// Версия вероятностей выпадения предметов.
        /// </summary>
        ProbabilitiesVersion = 1,

        /// <summary>
        /// Имя последнего загруженного файла с вероятностями.
        /// </summary>
        LastExcelFileName = 2
    }
}
