using System;

namespace CydeRex.Settings {
  /// <summary>
  /// Settings shared by the suite, saved in SystemPropertySet under this class's full name
  /// </summary>
  public class Shared {
    public static Int16 StoreNumber { get; set; }
  }
}
