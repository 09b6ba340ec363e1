// Stand-in for the Mercury servers nudged over .NET Remoting: the CP2 communication pool, the
// phone-line listener (PLLS), the UDA agent and the delivery service, which command other machines
// and are not rebuilt here. It registers their interfaces at the ports and URIs of Mercury.xml's
// General section, appends each nudge it gets to $MERCURY_NUDGE_LOG (default
// $MERCURY_RUN/nudge.log) as "<time> <server> <nudge>", and reports as the communication status
// the number in $MERCURY_RUN/communication-status, read on each call (0 when there is no such file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Components;

namespace NudgeServerStandIn
{
    class NudgeServer : MarshalByRefObject, ICP2Nudge, IPLLSNudge, IUDANudge, IDPNudge
    {
        private static readonly object _lock = new object();
        private static string _logFile;
        private static string _statusFile;

        static void Main()
        {
            string run = Environment.GetEnvironmentVariable("MERCURY_RUN") ?? "/tmp/mercury-run";
            _logFile = Environment.GetEnvironmentVariable("MERCURY_NUDGE_LOG") ?? Path.Combine(run, "nudge.log");
            _statusFile = Path.Combine(run, "communication-status");

            GeneralSystemConfiguration config = new GeneralSystemConfiguration();
            Register(config.CommPoolNudgePort, config.CommPoolNudgeObjectURI);
            Register(config.PhoneLinesNudgePort, config.PhoneLinesNudgeObjectURI);
            Register(config.UDANudgePort, config.UDANudgeObjectURI);
            Register(config.DeliveryServiceNudgePort, config.DeliveryServiceNudgeObjectURI);
            Console.WriteLine("Nudge stand-in ready; nudges go to " + _logFile);
            Thread.Sleep(Timeout.Infinite);
        }

        private static readonly HashSet<int> _ports = new HashSet<int>();

        private static void Register(int port, string uri)
        {
            if (_ports.Add(port))
            {
                IDictionary properties = new Hashtable();
                properties["name"] = "nudge" + port;
                properties["port"] = port;
                properties["bindTo"] = "127.0.0.1";
                ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
            }
            RemotingServices.Marshal(new NudgeServer(), uri);
            Console.WriteLine("tcp://localhost:" + port + "/" + uri);
        }

        private static void Record(string server, string nudge)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFile, DateTime.Now.ToString("s") + " " + server + " " + nudge + Environment.NewLine);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Nudge(CP2NudgeType nudgeType)
        {
            Record("CP2", nudgeType.ToString());
        }

        public void Nudge(PLLSNudgeType nudgeType)
        {
            Record("PLLS", nudgeType.ToString());
        }

        public void Nudge(UDANudgeType nudgeType)
        {
            Record("UDA", nudgeType.ToString());
        }

        public void Nudge()
        {
            Record("DP", "Nudge");
        }

        public int GetCommunicationStatus()
        {
            return File.Exists(_statusFile) ? int.Parse(File.ReadAllText(_statusFile).Trim()) : 0;
        }
    }
}
