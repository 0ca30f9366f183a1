/*
 * Models a value that an async command sends only until one send succeeds. A CacheableProp pairs a
 * getter that reads the current value with a command that sends it and returns an ELMStatus
 * result. Send runs the command only while the property is unsent, and WithProp swaps the getter.
 * Neither changes the instance it is called on, so callers must keep the instance each call
 * returns.
 */
namespace ValleRel
{
    using System;
    using System.Runtime.CompilerServices;

    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;

    using ValleRel.ELM.CAN;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Types
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class CacheableProp<a>
        {
            /// <summary>
            /// Send reads this flag to skip the command; Send and WithProp never change it in
            /// place.
            /// </summary>
            internal bool IsSentInternal;

            internal FSharpFunc<Unit, a> PropGetterFunction;

            internal FSharpFunc<a, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>> CommandFunction;

            /// <summary>
            /// A new property starts unsent, so its first Send sends it.
            /// </summary>
            public CacheableProp(FSharpFunc<Unit, a> propGetterFunction, FSharpFunc<a, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>> commandFunction)
                : this(false, propGetterFunction, commandFunction)
            {
            }

            public CacheableProp(bool isSent, FSharpFunc<Unit, a> propGetterFunction, FSharpFunc<a, FSharpAsync<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>>> commandFunction)
            {
                this.IsSentInternal = isSent;
                this.PropGetterFunction = propGetterFunction;
                this.CommandFunction = commandFunction;
            }

            public bool IsSent
            {

                get
                {

                    return this.IsSentInternal;
                }

            }

            public FSharpAsync<CacheableProp<a>> Send
            {

                get
                {

                    // Delay defers the sent check and the getter call until the async is run, so
                    // each run reads the value fresh. An already sent property returns itself
                    // without calling the command.
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<CacheableProp<a>>(FuncConvert.FromFunc<Unit, FSharpAsync<CacheableProp<a>>>(unitVar =>
                    {

                        if (this.IsSentInternal)
                        {

                            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<CacheableProp<a>>(this);
                        }

                        var asyncResult =
                            this.CommandFunction.Invoke(this.PropGetterFunction.Invoke(null));

                        // An Error result returns this unchanged, so the next Send tries again. An
                        // Ok result builds a new instance marked sent that keeps the same getter
                        // and command.
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(asyncResult, FuncConvert.FromFunc<FSharpResult<PELVALIN.Communications.CYREZA.ELMStatus, PELVALIN.Communications.CYREZA.ELMStatus>, FSharpAsync<CacheableProp<a>>>(result =>
                        result.IsError ? ExtraTopLevelOperators.DefaultAsyncBuilder.Return<CacheableProp<a>>(this) : ExtraTopLevelOperators.DefaultAsyncBuilder.Return<CacheableProp<a>>(new CacheableProp<a>(true, this.PropGetterFunction, this.CommandFunction))));
                    }));
                }

            }
            public CacheableProp<a> WithProp(FSharpFunc<Unit, a> newGetter)
            {

                FSharpFunc<Unit, a> oldGetter = this.PropGetterFunction;

                a item = oldGetter.Invoke(null);

                // Both getters are invoked once and compared with F# structural equality. On a
                // match this is returned, keeping the old getter and its sent flag. On a mismatch
                // a new unsent property is built on newGetter, so the next Send sends again.
                if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<a>(item,

                    newGetter.Invoke(null)))
                {
                    return this;
                }

                return new CacheableProp<a>(false, newGetter, this.CommandFunction);
            }
        }
    }
}
