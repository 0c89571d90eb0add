/*
 * Builds the client-side search results table and the row buttons that ban or clear a player.
 * ResultsBindStep runs a computation that yields (date, name, guid) tuples and passes the list to
 * ResultsVarSetter, which stores it in SearchView.ResultRows. ResultTableRenderer turns such a
 * list into a table with a fixed header row and one body row per tuple, which ResultRowsSequence
 * produces lazily. Each row's buttons capture that row's guid. The month-ban and clear buttons
 * start a fire-and-forget chain: a starter delays a factory, the factory binds the Server call to
 * a continuation, and the continuation completes with unit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using WebSharper;
using WebSharper.UI.Next;
using ClientDoc = WebSharper.UI.Next.Client.Doc;

namespace SturmovikServerControl
{
	public static partial class Client
	{
		/// <summary>
		/// Continuation for the month-ban chain; ignores its unit input and returns an async that
		/// completes at once through AsyncCompletion.
		/// </summary>
		[Serializable]
		internal sealed class AsyncUnitFactory : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			[DebuggerNonUserCode]
			internal AsyncUnitFactory()
			{
			}

			public override FSharpAsync<Unit> Invoke(Unit result)
			{
				return AsyncPrimitives.MakeAsync<Unit>(new AsyncCompletion());
			}
		}

		/// <summary>
		/// Async step that runs the Server month-ban computation in the caller's activation and
		/// then hands its unit result to the binder.
		/// </summary>
		[Serializable]
		internal sealed class AsyncBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<Unit> computation;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

			[DebuggerNonUserCode]
			internal AsyncBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			/// <summary>
			/// Bind runs computation first and calls binder only after it succeeds, so the workflow
			/// finishes only after the Server call has finished.
			/// </summary>
			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
			}
		}

		/// <summary>
		/// Async factory for the month ban, holding the guid of the row it was built for.
		/// </summary>
		[Serializable]
		internal sealed class BanMonthAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public string guid;

			[DebuggerNonUserCode]
			internal BanMonthAsync(string guid)
			{
				this.guid = guid;
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				// The Server call is created only when this factory runs, so it happens once per
				// click and not when the row is built; 744 and the reason text are passed
				// unchanged.
				FSharpAsync<Unit> computation = Server.banUser(guid, 744, "Manual ban for a month");
				FSharpFunc<Unit, FSharpAsync<Unit>> binder = new AsyncUnitFactory();
				return AsyncPrimitives.MakeAsync<Unit>(new AsyncBindStep(computation, binder));
			}
		}

		/// <summary>
		/// Click handler for the "Ban month" button; it captures the row's guid so each row bans
		/// its own player.
		/// </summary>
		[Serializable]
		internal sealed class BanMonthStarter : FSharpFunc<Unit, Unit>
		{
			public string guid;

			[DebuggerNonUserCode]
			internal BanMonthStarter(string guid)
			{
				this.guid = guid;
			}

			public override Unit Invoke(Unit unitVar)
			{
				// Delay postpones building the workflow until it starts, so BanMonthAsync.Invoke
				// runs inside the started async and not on this call.
				FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new BanMonthAsync(guid));
				// Start with a null token uses the default cancellation token and returns without
				// waiting, so the handler returns before the Server call completes.
				FSharpAsync.Start(computation, null);
				return null;
			}
		}

		/// <summary>
		/// Final async step: it reports success with a null unit to the activation, which ends the
		/// chain.
		/// </summary>
		[Serializable]
		internal sealed class AsyncCompletion : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerNonUserCode]
			internal AsyncCompletion()
			{
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return ctxt.OnSuccess(null);
			}
		}

		/// <summary>
		/// Continuation for the clear chain; it returns the same immediate-success async as
		/// AsyncUnitFactory.
		/// </summary>
		[Serializable]
		internal sealed class AsyncCompletionFactory : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			[DebuggerNonUserCode]
			internal AsyncCompletionFactory()
			{
			}

			public override FSharpAsync<Unit> Invoke(Unit result)
			{
				return AsyncPrimitives.MakeAsync<Unit>(new AsyncCompletion());
			}
		}

		/// <summary>
		/// Async step that runs Server.unBanUser in the caller's activation and passes its unit
		/// result to the binder.
		/// </summary>
		[Serializable]
		internal sealed class UnbanBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<Unit> computation;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

			[DebuggerNonUserCode]
			internal UnbanBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
			}
		}

		/// <summary>
		/// Async factory for clearing a ban, holding the row's guid.
		/// </summary>
		[Serializable]
		internal sealed class UnbanUserAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public string guid;

			[DebuggerNonUserCode]
			internal UnbanUserAsync(string guid)
			{
				this.guid = guid;
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				FSharpAsync<Unit> computation = Server.unBanUser(guid);
				FSharpFunc<Unit, FSharpAsync<Unit>> binder = new AsyncCompletionFactory();
				return AsyncPrimitives.MakeAsync<Unit>(new UnbanBindStep(computation, binder));
			}
		}

		/// <summary>
		/// Click handler for the "Clear" button; it starts the unban workflow without waiting, in
		/// the same way BanMonthStarter does.
		/// </summary>
		[Serializable]
		internal sealed class UnbanUserStarter : FSharpFunc<Unit, Unit>
		{
			public string guid;

			[DebuggerNonUserCode]
			internal UnbanUserStarter(string guid)
			{
				this.guid = guid;
			}

			public override Unit Invoke(Unit unitVar)
			{
				FSharpAsync<Unit> computation = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new UnbanUserAsync(guid));
				FSharpAsync.Start(computation, null);
				return null;
			}
		}

		/// <summary>
		/// Lazy sequence of table rows. StateIndex 0 means not started, 2 means a row has just been
		/// yielded, and 3 means finished; 1 is set only while the enumerator is being created. The
		/// name, guid and date fields hold the current row's values.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		[SpecialName]
		[CompilationMapping(SourceConstructFlags.Closure)]
		internal sealed class ResultRowsSequence : GeneratedSequenceBase<Doc>
		{
			public FSharpList<Tuple<string, string, string>> results;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public Tuple<string, string, string> matchValue;

			public string name;

			public string guid;

			public string date;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public IEnumerator<Tuple<string, string, string>> enumerator;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int StateIndex;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public Doc current;

			public ResultRowsSequence(FSharpList<Tuple<string, string, string>> results, Tuple<string, string, string> matchValue, string name, string guid, string date, IEnumerator<Tuple<string, string, string>> enumerator, int stateIndex, Doc current)
			{
				this.results = results;
				this.matchValue = matchValue;
				this.name = name;
				this.guid = guid;
				this.date = date;
				this.enumerator = enumerator;
				this.StateIndex = stateIndex;
				this.current = current;
			}

			/// <summary>
			/// Returns 1 with a new row in current, or 0 when the list is exhausted. For a
			/// two-tuple list the calls go 0→2 (row 1), 2→2 (row 2), then 2→3 and return 0.
			/// </summary>
			public override int GenerateNext(ref IEnumerable<Doc> next)
			{
				bool moveNext;
				switch (StateIndex)
				{
				// Entering in state 1 skips MoveNext and goes straight to the finishing path
				// below.
				case 1:
					moveNext = false;
					break;
				case 2:
					// Clears the previous row's values before the next MoveNext, so the sequence
					// keeps no reference to finished rows.
					date = null;
					guid = null;
					name = null;
					matchValue = null;
					moveNext = true;
					break;
				// Already finished, so further calls return 0 without touching the disposed
				// enumerator.
				case 3:
					current = null;
					return 0;
				default:
					// First call: the enumerator is taken from the stored list, so an empty list
					// reaches the finishing path on the first call.
					enumerator = ((IEnumerable<Tuple<string, string, string>>)results).GetEnumerator();
					StateIndex = 1;
					moveNext = true;
					break;
				}
				if (moveNext && enumerator.MoveNext())
				{
					matchValue = enumerator.Current;
					// The tuple is laid out as (date, name, guid); the cells below must follow the
					// Date, Name, Guid header order in ResultTableRenderer.
					name = matchValue.Item2;
					guid = matchValue.Item3;
					date = matchValue.Item1;
					// State 2 tells the next call to clear this row's values and advance.
					StateIndex = 2;
					IEnumerable<Doc> cellChildren = FSharpList<Doc>.Cons(Doc.TextNode(date), FSharpList<Doc>.Empty);
					Attr[] array = new Attr[0];
					Elt dateCell = Doc.Element("td", array, cellChildren);
					cellChildren = FSharpList<Doc>.Cons(Doc.TextNode(name), FSharpList<Doc>.Empty);
					array = new Attr[0];
					Elt nameCell = Doc.Element("td", array, cellChildren);
					cellChildren = FSharpList<Doc>.Cons(Doc.TextNode(guid), FSharpList<Doc>.Empty);
					array = new Attr[0];
					Elt guidCell = Doc.Element("td", array, cellChildren);
					// The three buttons share the same class attribute and all capture this row's
					// guid; the first uses BanPlayerAction, the second BanMonthStarter and the
					// third UnbanUserStarter.
					IEnumerable<Doc> actionButtons = FSharpList<Doc>.Cons(ClientDoc.Button("Ban day", FSharpList<Attr>.Cons(Attr.Create("class", "btn btn-secondary"), FSharpList<Attr>.Empty), new BanPlayerAction(guid)), FSharpList<Doc>.Cons(ClientDoc.Button("Ban month", FSharpList<Attr>.Cons(Attr.Create("class", "btn btn-secondary"), FSharpList<Attr>.Empty), new BanMonthStarter(guid)), FSharpList<Doc>.Cons(ClientDoc.Button("Clear", FSharpList<Attr>.Cons(Attr.Create("class", "btn btn-secondary"), FSharpList<Attr>.Empty), new UnbanUserStarter(guid)), FSharpList<Doc>.Empty)));
					array = new Attr[0];
					// The actions cell goes last, to match the "Actions" header column.
					IEnumerable<Doc> rowChildren = FSharpList<Doc>.Cons(dateCell, FSharpList<Doc>.Cons(nameCell, FSharpList<Doc>.Cons(guidCell, FSharpList<Doc>.Cons(Doc.Element("td", array, actionButtons), FSharpList<Doc>.Empty))));
					array = new Attr[0];
					this.current = Doc.Element("tr", array, rowChildren);
					return 1;
				}
				// The finished state is set before Dispose, so Close and CheckClose see the
				// sequence as done even if Dispose throws.
				StateIndex = 3;
				LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Tuple<string, string, string>>>(enumerator);
				enumerator = null;
				current = null;
				return 0;
			}

			/// <summary>
			/// Disposes the enumerator if iteration had started. Any exception from Dispose is
			/// caught and rethrown after the loop.
			/// </summary>
			public override void Close()
			{
				Exception ex = null;
				while (true)
				{
					// State 3 is set in the try before Dispose runs, so the loop ends after one
					// pass even when Dispose throws.
					if (StateIndex == 3)
					{
						break;
					}
					try
					{
						// In state 0 no enumerator exists yet, so only the state and current are
						// reset.
						if (StateIndex != 0)
						{
							StateIndex = 3;
							LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Tuple<string, string, string>>>(enumerator);
						}
						StateIndex = 3;
						current = null;
					}
					catch (Exception ex2)
					{
						ex = ex2;
					}
				}
				if (ex != null)
				{
					throw ex;
				}
			}

			/// <summary>
			/// True only in states 1 and 2, the states in which an enumerator is open and Close has
			/// work to do.
			/// </summary>
			public override bool CheckClose
			{
				get
				{
					switch (StateIndex)
					{
					case 0:
					case 3:
						return false;
					default:
						return true;
					}
				}
			}

			[DebuggerNonUserCode]
			public override Doc LastGenerated
			{
				get
				{
					return current;
				}
			}

			/// <summary>
			/// Each fresh enumerator starts at state 0 over the same list, so enumerating again
			/// rebuilds every row from the start.
			/// </summary>
			[DebuggerNonUserCode]
			public override IEnumerator<Doc> GetFreshEnumerator()
			{
				return new ResultRowsSequence(results, null, null, null, null, null, 0, null);
			}
		}

		/// <summary>
		/// Maps a result list to a "table" element with a thead of four fixed headers and a tbody
		/// of rows.
		/// </summary>
		[Serializable]
		internal sealed class ResultTableRenderer : FSharpFunc<FSharpList<Tuple<string, string, string>>, Elt>
		{
			[DebuggerNonUserCode]
			internal ResultTableRenderer()
			{
			}

			public override Elt Invoke(FSharpList<Tuple<string, string, string>> results)
			{
				FSharpList<Attr> attrs = FSharpList<Attr>.Cons(Attr.Create("class", "table"), FSharpList<Attr>.Empty);
				IEnumerable<Doc> headerText = FSharpList<Doc>.Cons(Doc.TextNode("Date"), FSharpList<Doc>.Empty);
				Attr[] array = new Attr[0];
				Elt dateHeader = Doc.Element("th", array, headerText);
				headerText = FSharpList<Doc>.Cons(Doc.TextNode("Name"), FSharpList<Doc>.Empty);
				array = new Attr[0];
				Elt nameHeader = Doc.Element("th", array, headerText);
				headerText = FSharpList<Doc>.Cons(Doc.TextNode("Guid"), FSharpList<Doc>.Empty);
				array = new Attr[0];
				Elt guidHeader = Doc.Element("th", array, headerText);
				headerText = FSharpList<Doc>.Cons(Doc.TextNode("Actions"), FSharpList<Doc>.Empty);
				array = new Attr[0];
				IEnumerable<Doc> headerCells = FSharpList<Doc>.Cons(dateHeader, FSharpList<Doc>.Cons(nameHeader, FSharpList<Doc>.Cons(guidHeader, FSharpList<Doc>.Cons(Doc.Element("th", array, headerText), FSharpList<Doc>.Empty))));
				array = new Attr[0];
				IEnumerable<Doc> headerRows = FSharpList<Doc>.Cons(Doc.Element("tr", array, headerCells), FSharpList<Doc>.Empty);
				array = new Attr[0];
				Elt head = Doc.Element("thead", array, headerRows);
				// ToList walks the whole sequence at once, so every row and button is built here;
				// an empty list gives an empty tbody.
				FSharpList<Doc> children = SeqModule.ToList<Doc>(new ResultRowsSequence(results, null, null, null, null, null, 0, null));
				array = new Attr[0];
				IEnumerable<Doc> tableChildren = FSharpList<Doc>.Cons(head, FSharpList<Doc>.Cons(Doc.Element("tbody", array, children), FSharpList<Doc>.Empty));
				return Doc.Element("table", attrs, tableChildren);
			}
		}

		/// <summary>
		/// Continuation that stores a fetched result list in the shared results Var.
		/// </summary>
		[Serializable]
		internal sealed class ResultsVarSetter : FSharpFunc<FSharpList<Tuple<string, string, string>>, FSharpAsync<Unit>>
		{
			[DebuggerNonUserCode]
			internal ResultsVarSetter()
			{
			}

			public override FSharpAsync<Unit> Invoke(FSharpList<Tuple<string, string, string>> results)
			{
				// Var.Set updates every view bound to SearchView.ResultRows, so the table re-renders with the
				// new list.
				Var.Set<FSharpList<Tuple<string, string, string>>>(Search.SearchView.ResultRows, results);
				// Zero is an async that completes with unit, so this continuation finishes as soon
				// as the Var is set.
				return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
			}
		}

		/// <summary>
		/// Runs the result-fetching computation, then passes its list to the binder, which is
		/// ResultsVarSetter when built by the search workflow.
		/// </summary>
		[Serializable]
		internal sealed class ResultsBindStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpAsync<FSharpList<Tuple<string, string, string>>> computation;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<FSharpList<Tuple<string, string, string>>, FSharpAsync<Unit>> binder;

			[DebuggerNonUserCode]
			internal ResultsBindStep(FSharpAsync<FSharpList<Tuple<string, string, string>>> computation, FSharpFunc<FSharpList<Tuple<string, string, string>>, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
			{
				return AsyncPrimitives.Bind<Unit, FSharpList<Tuple<string, string, string>>>(ctxt, computation, binder);
			}
		}

		[Serializable]
		internal sealed partial class SearchWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			[DebuggerNonUserCode]
			internal SearchWorkflow()
			{
			}
		}
	}
}
