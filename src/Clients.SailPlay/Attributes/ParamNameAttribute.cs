using System;

namespace Clients.SailPlay.Attributes
{
    /// <summary>
    /// Имя параметра метода интеграции для значения перечисления
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ParamNameAttribute : Attribute
    {
        /// <summary>
        /// Names the parameter as written. Null or blank names are not rejected.
        /// </summary>
        public ParamNameAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
