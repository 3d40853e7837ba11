using System;
using System.Collections.Generic;
using JALMELIO.Utility;

namespace JALMELIO
{
    /// <summary>
    /// Hands each analytics call to every registered service. A game subclasses it to add its own
    /// parameters (e.g. versions) before passing the call on. A failing service is logged and the
    /// others still get the call.
    /// </summary>
    public class BaseAnalyticsDelegate
    {
        public virtual void LogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            ForEachService(service => service.LogEvent(eventName, parameters));
        }

        public virtual void LogError(string errorKey, Dictionary<string, object> additionalParameters = null)
        {
            ForEachService(service => service.LogError(errorKey, additionalParameters));
        }

        protected void ForEachService(Action<IBaseAnalyticsService> call)
        {
            foreach (var service in SharedAnalyticsManager.Services)
            {
                try
                {
                    call(service);
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "{0}: analytics service {1} failed: {2}", GetType().Name, service.GetType().Name, e.Message);
                }
            }
        }
    }
}
