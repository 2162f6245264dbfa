using Clients.SailPlay.Params;

using System;

namespace Clients.SailPlay.Extensions
{
    /// <summary>
    /// Реализует расширения для получения идентификатора пользователя из Guid
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// Преобразует Guid терминала в Int32
        /// </summary>
        /// <param name="value">Guid идентификатор терминала</param>
        /// <returns>Значение UserId типа Int32</returns>
        public static int ToInt32(this Guid value)
        {
            // Different Guids can give the same result. Math.Abs throws OverflowException when the
            // hash is int.MinValue.
            return Math.Abs(value.GetHashCode());
        }
    }
}
