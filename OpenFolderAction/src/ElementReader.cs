/// <summary>
/// Parameterless callback that ReadXml maps to an element name to read that element.
/// </summary>
internal delegate void ElementReader();
