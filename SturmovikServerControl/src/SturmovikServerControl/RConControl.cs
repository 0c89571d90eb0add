using System.Collections.Generic;
using RConClient;

namespace SturmovikServerControl
{
    public static class RConControl
    {
        /// <summary>The remote console queue of the named instance, made from its configuration.</summary>
        internal static ClientMessageQueue messageQueue(IDictionary<string, Configuration.InstanceConfiguration> table, string name)
        {
            var instance = table[name];
            return new ClientMessageQueue(instance.ServerHostname, instance.ServerPort, instance.Login, instance.Password);
        }
    }

    /// <summary>Chooses missions for the scheduler; only its constructor is called.</summary>
    public sealed class MissionSelector
    {
    }

    namespace CampaignSupport
    {
        /// <summary>Map drawing for a campaign instance; only its constructor is called.</summary>
        public sealed class MapGraphics
        {
        }
    }
}
