/*
 * Client-side pieces that the screens put together: singleton tags for the schedule's event kinds,
 * the closures that a Ban or Cancel button runs, and the views that render the schedule and a
 * player's reserved planes. The schedule list lives in one Var shared by ScheduleListView and
 * ScheduleRunner. The runner reloads it on a timer, and a Cancel click cancels the entry on the
 * server and then reloads it, so both paths end by writing the same Var. Async work is started
 * fire-and-forget with FSharpAsync.Start and no cancellation token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WebSharper.UI.Next;
using WebSharper.Web;
using ClientDoc = WebSharper.UI.Next.Client.Doc;
using ScheduleEntry = System.Tuple<System.Tuple<string, int>, string, string>;

namespace SturmovikServerControl
{
    public static partial class Client
    {
        public sealed partial class ScheduledEvent
        {
            /// <summary>
            /// Case number 0 to 4, set once by the constructor; each case is exposed through one
            /// shared instance below, so code that gets the same case through the properties gets
            /// the same object.
            /// </summary>
            internal readonly int _tag;

            internal static readonly ScheduledEvent _unique_LoadMission = new ScheduledEvent(0);
            internal static readonly ScheduledEvent _unique_Shutdown = new ScheduledEvent(1);
            internal static readonly ScheduledEvent _unique_Broadcast = new ScheduledEvent(2);
            internal static readonly ScheduledEvent _unique_ResetCampaign = new ScheduledEvent(3);
            internal static readonly ScheduledEvent _unique_StartCampaign = new ScheduledEvent(4);

            internal ScheduledEvent(int tag)
            {
                _tag = tag;
            }

            public static ScheduledEvent LoadMission => _unique_LoadMission;
            public static ScheduledEvent Shutdown => _unique_Shutdown;
            public static ScheduledEvent Broadcast => _unique_Broadcast;
            public static ScheduledEvent ResetCampaign => _unique_ResetCampaign;
        }

        internal sealed partial class BanPlayerAction
        {
            /// <summary>
            /// Returns at once while the ban runs in the background; null stands for F# unit.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new BanPlayerForDay(playerId)), null);
                return null;
            }
        }

        /// <summary>
        /// A row per schedule entry: time, description and a Cancel button that cancels the entry
        /// and then reloads the list.
        /// </summary>
        internal sealed class ScheduleListView : FSharpFunc<FSharpList<ScheduleEntry>, Elt>
        {
            /// <summary>
            /// The Var that the reload after a Cancel click refills.
            /// </summary>
            public Var<FSharpList<ScheduleEntry>> vList;

            internal ScheduleListView(Var<FSharpList<ScheduleEntry>> vList)
            {
                this.vList = vList;
            }

            /// <summary>
            /// Builds one row per entry in list order, and an empty list gives a table with no
            /// rows. Column one shows Item2 and column two shows Item3, while Item1 is only the key
            /// passed back to the server to cancel the entry.
            /// </summary>
            public override Elt Invoke(FSharpList<ScheduleEntry> entries)
            {
                var rows = entries.Select(entry => Doc.Element("tr", new Attr[0], new Doc[]
                {
                    Doc.Element("td", new Attr[0], new[] { Doc.TextNode(entry.Item2) }),
                    Doc.Element("td", new Attr[0], new[] { Doc.TextNode(entry.Item3) }),
                    Doc.Element("td", new Attr[0], new Doc[]
                    {
                        ClientDoc.Button("Cancel", new[] { Attr.Create("class", "btn btn-secondary") }, FuncConvert.FromAction(() =>
                        {
                            var cancel = Server.scheduledMission(entry.Item1, Remoting.GetContext());
                            // SequenceAsync runs the cancel before FetchScheduleWorkflow, so the
                            // reload fetches the list only after the server has handled the
                            // cancellation.
                            FSharpAsync.Start(AsyncPrimitives.MakeAsync(new SequenceAsync(cancel, new FetchScheduleWorkflow(vList))), null);
                        }))
                    })
                }));
                return Doc.Element("table", new[] { Attr.Create("class", "table") }, rows);
            }
        }

        /// <summary>
        /// Lets View.Map turn a string Var's view into a text node, so the shown text follows each
        /// Var.Set.
        /// </summary>
        internal sealed class TextNodeMapper : FSharpFunc<string, Doc>
        {
            public override Doc Invoke(string text)
            {
                return Doc.TextNode(text);
            }
        }

        /// <summary>Reloads the schedule list at once and then each minute.</summary>
        internal sealed class ScheduleRunner : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Var<FSharpList<ScheduleEntry>> vList;

            internal ScheduleRunner(Var<FSharpList<ScheduleEntry>> vList)
            {
                this.vList = vList;
            }

            /// <summary>
            /// Delay makes RefreshScheduleWorkflow be built anew each time UpdateLoop runs it,
            /// rather than once; null is the unit argument.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return new UpdateLoop(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new RefreshScheduleWorkflow(vList))).Invoke(null);
            }
        }

        /// <summary>
        /// Identity: gives the instance name back unchanged.
        /// </summary>
        internal sealed class InstanceLabelSelector : FSharpFunc<string, string>
        {
            public override string Invoke(string instance)
            {
                return instance;
            }
        }

        /// <summary>
        /// A row per airfield: its name, then its planes with number/health. The other
        /// constructor arguments are a generated sequence's starting state; each enumeration here
        /// starts afresh from the map.
        /// </summary>
        internal sealed class PlaneRowEnumerable : IEnumerable<Doc>
        {
            public FSharpMap<string, FSharpMap<string, float>> reservedPlanes;

            internal PlaneRowEnumerable(FSharpMap<string, FSharpMap<string, float>> reservedPlanes, string airfield, FSharpMap<string, float> planes, IEnumerator<KeyValuePair<string, FSharpMap<string, float>>> enumerator, string planeText, int stateIndex, Doc current)
            {
                this.reservedPlanes = reservedPlanes;
            }

            public IEnumerator<Doc> GetEnumerator()
            {
                // F# maps enumerate in key order, so rows come sorted by airfield name and the
                // planes inside a row by plane name; a player without reservations yields no rows.
                foreach (var airfield in reservedPlanes)
                {
                    // Example: planes {"A": 0.5, "B": 2} give "A: 0.5, B: 2". The number is
                    // formatted with the current culture, so 0.5 may show as 0,5.
                    var planes = string.Join(", ", airfield.Value.Select(plane => string.Format("{0}: {1}", plane.Key, plane.Value)));
                    yield return Doc.Element("tr", new Attr[0], new Doc[]
                    {
                        Doc.Element("td", new Attr[0], new[] { Doc.TextNode(airfield.Key) }),
                        Doc.Element("td", new Attr[0], new[] { Doc.TextNode(planes) })
                    });
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        internal sealed class ElementAsyncStart : FSharpFunc<AsyncActivation<Elt>, AsyncReturn>
        {
            public Elt element;

            internal ElementAsyncStart(Elt element)
            {
                this.element = element;
            }

            /// <summary>
            /// Completes at once with the stored element through the success continuation, with no
            /// waiting and no cancellation check.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Elt> ctxt)
            {
                return ctxt.OnSuccess(element);
            }
        }

        /// <summary>The reserved-planes view's first part: a heading naming the player.</summary>
        internal sealed class ReservedPlanesDocAsync : FSharpFunc<Unit, FSharpAsync<Doc>>
        {
            public string instance;
            public string playerName;

            internal ReservedPlanesDocAsync(string instance, string playerName)
            {
                this.instance = instance;
                this.playerName = playerName;
            }

            public override FSharpAsync<Doc> Invoke(Unit unitVar)
            {
                // The heading is built locally and wrapped with Return, so this first part needs
                // no server call.
                Doc heading = Doc.Element("h5", new Attr[0], new[] { Doc.TextNode(string.Format("Reserved planes of {0}", playerName)) });
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(heading);
            }
        }
    }
}
