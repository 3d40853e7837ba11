using System;
using Newtonsoft.Json.Linq;
using JALMELIO.Utility;

namespace JALMELIO
{
    /// <summary>
    /// Base of the request wrappers: turns typed callbacks into the JObject callbacks RemoteClient
    /// takes, converting the response with Json.NET.
    /// </summary>
    public abstract class BaseManager
    {
        /// <summary>
        /// Null stays null, so a call without a success callback sends none. A response that does
        /// not convert is logged and the callback is not called.
        /// </summary>
        public static RemoteSuccessCallback<JObject> Wrap<T>(RemoteSuccessCallback<T> success)
        {
            if (success == null)
            {
                return null;
            }
            return delegate (JObject data)
            {
                T parsed;
                if (!TryConvert(data, out parsed))
                {
                    return;
                }
                success(parsed);
            };
        }

        /// <summary>
        /// A failure whose data does not convert is still reported, with default data.
        /// </summary>
        public static RemoteFailureCallback<JObject> Wrap<T>(RemoteFailureCallback<T> failure)
        {
            if (failure == null)
            {
                return null;
            }
            return delegate (JObject data, string message)
            {
                T parsed;
                TryConvert(data, out parsed);
                failure(parsed, message);
            };
        }

        public static bool TryConvert<T>(JObject data, out T parsed)
        {
            parsed = default(T);
            if (data == null)
            {
                return true;
            }
            try
            {
                parsed = data.ToObject<T>();
                return true;
            }
            catch (Exception e)
            {
                Logging.LogException(e, "{0}: could not convert response to {1}: {2}", typeof(BaseManager).Name, typeof(T).Name, e.Message);
                return false;
            }
        }
    }
}
