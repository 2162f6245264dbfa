/*
 * Holds the department id, department key and pin code for the pin-code login, and renders them as
 * a form-urlencoded body.
 */
using System;

namespace Clients.SailPlay.RequestBody
{
    /// <summary>
    /// Тело запроса авторизации по Pin-коду
    /// </summary>
    public class LoginRequestBody
    {
        public LoginRequestBody(string storeDepartmentId, string storeDepartmentKey, string pinCode)
        {
            StoreDepartmentId = storeDepartmentId;
            StoreDepartmentKey = storeDepartmentKey;
            PinCode = pinCode;
        }

        public string StoreDepartmentId { get; }

        public string StoreDepartmentKey { get; }

        public string PinCode { get; }

        /// <summary>
        /// Тело в формате application/x-www-form-urlencoded
        /// </summary>
        public override string ToString()
        {
            // Each value is percent-escaped, so an & or = inside a key cannot split fields.
            // Uri.EscapeDataString throws on null, so all three values must be set.
            return $"store_department_id={Uri.EscapeDataString(StoreDepartmentId)}" +
                   $"&store_department_key={Uri.EscapeDataString(StoreDepartmentKey)}" +
                   $"&pin_code={Uri.EscapeDataString(PinCode)}";
        }
    }
}
