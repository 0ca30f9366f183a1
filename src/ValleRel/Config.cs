/*
 * Builds two deferred async workflows that configure an adapter through the command function cf
 * and return the CAN state that results. ELM runs a hard reset and eight option setters. Only if
 * that chain yields Ok does it send eight cacheable CAN properties in a fixed order and then set
 * flow-control mode 1, returning Ok with an ELMCANState or an Error status. CYREZA sends a timeout
 * and an auto-TTP setting and builds an STNCANState without ever producing Error. Each stage is a
 * small function object: a sender issues one command and hands a bind step two things, the pending
 * async and the next sender. That next sender already holds every earlier result in its fields, so
 * the values pile up link by link until the last link builds the state. The state shared across
 * runs is limited to cf and the two static invoker instances put into every ELMCANState.
 */
namespace ValleRel
{
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Collections;
  using System;
  using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
  
  /// <summary>
  /// The Module flag lets F# callers treat this static class as a module, so they call Config.ELM
  /// and Config.CYREZA like plain module functions.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class Config
  {
    /// <summary>
    /// Adapts ELMCANStates.directState to the two-argument closure type that ELMCANState expects. One
    /// shared instance serves every state built here.
    /// </summary>
    [Serializable]
    internal sealed class DirectStateInvoker : OptimizedClosures.FSharpFunc<ValleRel.ELM.CAN.ELMCANState, ValleRel.ELM.CAN.ECUTarget, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// Has no fields to set. The only instance this class creates is DirectStateInstance below.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      internal DirectStateInvoker()
      {
      }

      /// <summary>
      /// Deriving from the two-argument OptimizedClosures base lets a caller pass both the state
      /// and the target in one call, so no partial application is needed. That two-argument shape
      /// is what the ELMCANState constructor slot requires.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(ValleRel.ELM.CAN.ELMCANState x, ValleRel.ELM.CAN.ECUTarget tgt)
      {
        // Forwards both arguments unchanged and returns the async from directState. Nothing is
        // sent until that async is started.
        return ValleRel.ELM.CAN.ELMCANStates.directState(x, tgt);
      }

      /// <summary>
      /// Stateless, so one instance can be shared by every ELMCANState that AutoFormatStateBuilder
      /// creates, across all runs of ELM.
      /// </summary>
      internal static readonly DirectStateInvoker DirectStateInstance = new DirectStateInvoker();
    }

    /// <summary>
    /// Wraps ELMCANStates.gmBroadcastState as a one-argument F# function. It is the counterpart of
    /// DirectStateInvoker, but it takes only the state and no ECU target.
    /// </summary>
    [Serializable]
    internal sealed class GmBroadcastStateInvoker : FSharpFunc<ValleRel.ELM.CAN.ELMCANState, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// Parameterless and field-free. GmBroadcastStateInstance is the only place this class is
      /// instantiated.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      internal GmBroadcastStateInvoker()
      {
      }

      /// <summary>
      /// Receives only the current state, so the broadcast path has no target argument to choose.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(ValleRel.ELM.CAN.ELMCANState x)
      {
        // Returns the async from gmBroadcastState without running it. The caller decides when it
        // starts.
        return ValleRel.ELM.CAN.ELMCANStates.gmBroadcastState(x);
      }

      /// <summary>
      /// A single static instance is reused for every ELMCANState, so this class must stay without
      /// state.
      /// </summary>
      internal static readonly GmBroadcastStateInvoker GmBroadcastStateInstance = new GmBroadcastStateInvoker();
    }

    /// <summary>
    /// Completes an async at once with a value fixed at construction. AutoFormatStateBuilder uses
    /// it to return the finished ELMCANState as the result of the whole cache chain.
    /// </summary>
    [Serializable]
    internal sealed class StateSuccessContinuation : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      /// <summary>
      /// Holds the finished state so that the async can complete with it straight away, without any
      /// further adapter traffic.
      /// </summary>
      public ValleRel.ELM.CAN.ELMCANState canState;

      /// <summary>
      /// AutoFormatStateBuilder is the only caller, and it passes in the state it has just built.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      internal StateSuccessContinuation(ValleRel.ELM.CAN.ELMCANState canState)
      {
        this.canState = canState;
      }

      /// <summary>
      /// The context carries the continuations of the enclosing bind. Invoking this hands the state
      /// to whatever runs after makeELMCANStates, which is FlowControlModeSender.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        // Success resumes the context's success continuation with canState. No command is sent and
        // nothing is awaited at this point.
        return AsyncActivation<ValleRel.ELM.CAN.ELMCANState>.Success(ctxt, canState);
      }
    }

    /// <summary>
    /// Collects the results of all eight cacheable sends and builds the ELMCANState from them.
    /// </summary>
    [Serializable]
    internal sealed class AutoFormatStateBuilder : FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// Header result from HeaderSender's send. It has passed unchanged through six senders before
      /// it reaches this field.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      /// <summary>
      /// Flow-control header result, first captured by FcHeaderSender's binder, CanFilterSender.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr;

      /// <summary>
      /// Filter result, first captured as the argument of CanMaskSender.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt;

      /// <summary>
      /// Mask result, first received by CanAddressSender.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask;

      /// <summary>
      /// AE address result, first received by CanResponseIdSender.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae;

      /// <summary>
      /// Response ID result, first received by DisplayHeaderToggleSender.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> respid;

      /// <summary>
      /// Display-header toggle result, which AutoFormatToggleSender receives and passes here. Only
      /// the auto-format result arrives later, as the argument of Invoke.
      /// </summary>
      public Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle> hdrs;

      /// <summary>
      /// Only AutoFormatToggleSender constructs this builder. Its seven values, together with the
      /// auto-format result, are the eight cached properties the state needs.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      internal AutoFormatStateBuilder(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> respid, Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle> hdrs)
      {
        this.hdr = hdr;
        this.fchdr = fchdr;
        this.filt = filt;
        this.mask = mask;
        this.ae = ae;
        this.respid = respid;
        this.hdrs = hdrs;
      }

      /// <summary>
      /// Last link of the cache chain. It runs after auto format has been sent, and it receives
      /// every earlier property through the fields of the senders before it.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle> autocf)
      {
        // These arguments are positional, and the first six share one type. Swapping hdr, fchdr,
        // filt, mask, ae or respid would still compile but would put the wrong cached value in the
        // wrong slot. Keep this order matched to the ELMCANState constructor.
        ValleRel.ELM.CAN.ELMCANState canState = new ValleRel.ELM.CAN.ELMCANState(hdr, fchdr, filt, mask, ae, respid, hdrs, autocf, DirectStateInvoker.DirectStateInstance, GmBroadcastStateInvoker.GmBroadcastStateInstance);
        // Wrapping the continuation makes the builder return an async, which AsyncPrimitives.Bind
        // requires of a binder. It completes without delay because the state is already fully
        // built.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new StateSuccessContinuation(canState));
      }
    }

    /// <summary>
    /// Used by AutoFormatToggleSender. It pairs the auto-format-on send with an
    /// AutoFormatStateBuilder, so the builder runs only once that send has finished.
    /// </summary>
    [Serializable]
    internal sealed class AutoFormatBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      /// <summary>
      /// The pending auto-format send. Bind starts it when this step is invoked. The
      /// DebuggerBrowsable setting hides this field and binder from debugger variable windows.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation;

      /// <summary>
      /// The AutoFormatStateBuilder that holds the seven earlier results and receives the
      /// auto-format result.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      /// <summary>
      /// Holds the two parts only. Nothing is started until Invoke runs inside an async context.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      internal AutoFormatBindStep(FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation, FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// ctxt belongs to the async made by MakeAsync in AutoFormatToggleSender, so the state
      /// produced by binder completes that async.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        // Bind starts computation, passes its CacheableProp to binder and continues with binder's
        // async in ctxt. If computation throws or is cancelled, binder is never called and the
        // outcome goes to ctxt.
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Links the cache chain. It receives the display-header result, sends auto format On, and
    /// passes every value gathered so far on to AutoFormatStateBuilder.
    /// </summary>
    [Serializable]
    internal sealed class AutoFormatToggleSender : FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// The command function shared by every link. It takes a command string and yields either the
      /// response lines or an exception.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      /// <summary>
      /// Five CAN ID results, from the header through the AE address, arrive here from
      /// DisplayHeaderToggleSender and are passed on to AutoFormatStateBuilder unchanged.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae;

      /// <summary>
      /// The response ID result. DisplayHeaderToggleSender got it as its own Invoke argument and
      /// stored it here.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> respid;

      /// <summary>
      /// Called only by DisplayHeaderToggleSender, which adds its own argument respid to the five
      /// CAN ID results it already holds.
      /// </summary>
      [System.Diagnostics.DebuggerNonUserCode]
      internal AutoFormatToggleSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> respid)
      {
        this.cf = cf;
        this.hdr = hdr;
        this.fchdr = fchdr;
        this.filt = filt;
        this.mask = mask;
        this.ae = ae;
        this.respid = respid;
      }

      /// <summary>
      /// hdrs is the result of the display-header Off send. It is not stored here and is passed
      /// straight into the next builder's constructor.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle> hdrs)
      {
        // Only builds the pending send from a fresh cacheable for auto format On. It runs once
        // AutoFormatBindStep is invoked inside the async.
        FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation = ValleRel.ELM.Commands.getNewAutoFormatOnOffCacheable(cf, PELVALIN.Communications.CYREZA.Toggle.On).Send;
        // The argument order here must match AutoFormatStateBuilder's constructor, and hdrs comes
        // last because it is the newest result.
        FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new AutoFormatStateBuilder(hdr, fchdr, filt, mask, ae, respid, hdrs);
        // The returned async ends with the ELMCANState that AutoFormatStateBuilder produces.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new AutoFormatBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by DisplayHeaderToggleSender, despite its name. Its computation is the display-header
    /// Off send and its binder is an AutoFormatToggleSender. Its shape matches AutoFormatBindStep.
    /// </summary>
    [Serializable]
    internal sealed class AutoFormatBindAwaiter : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal AutoFormatBindAwaiter(FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation, FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// When invoked, the display-header send runs first. Its toggle result then becomes the hdrs
      /// argument of AutoFormatToggleSender.Invoke.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Receives the response ID result and sends display headers Off. Headers are switched off
    /// before auto format is switched on; AutoFormatToggleSender performs that second step.
    /// </summary>
    [Serializable]
    internal sealed class DisplayHeaderToggleSender : FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// The command function, passed on to AutoFormatToggleSender so the auto-format send uses the
      /// same channel.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask;

      /// <summary>
      /// AE address result, stored by CanResponseIdSender when it built this sender.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae;

      [System.Diagnostics.DebuggerNonUserCode]
      internal DisplayHeaderToggleSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae)
      {
        this.cf = cf;
        this.hdr = hdr;
        this.fchdr = fchdr;
        this.filt = filt;
        this.mask = mask;
        this.ae = ae;
      }

      /// <summary>
      /// respid is the response ID result. It is not used here and goes into the constructor of
      /// AutoFormatToggleSender.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> respid)
      {
        // The display-header command is prepared with Toggle.Off. The cached value later stored in
        // the state is the CacheableProp this send returns.
        FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation = ValleRel.ELM.Commands.getNewDisplayHeaderOnOffCacheable(cf, PELVALIN.Communications.CYREZA.Toggle.Off).Send;
        // Six earlier results plus cf travel on. The display-header result is still missing, and
        // this send supplies it.
        FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new AutoFormatToggleSender(cf, hdr, fchdr, filt, mask, ae, respid);
        // Wraps the bind so that nothing is sent to the adapter until the enclosing async reaches
        // this point.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new AutoFormatBindAwaiter(computation, binder));
      }
    }

    /// <summary>
    /// Used by CanResponseIdSender. It pairs the response ID send with a DisplayHeaderToggleSender,
    /// which receives that result as respid.
    /// </summary>
    [Serializable]
    internal sealed class DisplayHeaderBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal DisplayHeaderBindStep(FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation, FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// The response ID CacheableProp flows into DisplayHeaderToggleSender.Invoke, and the
      /// remaining chain then runs inside ctxt.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Receives the AE address result. It then asks for a response ID with a null value, so no
    /// specific ID is requested for that slot.
    /// </summary>
    [Serializable]
    internal sealed class CanResponseIdSender : FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// The command function, used here for the response ID send and passed along for every later
      /// send.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt;

      /// <summary>
      /// Mask result, received by CanAddressSender as its Invoke argument and stored here by its
      /// constructor.
      /// </summary>
      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanResponseIdSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask)
      {
        this.cf = cf;
        this.hdr = hdr;
        this.fchdr = fchdr;
        this.filt = filt;
        this.mask = mask;
      }

      /// <summary>
      /// ae is the AE address result. Like every link, this one stores the previous result instead
      /// of checking it.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> ae)
      {
        // A null value passed as an F# option means None.
        FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation = ValleRel.ELM.Commands.getNewCANResponseIDCacheable(cf, null).Send;
        // The new sender takes five CAN ID results. One is added at each step: the header, the
        // flow-control header, the filter, the mask and now ae.
        FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new DisplayHeaderToggleSender(cf, hdr, fchdr, filt, mask, ae);
        // The returned async resolves to the final ELMCANState only after every remaining link has
        // run.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new DisplayHeaderBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by CanAddressSender. It pairs the AE address send with a CanResponseIdSender.
    /// </summary>
    [Serializable]
    internal sealed class CanResponseIdBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanResponseIdBindStep(FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation, FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      /// <summary>
      /// Runs the AE address send and passes its result to CanResponseIdSender as ae.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Receives the mask result and requests the AE address with a null value, which is None as an
    /// F# option, in the same way as the response ID.
    /// </summary>
    [Serializable]
    internal sealed class CanAddressSender : FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// Command function for the AE address send and all later links.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanAddressSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt)
      {
        this.cf = cf;
        this.hdr = hdr;
        this.fchdr = fchdr;
        this.filt = filt;
      }

      /// <summary>
      /// mask is the mask result from CanMaskSender's send. It is only passed forward.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> mask)
      {
        // As with the response ID, the null argument is None, so no address value is given to the
        // cacheable.
        FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation = ValleRel.ELM.Commands.getNewCANAEAddressCacheable(cf, null).Send;
        // CanResponseIdSender receives the header, flow-control header, filter and mask results,
        // and later adds ae itself.
        FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new CanResponseIdSender(cf, hdr, fchdr, filt, mask);
        // Nothing goes to the adapter until the enclosing async invokes CanResponseIdBindStep.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new CanResponseIdBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by CanMaskSender. It pairs the mask send with a CanAddressSender, which receives the
    /// mask result.
    /// </summary>
    [Serializable]
    internal sealed class CanAddressBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanAddressBindStep(FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation, FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Receives the filter result and sends an 11-bit mask.
    /// </summary>
    [Serializable]
    internal sealed class CanMaskSender : FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// Command function, passed on unchanged to every later sender.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanMaskSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr)
      {
        this.cf = cf;
        this.hdr = hdr;
        this.fchdr = fchdr;
      }

      /// <summary>
      /// filt is the filter result. The next sender takes it as its fourth constructor argument.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> filt)
      {
        // The mask is built with Make11bitMask, not Make11bitID, so it is constructed as a mask,
        // unlike the IDs used for the header, the flow-control header and the filter.
        FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation = ValleRel.ELM.Commands.getNewCANMaskCacheable(cf, ValleRel.ELM.CAN.CANID.Make11bitMask(2032)).Send;
        // Three CAN ID results travel on here: header, flow-control header and filter.
        FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new CanAddressSender(cf, hdr, fchdr, filt);
        // Returns without sending anything. The mask command goes out when CanAddressBindStep is
        // run.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new CanAddressBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by CanFilterSender. It pairs the filter send with a CanMaskSender.
    /// </summary>
    [Serializable]
    internal sealed class CanMaskBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanMaskBindStep(FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation, FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Receives the flow-control header result and sends the CAN filter.
    /// </summary>
    [Serializable]
    internal sealed class CanFilterSender : FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// Command function, also used by CanMaskSender for the mask send.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      public Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanFilterSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr)
      {
        this.cf = cf;
        this.hdr = hdr;
      }

      /// <summary>
      /// fchdr is the flow-control header result. It is kept for the state but not checked.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> fchdr)
      {
        // The filter uses the same 11-bit ID as the header and the flow-control header. Change all
        // three together.
        FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation = ValleRel.ELM.Commands.getNewCANFilterCacheable(cf, ValleRel.ELM.CAN.CANID.Make11bitID(2016)).Send;
        // CanMaskSender gets the header result from this sender's field and the flow-control
        // result from this call's argument.
        FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new CanMaskSender(cf, hdr, fchdr);
        // The bind step makes the filter send run before CanMaskSender.Invoke.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new CanMaskBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by FcHeaderSender. It pairs the flow-control header send with a CanFilterSender.
    /// </summary>
    [Serializable]
    internal sealed class CanFilterBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanFilterBindStep(FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation, FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Receives the header result and sends the flow-control header.
    /// </summary>
    [Serializable]
    internal sealed class FcHeaderSender : FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// The only field. Nothing was sent before this link apart from the header, whose result
      /// arrives as the Invoke argument.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FcHeaderSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// hdr is the header result from HeaderSender. From here on it rides along in a field of
      /// every sender down to AutoFormatStateBuilder.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>> hdr)
      {
        // Sends the same ID value 2016 as the header. The ID is made with Make11bitID, not with
        // Make11bitMask.
        FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation = ValleRel.ELM.Commands.getNewFCHeaderCacheable(cf, ValleRel.ELM.CAN.CANID.Make11bitID(2016)).Send;
        // CanFilterSender stores hdr and receives the flow-control header result when its Invoke
        // runs.
        FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new CanFilterSender(cf, hdr);
        // The flow-control header send starts only when this async is run inside the chain.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new CanFilterBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by HeaderSender. It pairs the header send with an FcHeaderSender.
    /// </summary>
    [Serializable]
    internal sealed class FcHeaderBindStep : FSharpFunc<AsyncActivation<ValleRel.ELM.CAN.ELMCANState>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FcHeaderBindStep(FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation, FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<ValleRel.ELM.CAN.ELMCANState> ctxt)
      {
        return AsyncPrimitives.Bind<ValleRel.ELM.CAN.ELMCANState, Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Start of the cache chain, in this order: header, flow-control header, filter, mask, AE
    /// address, response ID, display headers, auto format. Each sender passes on the values it has
    /// received plus its own result.
    /// </summary>
    [Serializable]
    internal sealed class HeaderSender : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>>
    {
      /// <summary>
      /// The command function given to makeELMCANStates. Every later link gets it through its
      /// constructor.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal HeaderSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// The unit argument comes from Delay. Invoke runs once for each start of the async, and each
      /// time it creates a new set of sender objects.
      /// </summary>
      public override FSharpAsync<ValleRel.ELM.CAN.ELMCANState> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // This is the same ID used for the flow-control header and the filter below.
        FSharpAsync<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>> computation = ValleRel.ELM.Commands.getNewHeaderCacheable(cf, ValleRel.ELM.CAN.CANID.Make11bitID(2016)).Send;
        // The first link of the chain, so no earlier results exist yet and only cf is passed.
        FSharpFunc<Types.CacheableProp<FSharpOption<ValleRel.ELM.CAN.CANID>>, FSharpAsync<ValleRel.ELM.CAN.ELMCANState>> binder = new FcHeaderSender(cf);
        // Running this async runs all eight cacheable sends in order and yields the built
        // ELMCANState.
        return AsyncPrimitives.MakeAsync<ValleRel.ELM.CAN.ELMCANState>(new FcHeaderBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Setup setter that sends one fixed command string through isCommandOk. Like every setter in
    /// the setup chain, it ignores the status passed in.
    /// </summary>
    [Serializable]
    internal sealed class FlowControlDataSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FlowControlDataSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// previous is the status from CanProtocolSetter. It is not read, so it does not change which
      /// command is sent.
      /// </summary>
      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // This step runs last in the setup chain, after the protocol has been set.
        return ValleRel.ELM.Commands.isCommandOk<string>(cf, "atfcsd300000");
      }
    }

    /// <summary>
    /// Setup setter that selects the CAN protocol. It runs between ResponsesOnSetter and
    /// FlowControlDataSetter.
    /// </summary>
    [Serializable]
    internal sealed class CanProtocolSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanProtocolSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// Ignores previous. The protocol is fixed and is not derived from any earlier status.
      /// </summary>
      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // Selects ISO 15765 CAN with 11-bit identifiers. The 11-bit IDs and the mask sent later
        // assume this protocol.
        return ValleRel.ELM.Commands.setProtocol(cf, PELVALIN.Communications.CYREZA.OBDProtocol.CAN_ISO15765_11bit);
      }
    }

    /// <summary>
    /// Setup setter that sends the "atr" toggle with On through isCommandOkToggle.
    /// </summary>
    [Serializable]
    internal sealed class ResponsesOnSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal ResponsesOnSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // isCommandOkToggle receives the command stem and the toggle separately and returns the
        // status as an async Result.
        return ValleRel.ELM.Commands.isCommandOkToggle(cf, "atr", PELVALIN.Communications.CYREZA.Toggle.On);
      }
    }

    /// <summary>
    /// Setup setter that sets the message length to Long, between EchoOffSetter and
    /// ResponsesOnSetter.
    /// </summary>
    [Serializable]
    internal sealed class MessageLengthLongSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal MessageLengthLongSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // Returns setMessageLength's async without running it. It runs when the surrounding bind
        // reaches it.
        return ValleRel.ELM.Commands.setMessageLength(cf, PELVALIN.Communications.CYREZA.MessageLength.Long);
      }
    }

    /// <summary>
    /// Setup setter that sends the "ate" toggle with Off.
    /// </summary>
    [Serializable]
    internal sealed class EchoOffSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal EchoOffSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // Same helper as ResponsesOnSetter, but with a different stem and with Toggle.Off.
        return ValleRel.ELM.Commands.isCommandOkToggle(cf, "ate", PELVALIN.Communications.CYREZA.Toggle.Off);
      }
    }

    /// <summary>
    /// Setup setter that sends the "atl" toggle with Off, after CanFlowControlOnSetter and before
    /// EchoOffSetter.
    /// </summary>
    [Serializable]
    internal sealed class LinefeedOffSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal LinefeedOffSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // Ignores the previous status, as all setters here do.
        return ValleRel.ELM.Commands.isCommandOkToggle(cf, "atl", PELVALIN.Communications.CYREZA.Toggle.Off);
      }
    }

    /// <summary>
    /// Setup setter that sends the "atcfc" toggle with On. It is the second setter after the reset.
    /// </summary>
    [Serializable]
    internal sealed class CanFlowControlOnSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanFlowControlOnSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // Uses isCommandOkToggle with Toggle.On, like ResponsesOnSetter.
        return ValleRel.ELM.Commands.isCommandOkToggle(cf, "atcfc", PELVALIN.Communications.CYREZA.Toggle.On);
      }
    }

    /// <summary>
    /// Setup setter that disables adaptive timing. It is the innermost setter and sits closest to
    /// hardReset.
    /// </summary>
    [Serializable]
    internal sealed class AdaptiveTimingDisabledSetter : FSharpFunc<PELVALIN.Communications.CYREZA.ELMStatus, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal AdaptiveTimingDisabledSetter(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// previous here is the status from hardReset. Like every other setter, this one does not
      /// read it.
      /// </summary>
      public override FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(PELVALIN.Communications.CYREZA.ELMStatus previous)
      {
        // This step runs first after the hard reset.
        return ValleRel.ELM.Commands.setAdaptiveTimingMode(cf, PELVALIN.Communications.CYREZA.AdaptiveMode.Disabled);
      }
    }

    /// <summary>
    /// Ok path of FcInitResultBinder. It completes with the state, and no further command is sent.
    /// </summary>
    [Serializable]
    internal sealed class CanStateResultReturn : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>, AsyncReturn>
    {
      /// <summary>
      /// The Ok result holding the built state. FcInitResultBinder creates this step only when
      /// flow-control mode was accepted.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanStateResultReturn(FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value)
      {
        this.value = value;
      }

      /// <summary>
      /// Completes the outer ELM async with value directly, so the caller of ELM receives this Ok
      /// result.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ctxt)
      {
        return AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>.Success(ctxt, value);
      }
    }

    /// <summary>
    /// Error path of FcInitResultBinder. Apart from the value it carries, it behaves exactly like
    /// CanStateResultReturn.
    /// </summary>
    [Serializable]
    internal sealed class CanStateResultReturnCopy : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CanStateResultReturnCopy(FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ctxt)
      {
        return AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>.Success(ctxt, value);
      }
    }

    [Serializable]
    internal sealed class FcInitResultBinder : FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      /// <summary>
      /// The ELMCANState from the cache chain, held until the flow-control mode result shows
      /// whether to return it.
      /// </summary>
      public ValleRel.ELM.CAN.ELMCANState state;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FcInitResultBinder(ValleRel.ELM.CAN.ELMCANState state)
      {
        this.state = state;
      }

      /// <summary>
      /// fcinit is the result of setFCMode with FCMode1. Only its tag and, on failure, its error
      /// value are read.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus> fcinit)
      {
        // Both branches assign value and return at once, so value is never read before it is set.
        FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value;
        // Tag 1 is Error. A failed flow-control mode replaces the fully built state with that
        // error, so the caller never receives a state whose flow-control mode was rejected.
        if (fcinit.Tag == 1)
        {
          // Worked case: fcinit = Error(s) gives Error(s), now typed as a Result over ELMCANState.
          // The state in the field is discarded.
          value = FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>.NewError(fcinit.ErrorValue);
          return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new CanStateResultReturnCopy(value));
        }

        // On success the status value carried by the Ok case is dropped; only the state built from
        // the cached properties is returned.
        value = FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>.NewOk(state);
        // Worked case: fcinit = Ok(s) gives Ok(state). s is not passed on.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new CanStateResultReturn(value));
      }
    }

    /// <summary>
    /// Used by FlowControlModeSender. It pairs the setFCMode call with an FcInitResultBinder for
    /// the state that has just been built.
    /// </summary>
    [Serializable]
    internal sealed class FcInitBindStep : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FcInitBindStep(FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> computation, FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ctxt)
      {
        // Runs the flow-control mode command. Its Result then reaches FcInitResultBinder, which
        // chooses the final Ok or Error.
        return AsyncPrimitives.Bind<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Sets flow-control mode 1 only after all cached properties have been sent. The result is then
    /// checked by FcInitResultBinder.
    /// </summary>
    [Serializable]
    internal sealed class FlowControlModeSender : FSharpFunc<ValleRel.ELM.CAN.ELMCANState, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      /// <summary>
      /// Command function used for the setFCMode call.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FlowControlModeSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// state is the ELMCANState from makeELMCANStates. Every cached property has already been
      /// sent by the time this runs.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(ValleRel.ELM.CAN.ELMCANState state)
      {
        // Prepares the mode command with FCMode1. It is sent only when FcInitBindStep runs.
        FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> computation = ValleRel.ELM.Commands.setFCMode(cf, PELVALIN.Communications.CYREZA.FlowControlMode.FCMode1);
        // The binder keeps state so that the Ok path can return it without querying the adapter
        // again.
        FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder = new FcInitResultBinder(state);
        // The resulting async is the tail of the ELM workflow, and its Result is what ELM's caller
        // finally receives.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new FcInitBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by InitResultChooser on the Ok path. It pairs makeELMCANStates with a
    /// FlowControlModeSender.
    /// </summary>
    [Serializable]
    internal sealed class FlowControlModeBindStep : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<ValleRel.ELM.CAN.ELMCANState> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<ValleRel.ELM.CAN.ELMCANState, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal FlowControlModeBindStep(FSharpAsync<ValleRel.ELM.CAN.ELMCANState> computation, FSharpFunc<ValleRel.ELM.CAN.ELMCANState, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ctxt)
      {
        // Runs the whole cache chain and passes the built state to FlowControlModeSender, which
        // then sets the mode.
        return AsyncPrimitives.Bind<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>, ValleRel.ELM.CAN.ELMCANState>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Passes on the error from the setup chain without touching the adapter again.
    /// </summary>
    [Serializable]
    internal sealed class ErrorResultReturn : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>, AsyncReturn>
    {
      /// <summary>
      /// The Error result built by InitResultChooser from the setup chain's error status.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value;

      [System.Diagnostics.DebuggerNonUserCode]
      internal ErrorResultReturn(FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> value)
      {
        this.value = value;
      }

      /// <summary>
      /// Completes right away with the error, so makeELMCANStates is never started.
      /// </summary>
      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ctxt)
      {
        return AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>.Success(ctxt, value);
      }
    }

    /// <summary>
    /// Binder for the setup chain's Result. It decides whether the CAN properties and the
    /// flow-control mode are sent at all.
    /// </summary>
    [Serializable]
    internal sealed class InitResultChooser : FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal InitResultChooser(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// init is the final Result of the nested setup chain that HardResetSequence builds.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus> init)
      {
        // Declared here but assigned only on the Ok path, because the Error branch returns before
        // using them.
        FSharpAsync<ValleRel.ELM.CAN.ELMCANState> computation;
        FSharpFunc<ValleRel.ELM.CAN.ELMCANState, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder;
        // Tag 1 is the Error case of an F# Result. A failed reset or setup step is passed straight
        // through. In that case no header, filter or toggle commands are sent, and no flow-control
        // mode is set.
        if (init.Tag == 1)
        {
          FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus> error = FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>.NewError(init.ErrorValue);
          // ErrorResultReturn completes at once. The outer async then ends with Error, and the
          // adapter gets no further commands from this run.
          return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new ErrorResultReturn(error));
        }

        // The cached properties are only queried and sent after the whole setup chain has
        // succeeded. The flow-control mode is applied after them, inside FlowControlModeSender.
        computation = makeELMCANStates(cf);
        // FlowControlModeSender will receive the ELMCANState and send FCMode1 through the same cf.
        binder = new FlowControlModeSender(cf);
        // Runs the cache chain first and the flow-control mode after it. The order is fixed by the
        // bind step's computation and binder.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new FlowControlModeBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Used by HardResetSequence. It pairs the nested setup chain with an InitResultChooser.
    /// </summary>
    [Serializable]
    internal sealed class InitResultBindStep : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal InitResultBindStep(FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> computation, FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ctxt)
      {
        // Starts the reset and setup commands and passes their combined Result to
        // InitResultChooser, all within ctxt.
        return AsyncPrimitives.Bind<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Full ELM setup. First the hard reset and option chain runs, then, only if it succeeded, the
    /// cached property chain and the flow-control mode.
    /// </summary>
    [Serializable]
    internal sealed class HardResetSequence : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>>
    {
      /// <summary>
      /// Command function passed to the reset, to every setter, and through InitResultChooser to
      /// the rest of the ELM workflow.
      /// </summary>
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal HardResetSequence(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// Invoked through Delay at each start of the ELM async, so every start builds a new setup
      /// chain and sends a new reset.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // Read this chain from the inside out. hardReset is the innermost computation, so it runs
        // first. Then come adaptive timing disabled, CAN flow control on, linefeed off, echo off,
        // long message length, responses on, the 11-bit CAN protocol, and finally the flow-control
        // send command. Each outer binder receives the status of the step before it. Moving a
        // setter into a different nesting level changes the order in which the adapter sees the
        // commands, and everything after the reset depends on that reset having happened first.
        FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>> computation = Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new FlowControlDataSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new CanProtocolSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new ResponsesOnSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new MessageLengthLongSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new EchoOffSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new LinefeedOffSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new CanFlowControlOnSetter(cf), Tools.AsyncResult.Bind<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>(new AdaptiveTimingDisabledSetter(cf), ValleRel.ELM.Commands.hardReset(cf)))))))));
        // InitResultChooser gets cf so that it can build the cache chain and flow-control mode
        // only after setup has succeeded.
        FSharpFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>> binder = new InitResultChooser(cf);
        // The async built here is the whole ELM workflow, from the reset through to the final Ok
        // or Error.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new InitResultBindStep(computation, binder));
      }
    }

    /// <summary>
    /// Completes the CYREZA async with the Ok result made by CyrezaStateBuilder. The type parameter
    /// a stands for the unused error type.
    /// </summary>
    [Serializable]
    internal sealed class CyrezaStateOkReturn<a> : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a> value;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CyrezaStateOkReturn(FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a> value)
      {
        this.value = value;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> ctxt)
      {
        // Calls the success continuation with value. No further commands follow in the CYREZA
        // chain.
        return AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>.Success(ctxt, value);
      }
    }

    /// <summary>
    /// Builds the CYREZA state from the timeout and auto-TTP results. This chain never creates an
    /// Error, so the error type a is never filled here.
    /// </summary>
    [Serializable]
    internal sealed class CyrezaStateBuilder<a> : FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>>
    {
      /// <summary>
      /// Timeout result from CyrezaTimeoutSender's send, which is passed in by CyrezaAutoTtpSender.
      /// </summary>
      public Types.CacheableProp<int> pto;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CyrezaStateBuilder(Types.CacheableProp<int> pto)
      {
        this.pto = pto;
      }

      /// <summary>
      /// autottp is the result of the auto-TTP Off send, the second and final send of this chain.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> Invoke(Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle> autottp)
      {
        // The constructor is positional and puts autottp first, even though pto was received
        // first. Swapping them would put each result in the other's slot.
        ValleRel.ELM.CAN.CYREZA.STNCANState cyrezaState = new(autottp, pto);
        // Always Ok. Neither the timeout nor the auto-TTP result is checked here.
        FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a> value = FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>.NewOk(cyrezaState);
        // The result is handed straight to CyrezaStateOkReturn, which completes the async without
        // any more adapter traffic.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>(new CyrezaStateOkReturn<a>(value));
      }
    }

    /// <summary>
    /// Used by CyrezaAutoTtpSender. It pairs the auto-TTP send with a CyrezaStateBuilder that holds
    /// the timeout result.
    /// </summary>
    [Serializable]
    internal sealed class CyrezaAutoTtpBindStep<a> : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CyrezaAutoTtpBindStep(FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation, FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> ctxt)
      {
        // Runs the auto-TTP send and passes its CacheableProp to the builder as autottp.
        return AsyncPrimitives.Bind<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>, Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// Second link of the CYREZA chain. It receives the timeout result and sends auto TTP Off.
    /// </summary>
    [Serializable]
    internal sealed class CyrezaAutoTtpSender<a> : FSharpFunc<Types.CacheableProp<int>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CyrezaAutoTtpSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// pto is the timeout result. It is only stored in the builder and not inspected.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> Invoke(Types.CacheableProp<int> pto)
      {
        // Auto TTP is sent after the timeout, so its result reaches the builder as the second
        // value.
        FSharpAsync<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>> computation = ValleRel.ELM.CYREZA.Commands.getNewAutoTTPCacheable(cf, PELVALIN.Communications.CYREZA.Toggle.Off).Send;
        // The builder keeps pto, because the auto-TTP result comes later through its Invoke.
        FSharpFunc<Types.CacheableProp<PELVALIN.Communications.CYREZA.Toggle>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>> binder = new CyrezaStateBuilder<a>(pto);
        // Nothing is sent until CyrezaAutoTtpBindStep is run inside the CYREZA async.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>(new CyrezaAutoTtpBindStep<a>(computation, binder));
      }
    }

    /// <summary>
    /// Used by CyrezaTimeoutSender. It pairs the timeout send with a CyrezaAutoTtpSender.
    /// </summary>
    [Serializable]
    internal sealed class CyrezaTimeoutBindStep<a> : FSharpFunc<AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>, AsyncReturn>
    {
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Types.CacheableProp<int>> computation;

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Types.CacheableProp<int>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>> binder;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CyrezaTimeoutBindStep(FSharpAsync<Types.CacheableProp<int>> computation, FSharpFunc<Types.CacheableProp<int>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override AsyncReturn Invoke(AsyncActivation<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> ctxt)
      {
        // Runs the timeout send first and then gives its CacheableProp to CyrezaAutoTtpSender as
        // pto.
        return AsyncPrimitives.Bind<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>, Types.CacheableProp<int>>(ctxt, computation, binder);
      }
    }

    /// <summary>
    /// First link of the CYREZA chain. Delay invokes it with unit at each start of the async.
    /// </summary>
    [Serializable]
    internal sealed class CyrezaTimeoutSender<a> : FSharpFunc<Microsoft.FSharp.Core.Unit, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>>
    {
      public FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf;

      [System.Diagnostics.DebuggerNonUserCode]
      internal CyrezaTimeoutSender(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
      {
        this.cf = cf;
      }

      /// <summary>
      /// The unit argument carries no data. All inputs come from cf and the fixed values in this
      /// chain.
      /// </summary>
      public override FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> Invoke(Microsoft.FSharp.Core.Unit unitVar)
      {
        // The timeout is sent as the int 250, and that value is cached in the resulting state.
        FSharpAsync<Types.CacheableProp<int>> computation = ValleRel.ELM.CYREZA.Commands.getNewTimeOutCacheable(cf, 250).Send;
        // Only cf is passed on, because no result exists yet at this point.
        FSharpFunc<Types.CacheableProp<int>, FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>> binder = new CyrezaAutoTtpSender<a>(cf);
        // Running this async sends the timeout and then auto TTP, and yields Ok with the
        // STNCANState.
        return AsyncPrimitives.MakeAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>(new CyrezaTimeoutBindStep<a>(computation, binder));
      }
    }

    /// <summary>
    /// Delay defers all sending until the returned async is run, and every run sends the whole
    /// chain to the adapter again.
    /// </summary>
    internal static FSharpAsync<ValleRel.ELM.CAN.ELMCANState> makeELMCANStates(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
    {
      // HeaderSender holds only cf. Each run makes new sender objects from Invoke onward, so
      // separate runs share no accumulated results.
      return DefaultAsyncBuilder.Delay<ValleRel.ELM.CAN.ELMCANState>(new HeaderSender(cf));
    }

    /// <summary>
    /// Returns Error with the first failing status from setup or from the flow-control mode;
    /// otherwise it returns Ok with the state built from the adapter's cached properties. Nothing
    /// is sent until the async is started.
    /// </summary>
    public static FSharpAsync<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>> ELM(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
    {
      // Calling ELM sends nothing, and every start of the returned async runs the whole reset,
      // setup, cache and flow-control sequence again.
      return DefaultAsyncBuilder.Delay<FSharpResult<ValleRel.ELM.CAN.ELMCANState, PELVALIN.Communications.CYREZA.ELMStatus>>(new HardResetSequence(cf));
    }

    /// <summary>
    /// Sends the CYREZA-specific timeout and auto-TTP settings. It does not reset the adapter, so it
    /// expects a connection that is already set up.
    /// </summary>
    public static FSharpAsync<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>> CYREZA<a>(FSharpFunc<string, FSharpAsync<FSharpResult<FSharpList<string>, Exception>>> cf)
    {
      // The caller picks a. Since this chain never builds Error, any error type fits the Result.
      return DefaultAsyncBuilder.Delay<FSharpResult<ValleRel.ELM.CAN.CYREZA.STNCANState, a>>(new CyrezaTimeoutSender<a>(cf));
    }

  }
}
