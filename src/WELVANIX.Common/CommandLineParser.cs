/*
 * Collects -name value pairs from command-line arguments into a dictionary whose names ignore
 * case, and skips stray arguments.
 */
using System;
using System.Collections.Generic;

namespace WELVANIX.Common {
  public class CommandLineParser {

    /// <summary>
    /// The -name value pairs of the command line, by name
    /// </summary>
    public Dictionary<String, String> Params { get; private set; }

    public CommandLineParser(String[] args) {
      Params = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
      for(Int32 i = 0; i < args.Length; i++) {
        if(!args[i].StartsWith("-"))
          continue;

        String name = args[i].Substring(1);
        // Without a following non-dash argument the value is empty, and a repeated name keeps its
        // last value.
        Params[name] = (i + 1 < args.Length && !args[i + 1].StartsWith("-")) ? args[++i] : "";
      }
    }
  }
}
