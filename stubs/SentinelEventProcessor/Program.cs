// Stand-in for the Sentinel event processor (the alarm-receiving centre the streaming server reports to).
// A WCF service on basicHttpBinding at http://<host>:<port>/XMLEventProcessor/Service/EventProcessor
// answering IEventProcessor.SendEvent with Success=true and printing each event it gets.
// Usage: mono SentinelEventProcessor.exe [port]   (default 80)
using System;
using System.ServiceModel;
using Melledor.StreamingServer.Sentinel;

namespace SentinelStub
{
    [ServiceContract(Namespace = "http://www.monitorsoft.com/2010/schemas", Name = "IEventProcessor")]
    internal interface IEventProcessor
    {
        [OperationContract(Action = "http://www.monitorsoft.com/2010/schemas/IEventProcessor/SendEvent", ReplyAction = "http://www.monitorsoft.com/2010/schemas/IEventProcessor/SendEventResponse")]
        SentinelEventResponse SendEvent(SentinelEvent sentinelEvent);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class EventProcessor : IEventProcessor
    {
        SentinelEventResponse IEventProcessor.SendEvent(SentinelEvent e)
        {
            foreach (var ev in e.Events ?? new Melledor.StreamingServer.Private.Event[0])
            {
                string detail = "";
                if (ev.AlarmSystem != null && ev.AlarmSystem.Zone != null) detail += " zone=" + ev.AlarmSystem.Zone.ZoneID;
                if (ev.AlarmSystem != null && ev.AlarmSystem.CCTV != null) detail += " camera=" + ev.AlarmSystem.CCTV.CameraID;
                if (ev.AdditionalInformation != null) detail += " info=" + ev.AdditionalInformation;
                foreach (var l in ev.Locations ?? new Melledor.StreamingServer.Private.Location[0])
                    detail += string.Format(System.Globalization.CultureInfo.InvariantCulture, " location={0},{1} time={2:s} speed={3} direction={4}", l.Latitude, l.Longitude, l.LocationTime, l.Speed, l.Direction);
                Console.WriteLine("EVENT entity={0} type={1} source={2} time={3:s}{4}", e.EntityDetails == null ? null : e.EntityDetails.EntityID, ev.EventType, ev.EventSource, ev.ActivationTime, detail);
            }
            return new SentinelEventResponse { Success = true };
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 80;
            var host = new ServiceHost(typeof(EventProcessor));
            host.AddServiceEndpoint(typeof(IEventProcessor), new BasicHttpBinding(BasicHttpSecurityMode.None), new Uri("http://localhost:" + port + "/XMLEventProcessor/Service/EventProcessor"));
            host.Open();
            Console.WriteLine("Sentinel event processor stand-in listening on port {0}", port);
            Console.Out.Flush();
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
