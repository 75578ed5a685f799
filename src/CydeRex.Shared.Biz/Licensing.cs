using System;
using System.Configuration;

namespace CydeRex.Shared.Biz {
  public static class Licensing {

    /// <summary>
    /// The installation's store type, named by the appSetting StoreType
    /// </summary>
    public static StoreType StoreType {
      get { return (StoreType)Enum.Parse(typeof(StoreType), ConfigurationManager.AppSettings["StoreType"]); }
    }
  }
}
