using System;
using System.ServiceModel;


namespace Melledor.StreamingServer.Sentinel
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.monitorsoft.com/2010/schemas", ConfigurationName="Sentinel.IEventProcessor")]
    internal interface IEventProcessor
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.monitorsoft.com/2010/schemas/IEventProcessor/SendEvent", ReplyAction="http://www.monitorsoft.com/2010/schemas/IEventProcessor/SendEventResponse")]
        SentinelEventResponse SendEvent(SentinelEvent sentinelEvent);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.monitorsoft.com/2010/schemas/IEventProcessor/SendEvent", ReplyAction="http://www.monitorsoft.com/2010/schemas/IEventProcessor/SendEventResponse")]
        System.IAsyncResult BeginSendEvent(SentinelEvent sentinelEvent, System.AsyncCallback callback, object asyncState);
        
        SentinelEventResponse EndSendEvent(System.IAsyncResult result);
    }
}
