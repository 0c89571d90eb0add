/*
 * Builds a client-side search page and a per-player reserved-planes panel. SearchView's static
 * constructor creates reactive variables for a pattern box, a Guid box and result rows, and then
 * composes a form and a live result table into one div. A separate chain, run when a delayed async
 * starts, calls Server.getReservedPlanes for an instance and player name. PlaneTableAsyncBinder
 * then feeds the returned nested map to PlaneTableBuilder, which renders it as a two-column table.
 * ReservedPlanesView puts that table into a div after another async part, and each part fills in
 * once its own async finishes.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Numerics;
using WebSharper;

namespace Search
{
    /// <summary>
    /// Holds the search page's shared reactive state and markup as static read-only fields; every
    /// field is assigned exactly once, inside the static constructor.
    /// </summary>
    internal static class SearchView
    {
        /// <summary>
        /// Top-level div wrapping the form and the result table; it is built last because it needs
        /// SearchForm to exist.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::WebSharper.UI.Next.Elt Root;

        /// <summary>
        /// Two-way bound to the pattern text box, so typing updates this value and setting it
        /// updates the box.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::WebSharper.UI.Next.Var<string> PatternInput;

        /// <summary>
        /// Two-way bound to the Guid text box in the same way as PatternInput; it holds raw text
        /// and nothing here checks its format.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::WebSharper.UI.Next.Var<string> GuidInput;

        /// <summary>
        /// Each result row is a triple of strings; whatever code assigns this variable triggers a
        /// re-render of ResultTable.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, string>>> ResultRows;

        /// <summary>
        /// Derived view of ResultRows rather than an independent value, so it never needs to be
        /// refreshed by hand.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::WebSharper.UI.Next.View<global::WebSharper.UI.Next.Elt> ResultTable;

        /// <summary>
        /// Two top-level docs in order: the form element, then the embedded result table.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::System.Collections.Generic.IEnumerable<global::WebSharper.UI.Next.Doc> SearchForm;

        /// <summary>
        /// Empty attribute array that is passed to Root, so the outer div carries no attributes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::WebSharper.UI.Next.Attr[] NoAttributes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int Counter;

        /// <summary>
        /// Assignment order matters, because each later field reads earlier ones: ResultTable needs
        /// ResultRows, SearchForm needs the input variables and ResultTable, and Root needs
        /// NoAttributes and SearchForm. Moving a line above its dependency would pass null into the
        /// builder.
        /// </summary>
        static SearchView()
        {
            // Both inputs start as empty strings, so the text boxes render blank and show their
            // placeholders.
            PatternInput = global::WebSharper.UI.Next.Var.Create<string>("");
            GuidInput = global::WebSharper.UI.Next.Var.Create<string>("");
            // Starting with the empty list means the first table render receives zero rows instead
            // of null.
            ResultRows = global::WebSharper.UI.Next.Var.Create<Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, string>>>(Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, string>>.Empty);
            // The table is re-rendered through ResultTableRenderer each time ResultRows changes.
            ResultTable = global::WebSharper.UI.Next.View.Map<Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, string, string>>, global::WebSharper.UI.Next.Elt>(new SturmovikServerControl.Client.ResultTableRenderer(), ResultRows.View);
            // The form holds a pattern input, a Guid input and a submit button handled by
            // SearchClickHandler. After the form comes the embedded ResultTable view, so
            // results render below it. Each label's "for" value must match its input's "id"
            // ("idPattern", "idGuid"), or clicking the label no longer focuses the field. The Guid
            // placeholder is only a format hint shown in the empty box and is never sent anywhere.
            SearchForm = Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.Element("form", Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "form-inline"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.Element("label", Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("for", "idPattern"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "form-control-label"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty)), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.TextNode("Pattern"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty)), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Client.Doc.Input(Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "form-control"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("id", "idPattern"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("placeholder", "playername"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty))), PatternInput), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.Element("label", Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("for", "idGuid"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "form-control-label"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty)), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.TextNode("Guid"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty)), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Client.Doc.Input(Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "form-control"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("id", "idGuid"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("placeholder", "39cee87c-0783-4f28-b1ce-ce805d44c021"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty))), GuidInput), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Client.Doc.Button("Search", Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("type", "submit"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "btn btn-primary"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty)), new SturmovikServerControl.Client.SearchClickHandler()), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty)))))), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Client.Doc.EmbedView<global::WebSharper.UI.Next.Elt>(ResultTable), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty));
            // Assigned before Root because Root reads it on the next line.
            NoAttributes = new global::WebSharper.UI.Next.Attr[0];
            // Any reorder that puts this above the SearchForm assignment would build the div from
            // a null child sequence.
            Root = global::WebSharper.UI.Next.Doc.Element("div", NoAttributes, SearchForm);
        }
    }
}
namespace SturmovikServerControl
{
    public static partial class Client
    {
        internal sealed partial class PlaneTableBuilder : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>, global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt>>
        {
            /// <summary>
            /// Builds the entire table eagerly from the given map: a thead with one row of two
            /// header cells, and then a tbody whose rows come from PlaneRowEnumerable over the map.
            /// The finished element is wrapped in an async through ElementAsyncStart, so the
            /// function can serve as the continuation that PlaneTableAsyncBinder passes to Bind.
            /// </summary>
            public override global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt> Invoke(Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>> planes)
            {
                // Only the table element receives a class; the head, body, rows and cells are
                // created with empty attribute arrays.
                var tableAttrs = Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Cons(global::WebSharper.UI.Next.Attr.Create("class", "table"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Attr>.Empty);
                global::WebSharper.UI.Next.Elt table;
                global::System.Collections.Generic.IEnumerable<global::WebSharper.UI.Next.Doc> rows, headRows, headCells;
                var text = global::Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.TextNode("Airfield"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty);
                // A fresh empty array is created for each element instead of sharing one instance.
                var attrs = new global::WebSharper.UI.Next.Attr[] { };
                var airfieldHeader = global::WebSharper.UI.Next.Doc.Element("th", attrs, text);
                // The header text describes each data cell as holding a number and a health value
                // per plane.
                text = global::Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.TextNode("Planes(number/health)"), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty);
                attrs = new global::WebSharper.UI.Next.Attr[] { };
                headCells = global::Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(airfieldHeader, Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.Element("th", attrs, text), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty));
                attrs = new global::WebSharper.UI.Next.Attr[] { };
                headRows = global::Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.Element("tr", attrs, headCells), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty);
                attrs = new global::WebSharper.UI.Next.Attr[] { };
                var head = global::WebSharper.UI.Next.Doc.Element("thead", attrs, headRows);
                // ToList enumerates the sequence once, right here, so any cost of walking the map
                // is paid inside Invoke and the tbody receives a fixed list.
                rows = Microsoft.FSharp.Collections.SeqModule.ToList<global::WebSharper.UI.Next.Doc>(new Client.PlaneRowEnumerable(planes, null, null, null, null, 0, null));
                attrs = new global::WebSharper.UI.Next.Attr[] { };
                // Children are ordered head then body, which puts the header row above the data
                // rows.
                table = global::WebSharper.UI.Next.Doc.Element("table", tableAttrs, global::Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(head, Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Doc.Element("tbody", attrs, rows), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty)));
                // No further waiting happens here, because the element already exists when the
                // async is created.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::WebSharper.UI.Next.Elt>(new Client.ElementAsyncStart(table));
            }
        }

        /// <summary>
        /// Async body that runs computation, passes its nested map to binder, and continues ctxt
        /// with the element binder yields. It does nothing until the async built around it is
        /// started.
        /// </summary>
        [global::System.Serializable]
        internal sealed class PlaneTableAsyncBinder : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<global::WebSharper.UI.Next.Elt>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// The pending request whose result is the nested map of string keys to string-to-float
            /// maps.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>> computation;

            /// <summary>
            /// Continuation that turns the fetched map into the table element; ReservedPlanesAsync
            /// always supplies a PlaneTableBuilder here.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>, global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt>> binder;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal PlaneTableAsyncBinder(global::Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>> computation, global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>, global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Delegates to AsyncPrimitives.Bind, which handles the continuation, error and
            /// cancellation paths of ctxt for both stages.
            /// </summary>
            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::WebSharper.UI.Next.Elt> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::WebSharper.UI.Next.Elt, Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Body of a delayed async: Invoke runs only when Doc.Async starts the async, so the server
        /// computation is created at that point and not when ReservedPlanesView builds its div.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReservedPlanesAsync : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt>>
        {
            /// <summary>
            /// Passed unchanged as the first argument of Server.getReservedPlanes.
            /// </summary>
            public string instance;

            /// <summary>
            /// Passed unchanged as the second argument of Server.getReservedPlanes.
            /// </summary>
            public string playerName;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReservedPlanesAsync(string instance, string playerName)
            {
                this.instance = instance;
                this.playerName = playerName;
            }

            /// <summary>
            /// Chains the server call and table building into one async, which yields the rendered
            /// table element.
            /// </summary>
            public override global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
            {
                var computation = Server.getReservedPlanes(instance, playerName);
                // A new builder is created on each call; it keeps no fields, so it carries no
                // state between calls.
                global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpMap<string, Microsoft.FSharp.Collections.FSharpMap<string, float>>, global::Microsoft.FSharp.Control.FSharpAsync<global::WebSharper.UI.Next.Elt>> binder = new Client.PlaneTableBuilder();
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::WebSharper.UI.Next.Elt>(new Client.PlaneTableAsyncBinder(computation, binder));
            }
        }

        /// <summary>
        /// Maps a player name to a div with two async-loaded parts; the instance is fixed at
        /// construction, so one object serves many player names.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReservedPlanesView : global::Microsoft.FSharp.Core.FSharpFunc<string, global::WebSharper.UI.Next.Doc>
        {
            public string instance;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReservedPlanesView(string instance)
            {
                this.instance = instance;
            }

            /// <summary>
            /// Each part is a delayed async that Doc.Async starts and whose result replaces the
            /// placeholder when it completes. The ReservedPlanesDocAsync part comes first and the
            /// reserved-planes table second, and neither waits for the other.
            /// </summary>
            public override global::WebSharper.UI.Next.Doc Invoke(string playerName)
            {
                var parts = global::Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Client.Doc.Async<global::WebSharper.UI.Next.Doc>(global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::WebSharper.UI.Next.Doc>(new Client.ReservedPlanesDocAsync(instance, playerName))), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Cons(global::WebSharper.UI.Next.Client.Doc.Async<global::WebSharper.UI.Next.Elt>(global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::WebSharper.UI.Next.Elt>(new Client.ReservedPlanesAsync(instance, playerName))), Microsoft.FSharp.Collections.FSharpList<global::WebSharper.UI.Next.Doc>.Empty));
                // The outer div takes an empty attribute array, so only its two async children
                // carry content.
                return global::WebSharper.UI.Next.Doc.Element("div", new global::WebSharper.UI.Next.Attr[] { }, parts);
            }
        }
    }
}
