/*
 * Gives purchase and calculation parameters their request names through ParamName.
 */
using Clients.SailPlay.Attributes;

namespace Clients.SailPlay.Params
{
    public enum CreatePurchaseParam
    {
        [ParamName("order_num")]
        OrderNum,
        [ParamName("cart")]
        Cart
    }

    public enum CalcParam
    {
        [ParamName("cart")]
        Cart
    }
}
