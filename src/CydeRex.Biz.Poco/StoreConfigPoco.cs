/*
 * A bare data holder with a single settable string, SoftwareVersion.
 */
using System;

namespace CydeRex.Biz.Poco {
  public class StoreConfigPoco {
    public String SoftwareVersion { get; set; }
  }
}
