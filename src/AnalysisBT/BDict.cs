using System;
using System.Collections.Generic;

namespace AnalysisBT
{
    // A bencoded dictionary; its keys hold the raw key bytes as Latin-1, so ordinal order is byte order.
    public class BDict : SortedDictionary<string, object>
    {
        public BDict() : base(StringComparer.Ordinal)
        {
        }
    }
}
