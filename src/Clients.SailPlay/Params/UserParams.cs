/*
 * Enums that name request parameters. UserClient builds KeyValuePairs keyed by these members and
 * passes them to AddParameterIfNotNull, and each member carries its parameter string in a
 * ParamName attribute.
 */
using Clients.SailPlay.Attributes;
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;

namespace Clients.SailPlay.Params
{
    /// <summary>
    /// Lets most UserClient methods take the user by either id or phone, chosen by the key of the
    /// KeyValuePair passed in.
    /// </summary>
    public enum UserIdParam
    {
        [ParamName("user_id")]
        UserId,
        [ParamName("user_phone")]
        UserPhone
    }

    /// <summary>
    /// Used with FromUserParam in MergeUsers, so the target user can be given by id or phone
    /// independently of the source.
    /// </summary>
    public enum ToUserParam
    {
        [ParamName("to_user_id")]
        UserId,
        [ParamName("to_user_phone")]
        UserPhone
    }

    public enum FromUserParam
    {
        [ParamName("from_user_id")]
        UserId,
        [ParamName("from_user_phone")]
        UserPhone
    }

    /// <summary>
    /// This is the only optional key CreateUser accepts besides the user identifier.
    /// </summary>
    public enum CreateUserParam
    {
        [ParamName("exists_update")]
        ExistsUpdate    
    }

    /// <summary>
    /// These are the keys of the requestParams dictionary in UpdateUser. Entries whose value is
    /// null are filtered out before the request is built.
    /// </summary>
    public enum UpdateUserParam
    {
        [ParamName("phone")]
        Phone,
        [ParamName("firstname")]
        Firstname,
        [ParamName("lastname")]
        Lastname,
        [ParamName("birth_date")]
        BirthDate,
        [ParamName("email")]
        Email,
        [ParamName("sex")]
        Sex,
        [ParamName("source")]
        Source,
        [ParamName("custom_vars")]
        CustomVars
    }
}
