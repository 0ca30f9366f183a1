namespace ValleRel.ELM.CYREZA
{
    using System;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Two values read from one reply line, such as the device name and the version that
    /// parseSTIResponse takes from the STI reply.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class StringPair<a, b>
    {
        internal readonly a item1;
        internal readonly b item2;

        public StringPair(a item1, b item2)
        {
            this.item1 = item1;
            this.item2 = item2;
        }
    }
}
