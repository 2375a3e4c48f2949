/*
 * Contracts for broker plug-ins. One creates a digital signer and reports failure through an out
 * message and LastErr. One exposes an account record's key and its persisted string form. One
 * describes a connection's host, credentials and two extra parameters, and can produce another
 * parameter object through CloneConnectParam.
 */
namespace Core.BaseBroker
{
    public interface IOrderDigSgnCreater
    {
        /// <summary>For 群益 protocol.</summary>
        bool CreateSigner( string subjectName, string userid, AccRec accRec, out string msg );
        /// <summary>Last error message.</summary>
        string LastErr { get; }
    }

    public interface IAccRec
    {
        string PersistentString { get; }
        string AccKey { get; }
    }

    public interface IBrokerConnectParam
    {
        string BrokerName { get; }
        string ConnectHost { get; }
        string ConnectID { get; }
        string ConnectPwd { get; }
        string ConnectParam_1 { get; }
        string ConnectParam_2 { get; }
        IBrokerConnectParam CloneConnectParam( );
    }
}
