/*
 * Holds the server controller's process-wide state, built once when the static class is first
 * used, from the configuration loaded at that moment. The configured instance list feeds several
 * lookups keyed by instance name: the instances themselves, an RCon message queue for each
 * instance, and, for instances that name a campaign, a loaded campaign API with its map graphics.
 * A scheduler is built over the instance names in configuration order. Static initializers in this
 * file run in the order written, and later ones read earlier ones, so that order has to stay.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using NLog;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using FSConfig = Configuration;

namespace SturmovikServerControl
{
    internal static partial class ServerState
    {
        internal static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once during type initialization; a failure here fails the first use of any member
        /// of this class.
        /// </summary>
        internal static readonly FSConfig.ServerControllerConfig AppConfiguration = FSConfig.configuration();

        /// <summary>
        /// Not readonly, so the event instance itself can be swapped; subscribers hold whichever
        /// instance they attached to.
        /// </summary>
        internal static FSharpEvent<Unit> StateChanged = new FSharpEvent<Unit>();

        internal static readonly FSharpList<FSConfig.InstanceConfiguration> Instances = AppConfiguration.Instances;

        /// <summary>
        /// The same list as Instances, so every configured instance counts as active.
        /// </summary>
        internal static readonly FSharpList<FSConfig.InstanceConfiguration> ActiveInstances = AppConfiguration.Instances;

        /// <summary>
        /// CreateDictionary enumerates the mapped sequence at once, so ActiveInstances must already
        /// be set above this line.
        /// </summary>
        internal static readonly IDictionary<string, FSConfig.InstanceConfiguration> InstancesByName =
            CreateDictionary(
                SeqModule.Map(
                    FSharpFunc<FSConfig.InstanceConfiguration, Tuple<string, FSConfig.InstanceConfiguration>>.FromConverter(
                        instance => new Tuple<string, FSConfig.InstanceConfiguration>(instance.Name, instance)),
                    ActiveInstances));

        /// <summary>
        /// Needs InstancesByName, declared just above; moving this earlier would pass null to
        /// messageQueue.
        /// </summary>
        internal static readonly IDictionary<string, RConClient.ClientMessageQueue> MessageQueues =
            CreateDictionary(
                SeqModule.Map(
                    FSharpFunc<FSConfig.InstanceConfiguration, Tuple<string, RConClient.ClientMessageQueue>>.FromConverter(
                        instance => Tuple.Create(instance.Name, RConControl.messageQueue(InstancesByName, instance.Name))),
                    Instances));

        internal static readonly FSharpList<FSConfig.InstanceConfiguration> Servers = AppConfiguration.Instances;

        /// <summary>
        /// Choose drops instances whose Campaign is None, so those names have no entry and lookups
        /// need TryGetValue.
        /// </summary>
        internal static readonly IDictionary<string, Tuple<CampaignServerControl.Api.CampaignServerApi, string, SturmovikServerControl.CampaignSupport.MapGraphics>> CampaignsByName =
            CreateDictionary(
                SeqModule.Choose(
                    FSharpFunc<FSConfig.InstanceConfiguration, FSharpOption<Tuple<string, Tuple<CampaignServerControl.Api.CampaignServerApi, string, SturmovikServerControl.CampaignSupport.MapGraphics>>>>.FromConverter(
                        instance =>
                            FSharpOption<string>.get_IsNone(instance.Campaign) ?
                                FSharpOption<Tuple<string, Tuple<CampaignServerControl.Api.CampaignServerApi, string, SturmovikServerControl.CampaignSupport.MapGraphics>>>.None :
                                FSharpOption<Tuple<string, Tuple<CampaignServerControl.Api.CampaignServerApi, string, SturmovikServerControl.CampaignSupport.MapGraphics>>>.Some(
                                    new Tuple<string, Tuple<CampaignServerControl.Api.CampaignServerApi, string, SturmovikServerControl.CampaignSupport.MapGraphics>>(
                                        instance.Name,
                                        new Tuple<CampaignServerControl.Api.CampaignServerApi, string, SturmovikServerControl.CampaignSupport.MapGraphics>(
                                            CampaignServerControl.Api.CampaignServerApi.load(instance.Campaign.Value),
                                            instance.Campaign.Value,
                                            new SturmovikServerControl.CampaignSupport.MapGraphics())))),
                    Servers));

        /// <summary>
        /// Names keep configuration order because List.map preserves order.
        /// </summary>
        internal static readonly Schedule.Scheduler Scheduler =
            new Schedule.Scheduler(
                ListModule.Map(
                    FSharpFunc<FSConfig.InstanceConfiguration, string>.FromConverter(instance => instance.Name),
                    AppConfiguration.Instances),
                new MissionSelector());

        /// <summary>
        /// Starts at zero and is shared by all callers.
        /// </summary>
        internal static int PendingCount;

        internal const string AdminUser = "admin";

        /// <summary>True only for a session logged in as the admin.</summary>
        internal static bool isAdmin(FSharpOption<string> user)
        {
            // An F# None is null, so the null test guards Value; the comparison is ordinal, so
            // "Admin" is not the admin.
            return user != null && user.Value == AdminUser;
        }
    }
}
