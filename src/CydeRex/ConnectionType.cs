namespace CydeRex {
  /// <summary>
  /// Databases of the suite, by the name of their connection string
  /// </summary>
  public enum ConnectionType {
    CydeRex,
    CydeRexHq,
    CydeRexDw
  }
}
