using System;

namespace DocumentCapture
{
    /// <summary>
    /// 条形码类型
    /// </summary>
    [Flags]
    public enum BarcodeType
    {
        /// <summary>
        /// Each type is its own bit, so sets combine with |; for example, QR | CODE128 is 34. None
        /// (0) means no type, and a new type needs the next free bit, 256.
        /// </summary>
        None = 0,
        CODABAR = 1,
        CODE128 = 2,
        CODE39 = 4,
        UPC = 8,
        ITF = 16,
        QR = 32,
        PDF417 = 64,
        DataMatrix = 128,
    }

    /// <summary>
    /// 空白页检测级别
    /// </summary>
    public enum BlankPageDetectionLevel
    {
        /// <summary>
        /// 关闭
        /// </summary>
        Off = 0,
        /// <summary>
        /// 低
        /// </summary>
        Low = 1,
        /// <summary>
        /// 中
        /// </summary>
        Middle = 2,
        /// <summary>
        /// 高
        /// </summary>
        High = 3,
    }

    /// <summary>
    /// 设备状态
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// 不可用
        /// </summary>
        NotAvailable = 0,
        /// <summary>
        /// 在线
        /// </summary>
        Online = 1,
        /// <summary>
        /// 不在线
        /// </summary>
        NotOnline = 2,
        /// <summary>
        /// 错误
        /// </summary>
        Error = 3,
    }

    /// <summary>
    /// 日期格式
    /// </summary>
    public enum DateFormat
    {
        YYYYMMDD = 0,
        MMDDYYYY = 1,
        DDMMYYYY = 2,
        YYYY_MM_DD = 3,
        MM_DD_YYYY = 4,
        DD_MM_YYYY = 5,
    }
}
