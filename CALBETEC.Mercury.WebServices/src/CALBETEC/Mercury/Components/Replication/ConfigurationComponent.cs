using System;
using CALBETEC.Mercury.Common;

namespace CALBETEC.Mercury.Components.Replication
{
    /// <summary>
    /// Tells the observers in this process that a configuration component (named by its
    /// description) is about to change.
    /// </summary>
    public static class ConfigurationComponent
    {
        private static readonly Log _log = new Log(typeof(ConfigurationComponent));

        /// <summary>
        /// Raised with the description of the component that changes.
        /// </summary>
        public static event Action<string> Notification;

        public static void RaiseNotification(string componentDescription)
        {
            _log.Write(LogLevel.Debug, "Configuration notification for {0}.", componentDescription);
            Action<string> observers = Notification;
            if (observers != null)
            {
                observers(componentDescription);
            }
        }
    }
}
