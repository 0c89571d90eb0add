/*
 * Two browser screens built from reactive Vars. Login sends the typed password to Server.login and
 * writes the outcome into a status Var whose view is embedded as text. ServerStatus creates Vars
 * for SPS, status and players and starts a polling loop whose FetchSps workflow fills them. It
 * binds the markup to their views, so each poll redraws the figures and rebuilds the player list.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using WebSharper.UI.Next;
using ClientDoc = WebSharper.UI.Next.Client.Doc;

namespace SturmovikServerControl
{
    public static partial class Client
    {
        /// <summary>A password input and a button that logs the session in as the admin.</summary>
        public static Elt Login()
        {
            var password = Var.Create<string>("");
            var status = Var.Create<string>("");
            // password.Value is read when the button is clicked, not when the screen is built, so
            // the text typed last is what gets sent.
            var login = ClientDoc.Button("Log in", new[] { Attr.Create("class", "btn btn-primary") }, FuncConvert.FromAction(() =>
                FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(Server.login(password.Value),
                    FuncConvert.FromFunc<bool, FSharpAsync<Unit>>(loggedIn =>
                    {
                        // Setting the Var updates the embedded text view below.
                        Var.Set(status, loggedIn ? "Logged in" : "Wrong password");
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    })), null)));
            return Doc.Element("div", new Attr[0], new Doc[]
            {
                ClientDoc.Input(new[] { Attr.Create("type", "password"), Attr.Create("id", "idPassword"), Attr.Create("class", "form-control") }, password),
                login,
                ClientDoc.EmbedView(View.Map(new TextNodeMapper(), status.View))
            });
        }

        /// <summary>
        /// Name, SPS, status and players of one instance, polled at once and then each minute; a
        /// Ban button per player, the reserved planes of each player on a campaign instance, and
        /// an Offload button.
        /// </summary>
        public static Elt ServerStatus(string instance, bool hasCampaign)
        {
            var sps = Var.Create<string>("");
            var status = Var.Create<string>("");
            var players = Var.Create(FSharpList<Tuple<string, string>>.Empty);
            var update = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new FetchSps(instance, status, sps, players));
            // Each call starts its own loop at once, with no cancellation token, so building the
            // screen twice polls the instance twice.
            FSharpAsync.Start(ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new UpdateLoop(update)), null);
            var button = new[] { Attr.Create("class", "btn btn-secondary") };
            // The whole list is rebuilt from each new players value. Each tuple is (name,
            // playerId): the name is shown and the id goes to the Ban action. Without a campaign,
            // an empty text node fills the reserved-planes slot.
            var playerList = ClientDoc.BindView(FuncConvert.FromFunc<FSharpList<Tuple<string, string>>, Doc>(list =>
                Doc.Element("ul", new Attr[0], list.Select(player => Doc.Element("li", new Attr[0], new Doc[]
                {
                    Doc.TextNode(player.Item1),
                    ClientDoc.Button("Ban", button, new BanPlayerAction(player.Item2)),
                    hasCampaign ? new ReservedPlanesView(instance).Invoke(player.Item1) : Doc.TextNode("")
                })))), players.View);
            return Doc.Element("div", new Attr[0], new Doc[]
            {
                Doc.Element("h3", new Attr[0], new[] { Doc.TextNode(instance) }),
                Doc.Element("div", new Attr[0], new[] { Doc.TextNode("SPS: "), ClientDoc.EmbedView(View.Map(new TextNodeMapper(), sps.View)) }),
                Doc.Element("div", new Attr[0], new[] { Doc.TextNode("Status: "), ClientDoc.EmbedView(View.Map(new TextNodeMapper(), status.View)) }),
                playerList,
                ClientDoc.Button("Offload", button, new SendOffloadInput(instance))
            });
        }
    }
}
