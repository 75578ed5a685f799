/*
 * Turns a Boolean into the text Yes or No.
 */
using System;

namespace WELVANIX.Common {
  public static class BooleanExtensions {
    public static String ToYesNo(this Boolean value) {
      return value ? "Yes" : "No";
    }
  }
}
