/*
 * Installation kinds, parsed by exact name from the StoreType appSetting.
 */
namespace CydeRex {
  public enum StoreType {
    Store,
    ChainStore,
    HeadQuarters
  }
}
