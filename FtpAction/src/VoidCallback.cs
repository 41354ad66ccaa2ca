/// <summary>
/// Parameterless callback that ReadXml binds to each XML element name.
/// </summary>
internal delegate void VoidCallback();
