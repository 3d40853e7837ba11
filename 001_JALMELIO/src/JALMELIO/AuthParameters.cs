using System.Collections.Generic;

namespace JALMELIO
{
    /// <summary>
    /// The fields of one auth request (login, user creation, resume). Callers add their fields to
    /// parameters; Build gives the payload to send.
    /// </summary>
    public class AuthParameters
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// A copy of the fields, so changes to the payload do not reach these parameters.
        /// </summary>
        public Dictionary<string, object> Build()
        {
            return new Dictionary<string, object>(parameters);
        }
    }
}
