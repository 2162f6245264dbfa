/*
 * Adds request parameters while skipping absent values and turning typed values into the strings
 * the service expects. The object overload dispatches on runtime type to the string, DateTime,
 * DateTimeOffset or Gender overloads, and anything else is sent as its JSON text. The enum-keyed
 * pair overload takes the parameter name from the key's ParamName attribute.
 */
using Clients.SailPlay.Enums;
using Clients.SailPlay.Params;

using Newtonsoft.Json;

using RestSharp;

using System;
using System.Collections.Generic;

namespace Clients.SailPlay.Extensions
{
    public static class RestRequestExtensions
    {
        /// <summary>
        /// Dates are sent as year-month-day only, and any time of day or offset is dropped.
        /// </summary>
        private const string DateStringFormat = "yyyy-MM-dd";

        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, string value)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            
            if (value == null)
                return request;
            
            return request.AddParameter(name, value);
        }

        public static RestRequest AddParameterIfNotNull<TKey>(this RestRequest request, 
            KeyValuePair<TKey, object> valuePair)
            where TKey : Enum
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // A null Value goes through the object overload below and is skipped, so the pair adds
            // nothing.
            return AddParameterIfNotNull(request, valuePair.Key.GetParamName(), valuePair.Value);
        }
        
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, object value)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            
            if (value == null)
                return request;
            
            // Without this dispatch, a string would fall to the default branch and be sent
            // JSON-quoted. A boxed int 42 becomes "42", while the string abc stays abc.
            switch (value)
            {
                case string stringValue:
                    return AddParameterIfNotNull(request, name, stringValue);
                case DateTime dateTime:
                    return AddParameterIfNotNull(request, name, dateTime);
                case DateTimeOffset dateTimeOffset:
                    return AddParameterIfNotNull(request, name, dateTimeOffset);
                case Gender gender:
                    return AddParameterIfNotNull(request, name, gender);
                default:
                    return AddParameterIfNotNull(request, name, JsonConvert.SerializeObject(value));
            }
        }

        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, DateTime value)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            
            return request.AddParameter(name, value.ToString(DateStringFormat));
        }

        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, DateTimeOffset value)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The date is taken in the value's own offset, not converted to UTC first.
            return request.AddParameter(name, value.ToString(DateStringFormat));
        }
        
        public static RestRequest AddParameterIfNotNull(this RestRequest request, string name, Gender value)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Undefined is never sent. Other members go out as their numeric value, so a member
            // with value 1 is sent as "1".
            return value is Gender.Undefined
                ? request
                : request.AddParameter(name, ((int)value).ToString());
        }
    }
}
