/*
 * Kinds of value correction: none, normal, numeric, file, or folder.
 */
namespace DocumentCapture
{
    public enum ValueCorrectionTypes
    {
        None,
        Normal,

        Numeric,
        File,
        Folder,
    }
}
