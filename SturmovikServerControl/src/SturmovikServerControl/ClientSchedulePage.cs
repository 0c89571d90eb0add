/*
 * Builds the client-side schedule page as one reactive element: a form for choosing a server
 * instance, a time and one of five event kinds, a status line, a rendered list of scheduled
 * entries and a refresh button. All state lives in WebSharper Vars created fresh on each call and
 * shared by reference with the button action objects, the list view and a background async runner.
 * The list is drawn from the Events Var's view, so any code holding that Var and setting it causes
 * the list to redraw. The Vars must exist before the buttons, views and runner that capture them
 * are built.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WebSharper.UI.Next;
using ClientDoc = WebSharper.UI.Next.Client.Doc;
using ScheduleEntry = System.Tuple<System.Tuple<string, int>, string, string>;

namespace SturmovikServerControl
{
    public static partial class Client
    {
        /// <summary>
        /// The instances array must hold at least one name, because its first element seeds the
        /// selection; an empty array throws IndexOutOfRangeException before anything is built.
        /// </summary>
        public static Elt Schedule(string[] instances)
        {
            // Starts with the first instance so the select shows a valid choice; the select writes
            // later picks back into this same Var.
            var instance = Var.Create<string>(instances[0]);
            // These text Vars start empty and are bound two-way to the matching inputs below;
            // status has no input and is only displayed.
            var time = Var.Create<string>("");
            var mission = Var.Create<string>("");
            var reason = Var.Create<string>("");
            var broadcast = Var.Create<string>("");
            var status = Var.Create<string>("");
            // Holds the whole schedule as an immutable F# list of ((string, int), string, string)
            // tuples; changes replace the list value instead of mutating it.
            var Events = Var.Create<FSharpList<ScheduleEntry>>(FSharpList<ScheduleEntry>.Empty);
            // All five radio buttons share this one Var, so picking one unchecks the others;
            // LoadMission makes the Mission row checked on first render.
            var eventtype = Var.Create<ScheduledEvent>(ScheduledEvent.LoadMission);

            // The add action receives every form Var plus status and Events, so it can read the
            // inputs and write results back into the page state.
            var but = ClientDoc.Button("Add", new Attr[] { Attr.Create("type", "submit"), Attr.Create("class", "btn btn-primary") },
                new AddEntryAction(instance, time, mission, reason, broadcast, status, Events, eventtype));
            // Restart is given no Vars, so it cannot change this page's state directly.
            var but_restart = ClientDoc.Button("Restart", new Attr[] { Attr.Create("class", "btn btn-secondary") },
                new RestartAction());
            // Only the time Var is passed, which the button shares with the Time input beside it
            // in the same row.
            var but_servertime = ClientDoc.Button("Get server time", new Attr[] { Attr.Create("class", "btn btn-secondary") },
                new GetServerTimeAction(time));
            // Shares the Events Var with the list view and the runner, so anything it stores there
            // redraws the list.
            var but_refresh = ClientDoc.Button("Refresh", new Attr[] { Attr.Create("class", "btn btn-secondary") },
                new RefreshAction(Events));

            // BindView re-renders the list element from Events.View, so the list follows every new
            // value of Events.
            var events = ClientDoc.BindView<FSharpList<ScheduleEntry>, Elt>(new ScheduleListView(Events), Events.View);
            // Maps the status text to a Doc node; embedding this view below makes the message
            // update in place as status changes.
            var options = View.Map<string, Doc>(new TextNodeMapper(), status.View);

            // Delay wraps ScheduleRunner so its body does not run until the async is started; it
            // captures the same Events Var as the list.
            FSharpAsync<Unit> runner = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ScheduleRunner(Events));
            // Starts the runner without waiting on it; the null argument is F#'s None, so the
            // default cancellation token applies, and every call to Schedule starts one more
            // runner.
            FSharpAsync.Start(runner, null);

            // The select takes an F# list of options, so the array is converted once here and
            // shown by InstanceLabelSelector.
            FSharpList<string> texts = ListModule.OfArray<string>(instances);

            // Each row uses grid widths 1 + 1 + 8 + 2 = 12; the first column is either an empty
            // spacer or the event radio, and the last holds an optional button.
            var form = new Doc[]
            {
                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-1") }, new Doc[0]),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idInstance"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Instance") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") },
                            new Doc[]
                            {
                                ClientDoc.Select<string>(new Attr[] { Attr.Create("type", "text"),
                                    Attr.Create("class", "form-control"), Attr.Create("id", "idInstance"),
                                    Attr.Create("placeholder", "[[[yyyy/]mm]/dd] hh:mm") },
                                    new InstanceLabelSelector(), texts, instance)
                            }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") }, new Doc[0])
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-1") }, new Doc[0]),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idTime"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Time") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") },
                            new Doc[]
                            {
                                ClientDoc.Input(new Attr[] { Attr.Create("type", "text"),
                                    Attr.Create("class", "form-control"), Attr.Create("id", "idTime"),
                                    Attr.Create("placeholder", "[[[yyyy/]mm]/dd] hh:mm") }, time)
                            }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") },
                            new Doc[] { but_servertime })
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        ClientDoc.Radio<ScheduledEvent>(new Attr[] { Attr.Create("class", "col-sm-1") }, ScheduledEvent.LoadMission, eventtype),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idMission"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Mission") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") },
                            new Doc[]
                            {
                                ClientDoc.Input(new Attr[] { Attr.Create("type", "text"), Attr.Create("class", "form-control"),
                                    Attr.Create("id", "idMission"), Attr.Create("placeholder", "sds\\mission.sds") }, mission)
                            }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") }, new Doc[0])
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        ClientDoc.Radio<ScheduledEvent>(new Attr[] { Attr.Create("class", "col-sm-1") }, ScheduledEvent.Shutdown, eventtype),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idReason"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Shutdown") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") },
                            new Doc[]
                            {
                                ClientDoc.Input(new Attr[] { Attr.Create("type", "text"), Attr.Create("class", "form-control"),
                                    Attr.Create("id", "idReason"), Attr.Create("placeholder", "Message") }, reason)
                            }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") }, new Doc[0])
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        ClientDoc.Radio<ScheduledEvent>(new Attr[] { Attr.Create("class", "col-sm-1") }, ScheduledEvent.Broadcast, eventtype),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idBroadcast"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Broadcast") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") },
                            new Doc[]
                            {
                                ClientDoc.Input(new Attr[] { Attr.Create("type", "text"), Attr.Create("class", "form-control"),
                                    Attr.Create("id", "idBroadcast"), Attr.Create("placeholder", "Message") }, broadcast)
                            }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") }, new Doc[0])
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        ClientDoc.Radio<ScheduledEvent>(new Attr[] { Attr.Create("class", "col-sm-1") }, ScheduledEvent.StartCampaign, eventtype),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idCampaign"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Campaign") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") }, new Doc[0]),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") }, new Doc[0])
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        ClientDoc.Radio<ScheduledEvent>(new Attr[] { Attr.Create("class", "col-sm-1") }, ScheduledEvent.ResetCampaign, eventtype),
                        Doc.Element("label", new Attr[] { Attr.Create("for", "idCampaignReset"), Attr.Create("class", "col-sm-1 form-control-label") },
                            new Doc[] { Doc.TextNode("Campaign reset") }),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-8") }, new Doc[0]),
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-2") }, new Doc[0])
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-offset-1 col-sm-11") },
                            new Doc[] { but })
                    }),

                Doc.Element("div", new Attr[] { Attr.Create("class", "form-group row") },
                    new Doc[]
                    {
                        Doc.Element("div", new Attr[] { Attr.Create("class", "col-sm-offset-1 col-sm-11") },
                            new Doc[] { but_restart })
                    })
            };

            // Order on screen is form, then the status text, then the entry list, then the Refresh
            // button, which sits outside the form element.
            var schedule = new Doc[]
            {
                Doc.Element("form", new Attr[0], form),
                ClientDoc.EmbedView<Doc>(options),
                events,
                but_refresh
            };
            // Returns the wrapper element; the Vars and the started runner stay reachable only
            // through the closures captured above.
            return Doc.Element("div", new Attr[0], schedule);
        }
    }
}
