/// <summary>
/// Parameterless callback; ReadXml keys one to each element name to read its value.
/// </summary>
internal delegate void ElementHandler();
