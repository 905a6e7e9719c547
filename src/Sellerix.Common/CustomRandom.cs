using System;

namespace Sellerix.Common
{
    /// <summary>
    /// Источник случайных чисел.
    /// </summary>
    public static class CustomRandom
    {
        /// <summary>
        /// Случайное число в диапазоне [0, 1).
        /// </summary>
        public static double RandomRange() => Random.Shared.NextDouble();
    }
}
