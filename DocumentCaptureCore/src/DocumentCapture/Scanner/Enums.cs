/*
 * Named scanner options for document source, image type, paper size, rotation and stitching, each
 * member pinned to an explicit integer value.
 */
namespace DocumentCapture.Scanner
{
    public enum MivolixScanDocumentSource
  {
    Auto = 0,
    Flatbed = 1,
    ADF_Single = 2,
    ADF_Double = 3,
    TPU_Posi = 4,
    TPU_Nega = 5,
    ADF_Single_Carrier_Sheet = 6,
    ADF_Double_Carrier_Sheet = 7,
    ADF_Stiching = 8,
    ADF_SimplexOnly = 9,
  }

  public enum MivolixScanImageType
  {
    Auto = 0,
    Color = 1,
    Gray = 2,
    BW = 3,
  }

  public enum MivolixScanPaperSize
  {
    /// <summary>
    /// Values are not contiguous: two members are negative and there are gaps, such as 7, 9 and 10,
    /// so casting an arbitrary int here may match no named member.
    /// </summary>
    UserDefined = -1,
    Auto = 0,
    A3 = 1,
    B4 = 2,
    A4 = 3,
    B5 = 4,
    A5 = 5,
    A6 = 6,
    A8 = 8,
    Ledger = 11,
    Legal = 12,
    Letter = 13,
    Japanese_Post_Card = 31,
    Card = 33,
    Plastic_Card = 34,
    MaxSize = -2,
    HWAuto = 100,
  }

  public enum MivolixScanRotate
  {
    Rot_0 = 0,			/* No rotation */
    Rot_90 = 1,			/* 90 degrees */
    Rot_180 = 2,		/* 180 degrees */
    Rot_270 = 3,		/* 270 degrees */
    Rot_Auto = 4,		/* Auto detection */
  }

  public enum MivolixScanStitching
  {
    None = 0,
    FrontOnTop = 1,
    FrontOnLeft = 2,
  }
}
