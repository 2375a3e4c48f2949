/*
 * Work items stamped with the time they were received, which defaults to the current local time.
 * OrderRegisterWork adds a key, the order it refers to and the ReplyType pool it targets.
 */
using System;

namespace Core.BaseBroker
{
    public abstract class AOrderWork
    {
        public DateTime ReceivedTime { get; private set; }

        public AOrderWork(DateTime receivedTime)
        {
            this.ReceivedTime = receivedTime;
        }

        public AOrderWork() :
            this(DateTime.Now)
        { }
    }

    public class OrderRegisterWork : AOrderWork
    {
        public string Key { get; private set; }
        public Order LinkedOrder { get; private set; }
        public ReplyType TargetPoolType { get; private set; }

        public OrderRegisterWork(string key, Order order, ReplyType targetPoolType)
        {
            this.Key = key;
            this.LinkedOrder = order;
            this.TargetPoolType = targetPoolType;
        }
    }
}
