using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace CampaignServerControl.Api
{
    /// <summary>
    /// The interface of a campaign engine plug-in, implemented by one public class of the plug-in's
    /// assembly.
    /// </summary>
    [Serializable, AbstractClass, CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class CampaignServerApi
    {
        /// <summary>
        /// Start or resume the campaign.
        /// </summary>
        public abstract ScheduledTask StartOrResume();

        /// <summary>
        /// Reset the campaign's state.
        /// </summary>
        public abstract ScheduledTask Reset();

        /// <summary>
        /// Planes reserved for a player: airfield -> plane -> number (or health).
        /// </summary>
        public abstract FSharpMap<string, FSharpMap<string, float>> GetReservedPlanes(string playerName);

        /// <summary>
        /// Load the assembly at assemblyPath and create its one public concrete subclass of
        /// CampaignServerApi.
        /// </summary>
        public static CampaignServerApi load(string assemblyPath)
        {
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format("Cannot load campaign plug-in assembly '{0}': {1}", assemblyPath, e.Message), e);
            }
            var types = assembly.GetExportedTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(CampaignServerApi))).ToArray();
            if (types.Length != 1)
            {
                throw new InvalidOperationException(string.Format("Campaign plug-in assembly '{0}' must have exactly one public concrete subclass of CampaignServerApi, found {1}", assemblyPath, types.Length));
            }
            return (CampaignServerApi)Activator.CreateInstance(types[0]);
        }
    }
}
