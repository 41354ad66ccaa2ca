/// <summary>
/// Handles one XML element while reading.
/// </summary>
internal delegate void ElementHandler();
