/*
 * Builds F# async computations from C# by hand, using small FSharpFunc subclasses that the F#
 * async runtime calls. The step classes take an AsyncActivation and hand the runtime either a
 * stored value through Success or a bind through AsyncPrimitives.Bind. The factory and composer
 * classes wrap those steps with MakeAsync or chain two functions. Return and bind only package a
 * step, so no work happens until the resulting FSharpAsync is started. iterA composes a callback
 * with a unit factory, binds it over an input computation, and starts the result without waiting.
 * Step objects keep their inputs in public fields set by their constructors, and each static
 * Instance is a single shared object with no fields.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace FSharp.Extensions
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Async
    {
        [Serializable]
        internal sealed partial class ReturnValueStep<a> : FSharpFunc<AsyncActivation<a>, AsyncReturn>
        {
            /// <summary>
            /// The value delivered to the success continuation. Invoke reads this field at run
            /// time, not at construction. Assigning it later therefore changes what every later run
            /// of the same computation produces.
            /// </summary>
            public a Value;

            /// <summary>
            /// DebuggerNonUserCode makes the debugger step over these one-line constructors; the
            /// same attribute recurs on every constructor below.
            /// </summary>
            [DebuggerNonUserCode]
            internal ReturnValueStep(a v)
            {
                this.Value = v;
            }

            /// <summary>
            /// Runs each time the wrapping FSharpAsync is started, so one Return computation can be
            /// started repeatedly and yields the stored value every time.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<a> ctxt) => AsyncActivation<a>.Success(ctxt, this.Value);
        }

        [global::System.Serializable]
        internal sealed partial class BindStep<a, b> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<b>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Continuation applied to Input's result; its FSharpAsync&lt;b&gt; decides the final
            /// result of the bound computation.
            /// </summary>
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>> Binder;
            /// <summary>
            /// The computation that runs first; Binder sees its result only if it completes
            /// successfully.
            /// </summary>
            public global::Microsoft.FSharp.Control.FSharpAsync<a> Input;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal BindStep(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>> f, global::Microsoft.FSharp.Control.FSharpAsync<a> vA)
                : base()
            {
                this.Binder = f;
                this.Input = vA;
            }

            /// <summary>
            /// AsyncPrimitives.Bind runs Input under ctxt and passes its value to Binder. It then
            /// continues with Binder's computation using the same ctxt, so cancellation and the
            /// exception and success continuations carry through both halves. The generic arguments
            /// are in the order &lt;result, input&gt;, the reverse of this class's &lt;a, b&gt;.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<b> ctxt) => AsyncPrimitives.Bind<b, a>(ctxt, this.Input, this.Binder);
        }

        /// <summary>
        /// Activation step that reports a fixed value of type b as success; ReturnFunc creates one
        /// for each value it receives.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SuccessResult<b> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<b>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// DebuggerBrowsable Never hides the field from debugger variable windows; the same
            /// attribute appears on other closure fields below.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public b Value;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal SuccessResult(b v)
                : base()
            {
                this.Value = v;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<b> ctxt)
            {
                // Calls the success continuation directly, so a computation built from this step
                // completes without scheduling any further work.
                return global::Microsoft.FSharp.Control.AsyncActivation<b>.Success(ctxt, this.Value);
            }
        }

        /// <summary>
        /// Stateless function from a value to an FSharpAsync that returns that value. It lets a
        /// plain function result be lifted into an async.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnFunc<b> : global::Microsoft.FSharp.Core.FSharpFunc<b, Microsoft.FSharp.Control.FSharpAsync<b>>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ReturnFunc()
                : base()
            {
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<b> Invoke(b v)
            {
                // A new SuccessResult is created on each call, so each resulting computation
                // carries its own value and shares no state with earlier ones.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<b>(new FSharp.Extensions.Async.SuccessResult<b>(v));
            }

            /// <summary>
            /// Shared singleton for each closed generic type b; it has no fields, so one instance
            /// can serve every caller.
            /// </summary>
            internal static readonly FSharp.Extensions.Async.ReturnFunc<b> Instance = new FSharp.Extensions.Async.ReturnFunc<b>();
        }

        [global::System.Serializable]
        internal sealed partial class ComposeFunc<a, b> : global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>>
        {
            /// <summary>
            /// Plain function applied first; its output type b is the input of func2.
            /// </summary>
            public global::Microsoft.FSharp.Core.FSharpFunc<a, b> First;
            /// <summary>
            /// Second stage that turns First's result into an async. Paired with
            /// ReturnFunc&lt;b&gt;, x maps to an async returning First(x).
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<b, Microsoft.FSharp.Control.FSharpAsync<b>> func2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ComposeFunc(global::Microsoft.FSharp.Core.FSharpFunc<a, b> f, global::Microsoft.FSharp.Core.FSharpFunc<b, Microsoft.FSharp.Control.FSharpAsync<b>> func2)
                : base()
            {
                this.First = f;
                this.func2 = func2;
            }

            /// <summary>
            /// First runs synchronously and eagerly inside Invoke, before any async exists; only
            /// func2's result is deferred. With First = x + 1 and func2 = ReturnFunc, Invoke(4)
            /// computes 5 at once and returns an async that yields 5.
            /// </summary>
            public override FSharpAsync<b> Invoke(a x) => this.func2.Invoke(this.First.Invoke(x));
        }

        /// <summary>
        /// Same behavior as BindStep: an activation step that binds Input to Binder. AsyncMapper
        /// creates it for each input computation.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindContinuation<a, b> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<b>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Continuation that turns Input's value into the final async of type b.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>> Binder;
            /// <summary>
            /// Computation whose success value feeds Binder.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<a> Input;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal BindContinuation(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>> f, global::Microsoft.FSharp.Control.FSharpAsync<a> vA)
                : base()
            {
                this.Binder = f;
                this.Input = vA;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<b> ctxt)
            {
                // Input is started only when the enclosing FSharpAsync is run, not when this
                // object is built.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<b, a>(ctxt, this.Input, this.Binder);
            }
        }

        [global::System.Serializable]
        internal sealed partial class AsyncMapper<a, b> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<b>>
        {
            /// <summary>
            /// Function applied to each input computation's result. Holding it here turns a
            /// one-shot bind into a reusable FSharpAsync&lt;a&gt; to FSharpAsync&lt;b&gt; mapper.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>> Mapper;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal AsyncMapper(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<b>> f)
                : base()
            {
                this.Mapper = f;
            }

            /// <summary>
            /// Each call wraps a fresh BindContinuation around the given vA. Calling Invoke twice
            /// on one mapper yields two independent computations that share only Mapper.
            /// </summary>
            public override FSharpAsync<b> Invoke(FSharpAsync<a> vA) => AsyncPrimitives.MakeAsync<b>(new BindContinuation<a, b>(this.Mapper, vA));
        }

        /// <summary>
        /// Activation step that completes immediately with the stored unit value; UnitToAsync
        /// creates one per call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UnitSuccess : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Compiled F# represents unit as null, so this field normally holds null; it is still
            /// passed through to Success unchanged.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.Unit Value;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UnitSuccess(global::Microsoft.FSharp.Core.Unit v)
                : base()
            {
                this.Value = v;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Completes the Unit computation synchronously through the success continuation.
                return global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, this.Value);
            }
        }

        /// <summary>
        /// Stateless function from unit to an async that completes with that unit; it serves as the
        /// unit counterpart of ReturnFunc.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UnitToAsync : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UnitToAsync()
                : base()
            {
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit v)
            {
                // The incoming unit is stored in the step rather than discarded, so the async
                // completes with exactly the value passed.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new FSharp.Extensions.Async.UnitSuccess(v));
            }

            /// <summary>
            /// Shared singleton; safe to reuse because the class has no fields.
            /// </summary>
            internal static readonly FSharp.Extensions.Async.UnitToAsync Instance = new FSharp.Extensions.Async.UnitToAsync();
        }

        [global::System.Serializable]
        internal sealed partial class ComposeToAsyncUnit<a> : global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Side-effecting callback run first; its unit result is handed to func2.
            /// </summary>
            public global::Microsoft.FSharp.Core.FSharpFunc<a, global::Microsoft.FSharp.Core.Unit> First;
            /// <summary>
            /// Lifts First's unit result into an FSharpAsync&lt;Unit&gt;.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ComposeToAsyncUnit(global::Microsoft.FSharp.Core.FSharpFunc<a, global::Microsoft.FSharp.Core.Unit> f, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func2)
                : base()
            {
                this.First = f;
                this.func2 = func2;
            }

            /// <summary>
            /// First runs synchronously here, so any exception it throws surfaces from Invoke
            /// itself rather than inside the returned async.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(a x) => this.func2.Invoke(this.First.Invoke(x));
        }

        /// <summary>
        /// Activation step that binds Input to a unit-returning Binder; the unit-typed counterpart
        /// of BindContinuation.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindUnitContinuation<a> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Produces the Unit computation run after Input succeeds.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> Binder;
            /// <summary>
            /// The computation run first; its result type a is what Binder consumes.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<a> Input;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal BindUnitContinuation(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> f, global::Microsoft.FSharp.Control.FSharpAsync<a> vA)
                : base()
            {
                this.Binder = f;
                this.Input = vA;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Same Bind call as the other step classes, specialised to a Unit result, so
                // ctxt's continuations receive unit when Binder's computation finishes.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, a>(ctxt, this.Input, this.Binder);
            }
        }

        [global::System.Serializable]
        internal sealed partial class AsyncUnitMapper<a> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Binder given to each BindUnitContinuation this mapper creates.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> Mapper;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal AsyncUnitMapper(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> f)
                : base()
            {
                this.Mapper = f;
            }

            /// <summary>
            /// Only builds a computation; vA does not run until the returned async is started.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(FSharpAsync<a> vA) => AsyncPrimitives.MakeAsync<Unit>(new BindUnitContinuation<a>(this.Mapper, vA));
        }

        /// <summary>
        /// Function that runs a Unit computation to completion on the calling thread and returns
        /// its unit.
        /// </summary>
        [global::System.Serializable]
        internal sealed class RunSynchronouslyFunc : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal RunSynchronouslyFunc()
                : base()
            {
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation)
            {
                // The two nulls are F# None options, meaning no timeout and the default
                // cancellation token. The caller blocks until the computation ends, and a failure
                // in the computation is rethrown here.
                return global::Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<global::Microsoft.FSharp.Core.Unit>(computation, null, null);
            }

            /// <summary>
            /// Shared singleton with no state.
            /// </summary>
            internal static readonly FSharp.Extensions.Async.RunSynchronouslyFunc Instance = new FSharp.Extensions.Async.RunSynchronouslyFunc();
        }

        [global::System.Serializable]
        internal sealed partial class AsyncPipeline<a> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// Stage that turns the input computation into a Unit computation, for example by
            /// binding a callback over it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func1;
            /// <summary>
            /// Stage that consumes the Unit computation, such as one that runs or starts it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit> func2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal AsyncPipeline(global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func1, global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit> func2)
                : base()
            {
                this.func1 = func1;
                this.func2 = func2;
            }

            /// <summary>
            /// func1's result goes straight into func2, so whether Invoke blocks depends on func2.
            /// It blocks with RunSynchronouslyFunc and returns at once with StartAsyncFunc.
            /// </summary>
            public override Unit Invoke(FSharpAsync<a> x) => this.func2.Invoke(this.func1.Invoke(x));
        }

        /// <summary>
        /// Activation step that completes with a stored unit value; UnitAsyncFactory creates one
        /// per call, and iterA's chain relies on it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UnitSuccessResult : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Holds the unit passed to UnitAsyncFactory, normally null in compiled F#.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.Unit Value;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UnitSuccessResult(global::Microsoft.FSharp.Core.Unit v)
                : base()
            {
                this.Value = v;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Reports success immediately, ending the callback's computation once the callback
                // has returned.
                return global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>.Success(ctxt, this.Value);
            }
        }

        /// <summary>
        /// Stateless unit-to-async factory used by iterA to turn the callback's unit result into an
        /// FSharpAsync&lt;Unit&gt;.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UnitAsyncFactory : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UnitAsyncFactory()
                : base()
            {
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit v)
            {
                // A fresh step object per call keeps concurrently started computations
                // independent.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new FSharp.Extensions.Async.UnitSuccessResult(v));
            }

            /// <summary>
            /// Shared singleton; iterA reads it on every call instead of allocating a new factory.
            /// </summary>
            internal static readonly FSharp.Extensions.Async.UnitAsyncFactory Instance = new FSharp.Extensions.Async.UnitAsyncFactory();
        }

        /// <summary>
        /// Turns a synchronous callback of type a to unit into a function of type a to
        /// FSharpAsync&lt;Unit&gt;; iterA builds it from the user's callback and UnitAsyncFactory.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ComposeSyncAsync<a> : global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// The user's callback; it runs on whichever thread completes the input computation.
            /// </summary>
            public global::Microsoft.FSharp.Core.FSharpFunc<a, global::Microsoft.FSharp.Core.Unit> First;
            /// <summary>
            /// Wraps the callback's unit result in an already-completed async.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ComposeSyncAsync(global::Microsoft.FSharp.Core.FSharpFunc<a, global::Microsoft.FSharp.Core.Unit> f, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func2)
                : base()
            {
                this.First = f;
                this.func2 = func2;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(a x)
            {
                // The callback runs during Invoke, which Bind calls after the input computation
                // succeeds. By the time func2 builds its async, the side effect has already
                // happened.
                return this.func2.Invoke(this.First.Invoke(x));
            }
        }

        /// <summary>
        /// Activation step that runs Input and then Binder's Unit computation; AsyncUnitWrapper
        /// creates one per input.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindUnitAsync<a> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// Function from Input's value to the Unit computation that follows it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> Binder;
            /// <summary>
            /// The computation whose value is passed to Binder; it is not run until this step is
            /// invoked.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<a> Input;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal BindUnitAsync(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> f, global::Microsoft.FSharp.Control.FSharpAsync<a> vA)
                : base()
            {
                this.Binder = f;
                this.Input = vA;
            }

            /// <summary>
            /// The runtime calls this when the wrapping FSharpAsync starts. If Input fails or is
            /// cancelled, ctxt receives that outcome and Binder is not called.
            /// </summary>
            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, a>(ctxt, this.Input, this.Binder);
            }
        }

        /// <summary>
        /// Lifts an a-to-async-unit function into an
        /// FSharpAsync&lt;a&gt;-to-FSharpAsync&lt;Unit&gt; function by binding over whatever
        /// computation it is given.
        /// </summary>
        [global::System.Serializable]
        internal sealed class AsyncUnitWrapper<a> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Function bound after each input computation; in iterA this is the composed callback.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> Mapper;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal AsyncUnitWrapper(global::Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func1)
                : base()
            {
                this.Mapper = func1;
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Control.FSharpAsync<a> vA)
            {
                // Builds a new computation per input without starting it, so the same wrapper can
                // process many inputs.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new FSharp.Extensions.Async.BindUnitAsync<a>(this.Mapper, vA));
            }
        }

        /// <summary>
        /// Function that starts a Unit computation on the thread pool and returns without waiting
        /// for it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StartAsyncFunc : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>
        {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal StartAsyncFunc()
                : base()
            {
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation)
            {
                // The null is the F# None option, so the default cancellation token applies.
                // Cancelling that default token stops computations started here, and this call
                // does not report their failures back to the caller.
                global::Microsoft.FSharp.Control.FSharpAsync.Start(computation, null);
                // Null is how compiled F# represents the unit value.
                return null;
            }

            /// <summary>
            /// Shared singleton with no state; iterA uses it as the final pipeline stage.
            /// </summary>
            internal static readonly FSharp.Extensions.Async.StartAsyncFunc Instance = new FSharp.Extensions.Async.StartAsyncFunc();
        }

        /// <summary>
        /// Final stage of iterA: builds the bound computation with func1 and hands it to func2,
        /// which starts it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class AsyncRunPipeline<a> : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// Turns the caller's input async into a Unit computation that runs the callback.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func1;
            /// <summary>
            /// Receives the finished Unit computation and starts it; its unit result is returned
            /// from Invoke.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit> func2;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal AsyncRunPipeline(global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<a>, Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> func1, global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Core.Unit> func2)
                : base()
            {
                this.func1 = func1;
                this.func2 = func2;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Control.FSharpAsync<a> x)
            {
                // Each call builds and starts a new computation, so passing the same input async
                // twice runs it, and the callback, twice.
                return this.func2.Invoke(this.func1.Invoke(x));
            }
        }

        /// <summary>
        /// Wraps a ReturnValueStep, so the computation does no work until started and then succeeds
        /// with v. Return(7) yields 7 each time it is run.
        /// </summary>
        public static FSharpAsync<a> Return<a>(a v)
        {
            // MakeAsync only packages the step; the value is delivered when the runtime later
            // invokes ReturnValueStep with an activation.
            return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<a>(new FSharp.Extensions.Async.ReturnValueStep<a>(v));
        }

        /// <summary>
        /// CompilationArgumentCounts [1, 1] tells F# callers that bind takes two curried argument
        /// groups, so F# code can write bind f vA or partially apply bind f.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        public static FSharpAsync<b> bind<a, b>(FSharpFunc<a, FSharpAsync<b>> f, FSharpAsync<a> vA)
        {
            // Nothing runs here: vA starts only when the returned computation is started, and f is
            // applied to vA's result afterwards. With vA = Return(2) and f mapping n to Return(n *
            // 10), running the result yields 20.
            return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<b>(new FSharp.Extensions.Async.BindStep<a, b>(f, vA));
        }

        /// <summary>
        /// Returns a function that, for each input async, starts in the background a computation
        /// that awaits the input and passes its value to f. The function returns unit immediately,
        /// without waiting for the input or for f.
        /// </summary>
        public static FSharpFunc<FSharpAsync<a>, Unit> iterA<a>(FSharpFunc<a, Unit> f)
        {
            FSharpFunc<FSharpAsync<a>, FSharpAsync<Unit>> bindF;
            FSharpFunc<a, FSharpAsync<Unit>> fAsync;
            // Unit factory that ends the callback's computation once f has returned.
            FSharpFunc<Unit, FSharpAsync<Unit>> returnUnit = FSharp.Extensions.Async.UnitAsyncFactory.Instance;
            // fAsync runs f and then yields a completed Unit computation, giving a shape Bind can
            // use as a continuation.
            fAsync = new FSharp.Extensions.Async.ComposeSyncAsync<a>(f, returnUnit);
            // bindF maps each input computation to one that runs it and then fAsync; it is still
            // unstarted at this point.
            bindF = new FSharp.Extensions.Async.AsyncUnitWrapper<a>(fAsync);
            // Start stage: fire-and-forget with the default cancellation token, so the caller gets
            // no completion or error signal.
            FSharpFunc<FSharpAsync<Unit>, Unit> start = FSharp.Extensions.Async.StartAsyncFunc.Instance;
            // The returned pipeline holds bindF and start and is reusable. For an input async
            // yielding 3, each call starts a computation that calls f with 3 on a pool thread,
            // while the caller returns unit at once.
            return new FSharp.Extensions.Async.AsyncRunPipeline<a>(bindF, start);
        }
    }
}
