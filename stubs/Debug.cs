// Stand-in for the .NET Micro Framework's Microsoft.SPOT.Debug, which no package serves for
// .NET Framework: only Print, the one member the library calls, writing to standard output.
using System;

namespace Microsoft.SPOT {
    public static class Debug {
        public static void Print(string text) {
            Console.WriteLine(text);
        }
    }
}
