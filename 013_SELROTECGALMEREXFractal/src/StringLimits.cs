/*
 * Maximum character lengths for stored text fields, plus a fallback creator string.
 */
namespace SELROTEC.GALMEREX.Fractal {
  public static class StringLimits {
    public const int InstrumentID = 31;    
    public const int InstrumentType = 31;    
    public const int Name = 31;
    public const int Creator = 253;
    public const int TextureKey = 15;
    public const int PictureKey = 15;
    public const int Geometry = 31;
    public const int Remarks = 127;
    public const int Background = 31;
    public const int ProductName = 63;
    /// <summary>
    /// 248 for folders leaves 12 characters under the Windows 260-character path limit for an 8.3
    /// file name; FilePath equals that limit.
    /// </summary>
    public const int FolderPath = 248;
    public const int FilePath = 260;
    public const int Barcode = 20;
    public const int ApplicationMethod = 16;
    public const int ApplicationProgram = 32;
    public const int DriverVersions = 256;
    public const int Tag = 31;

    public const string UnknownCreator = "N/A";
  }
}
