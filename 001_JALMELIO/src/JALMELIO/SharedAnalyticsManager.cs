using System.Collections.Generic;

namespace JALMELIO
{
    /// <summary>
    /// Entry point for analytics: services are registered by name (a later one replaces an earlier
    /// one of the same name), and events and errors go through the delegate to all of them.
    /// </summary>
    public class SharedAnalyticsManager
    {
        protected static BaseAnalyticsDelegate del = new BaseAnalyticsDelegate();

        static readonly Dictionary<string, IBaseAnalyticsService> services = new Dictionary<string, IBaseAnalyticsService>();
        static readonly List<string> serviceOrder = new List<string>();

        /// <summary>
        /// The registered services, in the order they were first registered.
        /// </summary>
        public static IEnumerable<IBaseAnalyticsService> Services
        {
            get
            {
                var result = new List<IBaseAnalyticsService>();
                foreach (var name in serviceOrder)
                {
                    result.Add(services[name]);
                }
                return result;
            }
        }

        protected static void RegisterService(string name, IBaseAnalyticsService service)
        {
            if (service == null)
            {
                return;
            }
            if (!services.ContainsKey(name))
            {
                serviceOrder.Add(name);
            }
            services[name] = service;
        }

        public static void LogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            del.LogEvent(eventName, parameters);
        }

        public static void LogError(string errorKey, Dictionary<string, object> additionalParameters = null)
        {
            del.LogError(errorKey, additionalParameters);
        }
    }
}
