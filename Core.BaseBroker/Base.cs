
namespace Core.BaseBroker
{
    /// <summary>
    /// Connection and login outcomes reported by the broker link; LoginOK precedes ConnectOK in
    /// declaration order, so code must not rely on ordinal comparison for progress.
    /// </summary>
    public enum StateFlag { Connecting, ConnectFail, LoginFail, LoginOK, ConnectOK, ConnectError, NoResponse, Disconnect }
    
    // none, sending(send order) -> order Ok(order platform ok) ->part deal(有部分filled) ->deal all(filled 完全成交)
    // canceling(cancel send)-> cancel ok(成功); cancel fail(交易所 reject)
    // sending(send order) -> send Ok(send ok) 统一订单发送到柜台，还没有Order ok
    // send fail(send reject), order fail(order reject), cancel fail(cancel reject)
    public enum OrderState { CancelFail = -5, DealFail = -4, OrderFail = -3, SendFail = -2, None = -1,
        /// <summary>
        /// Failure states are negative, so a value below None marks a rejected step; Sending starts
        /// at zero.
        /// </summary>
        Sending, SendOk, OrderOk, PartDeal, DealAll, Canceling, CancelOk };

    public enum ReplyType { Send, Order, Deal, Cancel };

    public enum TimeInForce { None, ROD, IOC, FOK };

    /// <summary>
    /// Pairs a work item with its order and the account it trades under.
    /// </summary>
    struct TWorkOrder
    {
        public EWork work;
        public Order order;
        public AccRec acc;
    }
}
