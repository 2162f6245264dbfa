using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Clients.SailPlay.Attributes
{
    /// <summary>
    /// Имя параметра метода интеграции для значения перечисления
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ParamNameAttribute : Attribute
    {
        public ParamNameAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// Имя свойства в JSON параметре запроса
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Пишет в JSON свойства под именами из <see cref="ParameterAttribute"/>, пропуская пустые
    /// </summary>
    public class ParameterContractResolver : DefaultContractResolver
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new ParameterContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.PropertyName = member.GetCustomAttribute<ParameterAttribute>()?.Name ?? property.PropertyName;
            return property;
        }
    }
}
