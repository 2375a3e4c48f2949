namespace Core.PELRATOR
{
    /// <summary>
    /// The broker that a reported order came through.
    /// </summary>
    public class BrokerWrapper
    {
        public Core.BaseBroker.BaseBroker Broker { get; set; }
    }
}
