/*
 * Stores per-device scan settings as a Setting.xml file inside the device's scan-profile folder,
 * using XmlSerializer for both reading and writing. CreateFromXmlFile loads the file and
 * reattaches the DeviceInfo. SaveToXmlFile writes back to the path derived from that same
 * DeviceInfo, and IsSettingExists checks whether the file is present. Any failure while loading
 * yields null, and save failures of the three caught kinds are ignored.
 */
using DocumentCapture;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;

namespace DocumentCaptureCore
{
  /// <summary>
  /// DeviceSettings
  /// </summary>
  [System.Serializable]
  public class DeviceSettings
  {
    /// <summary>
    /// 選択されているSimpleScanプロファイルのID
    /// </summary>
    public string SelectedSimpleScanProfileId { get; set; }
    public bool IsSimpleScanEnabled { get; set; }

    public int SimpleScanButtonAssignEnabled { get; set; }

    /// <summary>
    /// Only the integer SimpleScanButtonAssignEnabled is written to XML. This bool reads 1 as true
    /// and every other stored value as false.
    /// </summary>
    [XmlIgnore]
    public bool IsSimpleScanButtonAssignEnabled
    {
        get { return SimpleScanButtonAssignEnabled == 1; }
        set { SimpleScanButtonAssignEnabled = value ? 1 : 0; }
    }

        [XmlIgnore]
        private DeviceInfo _devInfo;

    /// <summary>
    /// Needed by XmlSerializer. An instance made this way has no DeviceInfo from which
    /// SaveToXmlFile can derive a path.
    /// </summary>
    public DeviceSettings()
    {
    }

    /// <summary>
    /// 指定された機器の新しい設定
    /// </summary>
    /// <param name="devInfo">デバイス情報</param>
    public DeviceSettings(DeviceInfo devInfo)
    {
      _devInfo = devInfo;
    }

    /// <summary>
    /// 指定された機器の設定ファイルを読み込み
    /// </summary>
    /// <param name="devInfo">デバイス情報</param>
    /// <returns>成功=指定機器の設定、失敗=null</returns>
    public static DeviceSettings CreateFromXmlFile(DeviceInfo devInfo)
    {
      string path = GetSettingPath(devInfo);

      try
      {
        if (File.Exists(path) == false)
          return null;

        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));
          DeviceSettings deviceSettings = (DeviceSettings)serializer.Deserialize(fs);
          // The device info is not part of the XML, so it is attached after deserializing so that
          // later saves reach the same file.
          deviceSettings._devInfo = devInfo;
          return deviceSettings;
        }
      }
      catch (IOException)
      {
      }
      catch (SerializationException)
      {
      }
      catch (SecurityException)
      {
      }
      catch
      {
        // 何かの例外で失敗したらnullをreturnする
      }

      return null;
    }

    /// <summary>
    /// 現在のクラス内容をファイルに書き込む
    /// </summary>
    public void SaveToXmlFile()
    {
      try
      {
        // FileMode.Create replaces any existing file. Exceptions other than the three caught types
        // reach the caller.
        using (FileStream fs = new FileStream(GetSettingPath(_devInfo), FileMode.Create, FileAccess.Write))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));
          serializer.Serialize(fs, this);
        }
      }
      catch (IOException)
      {
      }
      catch (SerializationException)
      {
      }
      catch (SecurityException)
      {
      }
    }

    /// <summary>
    /// 指定した機器の設定ファイルが作成済みか判定する
    /// </summary>
    /// <param name="devInfo">デバイス情報</param>
    /// <returns>true=作成済み/false=未作成</returns>
    public static bool IsSettingExists(DeviceInfo devInfo)
    {
      return File.Exists(GetSettingPath(devInfo));
    }

    /// <summary>
    /// 設定格納先パスを取得
    /// </summary>
    /// <param name="devInfo">デバイス情報</param>
    /// <returns>設定ファイルパス</returns>
    private static string GetSettingPath(DeviceInfo devInfo)
    {
      return SpecialPath.GetDeviceScanProfilePath(devInfo) + "\\Setting.xml";
    }
  }
}
