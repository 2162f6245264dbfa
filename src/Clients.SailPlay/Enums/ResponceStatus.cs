using System.Runtime.Serialization;

namespace Clients.SailPlay.Enums
{
    /// <summary>
    /// Serialized through EnumMember as the lowercase strings "ok" and "error", not as the member
    /// names.
    /// </summary>
    public enum ResponceStatus
    {
        [EnumMember(Value = "ok")]
        Ok,
        [EnumMember(Value = "error")]
        Error
    }

    /// <summary>
    /// Код ошибки из поля status_code; коды, которых здесь нет, приходят своим числом
    /// </summary>
    public enum ResponceStatusCode
    {
        Unknown = 0
    }

    public enum Gender
    {
        Undefined = 0,
        Male = 1,
        Female = 2
    }
}
