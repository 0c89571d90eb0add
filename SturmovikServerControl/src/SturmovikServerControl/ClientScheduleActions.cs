/*
 * Client-side handlers for a server schedule page, written as F# function objects over FSharpAsync
 * primitives. Each Action class's Invoke wraps a workflow in Delay and starts it without waiting.
 * Each workflow calls a Server method that returns an FSharpAsync, then binds the result to a
 * small function object that writes into a reactive Var or hands it to a status handler.
 * AddEntryWorkflow reads the form Vars, picks a scheduling call from the tag of vChoice, and then
 * runs a refresh of the schedule list. The Bind step classes wrap AsyncPrimitives.Bind so that a
 * continuation receives the computation's result.
 */
namespace SturmovikServerControl
{
  using System;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;
  using WebSharper.UI.Next;

  public static partial class Client
  {
    internal sealed partial class AddEntryWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      /// <summary>
      /// Runs when the delayed workflow starts, so it sees the Var values current at that moment.
      /// Time and instance are read for every choice; message, reason and mission are read only in
      /// the branch that uses them. Tag 0, or any tag not listed, falls to the mission branch. Each
      /// branch pairs the Server call's async with a result handler that is given vStatus.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        var time = vTime.Value;
        var serverInstance = vInstance.Value;
        FSharpAsync<Unit> act;
        switch(vChoice.Value.Tag) {
          case 2: { // broadcast
            string message = vBroadcast.Value;
            var r = Server.scheduleBroadcast(serverInstance, time, message);
            act = AsyncPrimitives.MakeAsync<Unit>( new BindBroadcastResultAsync( r, new BroadcastScheduleResultHandler( vStatus ) ) );
          }; break;
          case 1: { // terminate
            string reason = vReason.Value;
            var r = Server.scheduleShutdown(serverInstance, time, reason);
            act = AsyncPrimitives.MakeAsync<Unit>( new BindShutdownResultAsync( r, new ShutdownScheduleResultHandler( vStatus ) ) );
          }; break;
          case 3: { // reset
            var r = Server.scheduleCampaignReset(serverInstance, time);
            act = AsyncPrimitives.MakeAsync<Unit>( new BindCampaignStateResetResultAsync( r, new CampaignStateResetResultHandler( vStatus ) ) );
          }; break;
          case 4: { // campaign
            var r = Server.scheduleCampaign(serverInstance, time);
            act = AsyncPrimitives.MakeAsync<Unit>( new BindCampaignEngineStartResultAsync( r, new CampaignEngineStartResultHandler( vStatus ) ) );
          }; break;
          default: { // mission
            string mission = vMission.Value;
            var r = Server.scheduleMission(serverInstance, time, mission);
            act = AsyncPrimitives.MakeAsync<Unit>( new BindScheduleResultAsync( r, new MissionScheduleResultHandler( vStatus ) ) );
          }; break;
        }
        // Delay postpones calling ScheduleFetcher until the sequence actually reaches this step,
        // which comes after act.
        FSharpAsync<Unit> refresh = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>( new ScheduleFetcher( vList ) );
        FSharpFunc<Unit, FSharpAsync<Unit>> thenRefresh = new ConstantAsync( refresh );
        // The combined async runs the scheduling request first and the list refresh second. The
        // list therefore reloads after the request rather than racing it.
        return AsyncPrimitives.MakeAsync<Unit>( new SequenceAsync( act, thenRefresh ) );
      }
    }

    /// <summary>
    /// Handler for adding a schedule entry. It holds the form's Vars and passes every one of them
    /// to AddEntryWorkflow.
    /// </summary>
    internal sealed class AddEntryAction : FSharpFunc<Unit, Unit>
    {
      public Var<string> vInstance;
      public Var<string> vTime;
      public Var<string> vMission;
      public Var<string> vReason;
      public Var<string> vBroadcast;
      /// <summary>
      /// Receives the outcome text through whichever result handler the chosen branch creates.
      /// </summary>
      public Var<string> vStatus;
      /// <summary>
      /// The same list type is used by the refresh classes below, and a refresh replaces the value
      /// of this Var.
      /// </summary>
      public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;
      /// <summary>
      /// Its Tag, not its value, selects the branch in AddEntryWorkflow.
      /// </summary>
      public Var<ScheduledEvent> vChoice;

      internal AddEntryAction(Var<string> vInstance, Var<string> vTime, Var<string> vMission, Var<string> vReason, Var<string> vBroadcast, Var<string> vStatus, Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList, Var<ScheduledEvent> vChoice)
      {
        this.vInstance = vInstance;
        this.vTime = vTime;
        this.vMission = vMission;
        this.vReason = vReason;
        this.vBroadcast = vBroadcast;
        this.vStatus = vStatus;
        this.vList = vList;
        this.vChoice = vChoice;
      }

      public override Unit Invoke(Unit unitVar)
      {
        // Delay makes AddEntryWorkflow read the inputs when the work starts rather than when it is
        // built.
        var work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>( new AddEntryWorkflow(vInstance, vTime, vMission, vReason, vBroadcast, vStatus, vList, vChoice) );
        // Start does not wait, so Invoke returns at once while the work runs. The null argument
        // means no cancellation token is supplied.
        FSharpAsync.Start(work, null);
        // Unit is represented by null on this side.
        return null;
      }
    }

    /// <summary>
    /// Ends an async by reporting success with the unit value (null) to the activation's success
    /// continuation.
    /// </summary>
    internal sealed class SuccessUnitContinuation : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      internal SuccessUnitContinuation()
      {
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return ctxt.OnSuccess(null);
      }
    }

    /// <summary>
    /// Binder that ignores the unit it receives and returns an async that completes immediately
    /// with unit.
    /// </summary>
    internal sealed class FinishAsyncUnit : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      internal FinishAsyncUnit()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit result)
      {
        return AsyncPrimitives.MakeAsync<Unit>( new SuccessUnitContinuation() );
      }
    }

    /// <summary>
    /// Runs computation and feeds its unit result to binder. The activation ctxt carries the
    /// continuations, so binder's async finishes the whole step.
    /// </summary>
    internal sealed class BindUnitAsyncStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<Unit> computation;
      public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

      internal BindUnitAsyncStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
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
    /// Sends the termination request and completes once the Server's async finishes. Binding to
    /// FinishAsyncUnit gives the workflow a unit result. It has no status or list update.
    /// </summary>
    internal sealed class RequestTerminationWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      internal RequestTerminationWorkflow()
      {
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        var t = Server.requestTermination();
        FSharpFunc<Unit, FSharpAsync<Unit>> finish = new FinishAsyncUnit();
        return AsyncPrimitives.MakeAsync<Unit>( new BindUnitAsyncStep( t, finish ) );
      }
    }

    /// <summary>
    /// Handler that starts the termination request without waiting and without reporting any
    /// outcome.
    /// </summary>
    internal sealed class RestartAction : FSharpFunc<Unit, Unit>
    {
      internal RestartAction()
      {
      }

      public override Unit Invoke(Unit unitVar)
      {
        var work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>( new RequestTerminationWorkflow() );
        FSharpAsync.Start(work, null);
        return null;
      }
    }

    /// <summary>
    /// Continuation for the server-time fetch: it stores the returned string in vTime. Zero then
    /// yields an already completed unit async.
    /// </summary>
    internal sealed class SetTimeFromNow : FSharpFunc<string, FSharpAsync<Unit>>
    {
      public Var<string> vTime;

      internal SetTimeFromNow(Var<string> vTime)
      {
        this.vTime = vTime;
      }

      /// <summary>
      /// Whatever string arrives, including an empty one, replaces the current vTime value
      /// unchanged.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(string now)
      {
        Var.Set<string>(vTime, now);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// The string result of computation is passed to binder. In Bind&lt;Unit, string&gt;, the first
    /// type argument is this step's result and the second is the computation's.
    /// </summary>
    internal sealed class BindNowTimeAsyncStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<string> computation;
      public FSharpFunc<string, FSharpAsync<Unit>> binder;

      internal BindNowTimeAsyncStep(FSharpAsync<string> computation, FSharpFunc<string, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, string>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Asks the server for its current time and routes the string to SetTimeFromNow, so the time
    /// field is filled from the server and not from the client clock.
    /// </summary>
    internal sealed class FetchNowWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Var<string> vTime;

      internal FetchNowWorkflow(Var<string> vTime)
      {
        this.vTime = vTime;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        var res = Server.getNow();
        FSharpFunc<string, FSharpAsync<Unit>> setTime = new SetTimeFromNow(vTime);
        return AsyncPrimitives.MakeAsync<Unit>( new BindNowTimeAsyncStep( res, setTime ) );
      }
    }

    /// <summary>
    /// Handler that starts FetchNowWorkflow without waiting. The field updates later, once the
    /// server answers.
    /// </summary>
    internal sealed class GetServerTimeAction : FSharpFunc<Unit, Unit>
    {
      public Var<string> vTime;

      internal GetServerTimeAction(Var<string> vTime)
      {
        this.vTime = vTime;
      }

      public override Unit Invoke(Unit unitVar)
      {
        var work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>( new FetchNowWorkflow(vTime) );
        FSharpAsync.Start(work, null);
        return null;
      }
    }

    /// <summary>
    /// Replaces the whole list Var with the fetched list rather than merging. An empty list clears
    /// the shown schedule.
    /// </summary>
    internal sealed class SetScheduleList : FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>>
    {
      public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

      internal SetScheduleList(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
      {
        this.vList = vList;
      }

      public override FSharpAsync<Unit> Invoke(FSharpList<Tuple<Tuple<string, int>, string, string>> l)
      {
        Var.Set<FSharpList<Tuple<Tuple<string, int>, string, string>>>(vList, l);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Same Bind wrapper as BindNowTimeAsyncStep, but the computation yields the schedule list.
    /// </summary>
    internal sealed class BindScheduleListAsyncStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation;
      public FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder;

      internal BindScheduleListAsyncStep(FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation, FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, FSharpList<Tuple<Tuple<string, int>, string, string>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Fetches the scheduled entries and stores them in vList through SetScheduleList.
    /// </summary>
    internal sealed class FetchScheduleWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

      internal FetchScheduleWorkflow(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
      {
        this.vList = vList;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        var v = Server.listScheduledMissions();
        FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> setList = new SetScheduleList(vList);
        return AsyncPrimitives.MakeAsync<Unit>( new BindScheduleListAsyncStep( v, setList ) );
      }
    }

    /// <summary>
    /// Handler for a manual reload of the schedule. It starts FetchScheduleWorkflow without
    /// waiting.
    /// </summary>
    internal sealed class RefreshAction : FSharpFunc<Unit, Unit>
    {
      public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

      internal RefreshAction(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
      {
        this.vList = vList;
      }

      public override Unit Invoke(Unit unitVar)
      {
        var work = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>( new FetchScheduleWorkflow(vList) );
        FSharpAsync.Start(work, null);
        return null;
      }
    }

    /// <summary>
    /// Does the same as SetScheduleList: it overwrites vList with the fetched list. It is the
    /// continuation used by RefreshScheduleWorkflow.
    /// </summary>
    internal sealed class ApplyFetchedScheduleList : FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>>
    {
      public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

      internal ApplyFetchedScheduleList(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
      {
        this.vList = vList;
      }

      public override FSharpAsync<Unit> Invoke(FSharpList<Tuple<Tuple<string, int>, string, string>> l)
      {
        Var.Set<FSharpList<Tuple<Tuple<string, int>, string, string>>>(vList, l);
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Bind wrapper that passes the fetched list to ApplyFetchedScheduleList.
    /// </summary>
    internal sealed class BindApplyScheduleAsyncStep : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
      public FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation;
      public FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder;

      internal BindApplyScheduleAsyncStep(FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation, FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
      {
        return AsyncPrimitives.Bind<Unit, FSharpList<Tuple<Tuple<string, int>, string, string>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Fetches the schedule and stores it in vList. Because it accepts a unit argument, it can
    /// serve as the continuation after an earlier unit step.
    /// </summary>
    internal sealed class RefreshScheduleWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

      internal RefreshScheduleWorkflow(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
      {
        this.vList = vList;
      }

      /// <summary>
      /// The unit from the previous step carries no data and is not used.
      /// </summary>
      public override FSharpAsync<Unit> Invoke(Unit previous)
      {
        var v = Server.listScheduledMissions();
        FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> setList = new ApplyFetchedScheduleList(vList);
        return AsyncPrimitives.MakeAsync<Unit>( new BindApplyScheduleAsyncStep( v, setList ) );
      }
    }
  }
}
