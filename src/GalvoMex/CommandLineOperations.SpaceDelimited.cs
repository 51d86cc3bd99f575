using System;
using System.Collections.Generic;

namespace GalvoMex
{
    public static partial class CommandLineOperations
    {
        // "key value": the argument following the key (quotes removed); empty if the key is missing or last.
        private static string ReadKeyValueArgSpaceDelimited(IList<string> args, string keyName)
        {
            for (var i = 0; i < args.Count - 1; i++)
            {
                if (string.Equals(args[i], keyName, StringComparison.InvariantCultureIgnoreCase))
                    return args[i + 1].Trim('\"');
            }

            return string.Empty;
        }
    }
}
