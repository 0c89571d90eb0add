/*
 * Reads config.yaml through Program.ConfigurationFile on every call and copies its server section
 * into the F# lists and option the controller code works with. The result is one
 * InstanceConfiguration per configured instance, in file order, plus the controller URLs and the
 * admin password hash.
 */
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

/// <summary>
/// The controller's view of config.yaml (read through SetPassword's Program.ConfigurationFile).
/// </summary>
public static class Configuration
{
    public sealed class InstanceConfiguration
    {
        public string Name;
        /// <summary>Some path of the campaign plug-in, None when CampaignPluginAssembly is empty.</summary>
        public FSharpOption<string> Campaign;
        public string ServerHostname;
        public int ServerPort;
        public string Login;
        public string Password;
        public string OffLoadServerInput;
    }

    public sealed class ServerControllerConfig
    {
        public FSharpList<InstanceConfiguration> Instances;
        /// <summary>
        /// Each URL as it was written in config.yaml (Uri.OriginalString), not the normalized form
        /// that Uri.ToString would give.
        /// </summary>
        public FSharpList<string> ControllerUrls;
        public string AdminPasswordHash;
    }

    /// <summary>
    /// Nothing is cached: each call loads the file again, and the relative file name is resolved
    /// against the process's working directory.
    /// </summary>
    public static ServerControllerConfig configuration()
    {
        var file = new Program.ConfigurationFile();
        file.Load("config.yaml");
        var server = file.Server;
        return new ServerControllerConfig
        {
            Instances = ListModule.OfSeq(server.Instances.Select(instance => new InstanceConfiguration
            {
                Name = instance.Name,
                Campaign = string.IsNullOrEmpty(instance.CampaignPluginAssembly) ? null : FSharpOption<string>.Some(instance.CampaignPluginAssembly),
                ServerHostname = instance.ServerHostname,
                ServerPort = instance.ServerPort,
                Login = instance.Login,
                Password = instance.Password,
                OffLoadServerInput = instance.OffLoadServerInput,
            })),
            ControllerUrls = ListModule.OfSeq(server.ControllerUrls.Select(url => url.OriginalString)),
            AdminPasswordHash = server.AdminPasswordHash,
        };
    }
}
