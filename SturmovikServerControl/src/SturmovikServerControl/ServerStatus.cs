/*
 * Server side of the status polling. getStatus and getSps hand the work to StatusLookup and
 * SpsLookup through Delay, so each run of the returned async queries the server afresh.
 * PlayerListBinder turns a player-list answer into (name, playerId) pairs. failedStatus and
 * failedSps log an exception and give a fallback value, so a failing server still yields an answer
 * for the page.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using RConClient;
using WebSharper;
using static SturmovikServerControl.Entry;

namespace SturmovikServerControl
{
    public static partial class Server
    {
        internal sealed partial class ServerStatusRequest
        {
            public ClientMessageQueue Queue;
        }

        internal sealed partial class PlayerListBinder
        {
            public override FSharpAsync<FSharpList<Tuple<string, string>>> Invoke(FSharpOption<FSharpOption<PlayerData[]>> response)
            {
                // The answer is an option of an option: a null outer value (no answer) and a null
                // inner value (no list) both give an empty list and a log line.
                if (response != null && response.Value != null)
                {
                    // The tuple order, name then id, is the one ClientScreens relies on.
                    var players = ListModule.OfSeq(response.Value.Value.Select(pd => Tuple.Create(pd.Name, pd.PlayerId)));
                    return AsyncPrimitives.MakeAsync(new PlayerListResult(players));
                }
                info("Server.getPlayerList", "Failed to retrieve player list");
                return AsyncPrimitives.MakeAsync(new PlayerListValueResult(FSharpList<Tuple<string, string>>.Empty));
            }
        }

        internal static FSharpAsync<string> failedStatus(Exception e)
        {
            error("getStatus", e.ToString());
            return AsyncPrimitives.MakeAsync(new FailedStatusResult());
        }

        internal static FSharpAsync<float> failedSps(Exception e)
        {
            error("getSps", e.ToString());
            return AsyncPrimitives.MakeAsync(new DefaultSpsResult());
        }

        /// <summary>Status text of the instance: running a mission, not running one, unreachable.</summary>
        [Remote]
        public static FSharpAsync<string> getStatus(string instance)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new StatusLookup(instance));
        }

        /// <summary>Current steps per second of the instance, -1 when there is no answer.</summary>
        [Remote]
        public static FSharpAsync<float> getSps(string instance)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new SpsLookup(instance));
        }
    }
}
