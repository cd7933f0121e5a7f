// Stand-in for the connection router service (not the real router): the service side of the three operations
// the router client calls, with the same actions, wrapper names and data contract names on the wire.
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RouterStandIn
{
    [ServiceContract(Name = "IConnectionDetails", Namespace = "http://tempuri.org/")]
    public interface IConnectionDetails
    {
        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/GetCounterServerDetails", ReplyAction = "http://tempuri.org/IConnectionDetails/GetCounterServerDetailsResponse")]
        GetCounterServerDetailsResponse GetCounterServerDetails(GetCounterServerDetailsRequest request);

        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/GetCountingNetworkDetails", ReplyAction = "http://tempuri.org/IConnectionDetails/GetCountingNetworkDetailsResponse")]
        GetCountingNetworkDetailsResponse GetCountingNetworkDetails(GetCountingNetworkDetailsRequest request);

        [OperationContract(Action = "http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetwork", ReplyAction = "http://tempuri.org/IConnectionDetails/StartToolsSeverOnCountingNetworkResponse")]
        StartToolsSeverOnCountingNetworkResponse StartToolsSeverOnCountingNetwork(StartToolsSeverOnCountingNetworkRequest request);
    }

    [MessageContract(WrapperName = "GetCounterServerDetails", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetCounterServerDetailsRequest
    {
    }

    [MessageContract(WrapperName = "GetCounterServerDetailsResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetCounterServerDetailsResponse
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public CounterServerDetails[] GetCounterServerDetailsResult;
    }

    [MessageContract(WrapperName = "GetCountingNetworkDetails", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetCountingNetworkDetailsRequest
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public string counterServerID;
    }

    [MessageContract(WrapperName = "GetCountingNetworkDetailsResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetCountingNetworkDetailsResponse
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public CountingNetworkDetails[] GetCountingNetworkDetailsResult;
    }

    [MessageContract(WrapperName = "StartToolsSeverOnCountingNetwork", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class StartToolsSeverOnCountingNetworkRequest
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public string serialNumber;
    }

    [MessageContract(WrapperName = "StartToolsSeverOnCountingNetworkResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class StartToolsSeverOnCountingNetworkResponse
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)]
        public bool StartToolsSeverOnCountingNetworkResult;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public class CounterServerDetails
    {
        [DataMember] public string EndPointDetails;
        [DataMember] public int NumberOfConnectedMasters;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public class CountingNetworkDetails
    {
        [DataMember] public string IpAddress;
        [DataMember] public string ToolsServerIP;
        [DataMember] public int ToolsServerPort;
        [DataMember] public bool ToolsServerRunning;
        [DataMember] public UnitSummary UnitSummary;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public class UnitSummary
    {
        [DataMember] public string MasterSerialNumber;
        [DataMember] public UnitDetails[] Units;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ConnectionRouterWCF")]
    public class UnitDetails
    {
        [DataMember] public bool Master;
        [DataMember] public string SerialNumber;
    }
}
