using System;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components
{
    /// <summary>
    /// What the CP2 communication pool is asked to do.
    /// </summary>
    public enum CP2NudgeType
    {
        CatalogRequest,
        GenericPayloadRequest,
        ConfigureCp2,
        FloristSemaphoreOn,
        FloristSemaphoreOff
    }

    /// <summary>
    /// What the phone-line listener (PLLS) is asked to do.
    /// </summary>
    public enum PLLSNudgeType
    {
        ReloadPllConfiguration
    }

    /// <summary>
    /// What the UDA agent is asked to do.
    /// </summary>
    public enum UDANudgeType
    {
        QueueFiles
    }

    /// <summary>
    /// Tells the local Mercury servers (the CP2 communication pool, the phone-line listener, the
    /// UDA agent) that work or configuration changed. Each server is a .NET Remoting object at
    /// tcp://localhost:port/uri, both from the General settings. A server that cannot be reached
    /// shows up as an exception from the nudge.
    /// </summary>
    public static class NudgeUtil
    {
        private static readonly Log _log = new Log(typeof(NudgeUtil));

        public static void NudgeCommPool2(CP2NudgeType nudgeType)
        {
            CommPool().Nudge(nudgeType);
        }

        public static void NudgePlls(PLLSNudgeType nudgeType)
        {
            GeneralSystemConfiguration config = new GeneralSystemConfiguration();
            GetServer<IPLLSNudge>(config.PhoneLinesNudgePort, config.PhoneLinesNudgeObjectURI).Nudge(nudgeType);
        }

        public static void NudgeUDA(UDANudgeType nudgeType)
        {
            GeneralSystemConfiguration config = new GeneralSystemConfiguration();
            GetServer<IUDANudge>(config.UDANudgePort, config.UDANudgeObjectURI).Nudge(nudgeType);
        }

        /// <summary>
        /// The CP2 communication pool, which also reports the communication status.
        /// </summary>
        internal static ICP2Nudge CommPool()
        {
            GeneralSystemConfiguration config = new GeneralSystemConfiguration();
            return GetServer<ICP2Nudge>(config.CommPoolNudgePort, config.CommPoolNudgeObjectURI);
        }

        private static T GetServer<T>(int port, string uri)
        {
            string url = "tcp://localhost:" + port + "/" + uri;
            _log.Write(LogLevel.DEBUG, "Getting remote object " + typeof(T).Name + " at URL: " + url);
            return (T)Activator.GetObject(typeof(T), url);
        }
    }
}
