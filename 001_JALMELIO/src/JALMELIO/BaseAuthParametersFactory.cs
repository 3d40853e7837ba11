using UnityEngine;

namespace JALMELIO
{
    /// <summary>
    /// Creates the parameters every auth request carries: who the client is (client id, bundle,
    /// package, client version, channel) and its platform. A game subclasses it to add its own
    /// fields.
    /// </summary>
    public class BaseAuthParametersFactory
    {
        public virtual AuthParameters CreateAuthParameters()
        {
            var result = new AuthParameters();
            var application = SingletonBehaviour<BaseApplication>.Instance;
            if (application != null)
            {
                result.parameters["client_id"] = application.ClientId;
                result.parameters["bundle_id"] = application.BundleId;
                result.parameters["package_name"] = application.packageName;
                result.parameters["client_version"] = application.ClientVersion;
                result.parameters["channel_id"] = application.ChannelId;
            }
            result.parameters["platform"] = Application.platform.ToString();
            return result;
        }
    }
}
