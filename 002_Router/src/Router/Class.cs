namespace Router
{
  /// <summary>
  /// Road class stored in Nodes.Class and NeighborNodes.Class; a lower value is a more important
  /// road, and service roads are 5.
  /// </summary>
  enum Class : byte
  {
    motorway = 0,
    primary = 1,
    secondary = 2,
    tertiary = 3,
    residential = 4,
    service = 5
  }
}
