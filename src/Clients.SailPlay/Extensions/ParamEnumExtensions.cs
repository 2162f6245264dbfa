using Clients.SailPlay.Params;

using System;
using System.Reflection;
using System.Runtime.Serialization;
using Clients.SailPlay.Attributes;

namespace Clients.SailPlay.Extensions
{
    /// <summary>
    /// Реализует расширения для сопоставления значения перечисления выходным данным сервера
    /// </summary>
    public static class ParamEnumExtensions
    {
        /// <summary>
        /// Возвращает имя параметра методов интеграции из определений Enum
        /// </summary>
        /// <param name="value">Перечисление</param>
        /// <returns>Имя параметра</returns>
        public static string GetParamName(this Enum value)
        {
            var type = value.GetType();
            // Enum.GetName returns null for a value that is not a defined member, such as a number
            // cast to the enum.
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    ParamNameAttribute attr = Attribute.GetCustomAttribute(field, typeof(ParamNameAttribute)) as ParamNameAttribute;
                    if (attr != null)
                    {
                        return attr.Value;
                    }
                }
            }

            // Also reached when the member has no ParamNameAttribute, so callers get null rather
            // than the member name.
            return null;
        }
    }
}
