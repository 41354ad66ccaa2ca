/*
 * Integer menu-item codes: positive for job entries, negative for the separator and job settings.
 */
using System;
using System.Windows;

namespace DocumentCapture
{
    public static class DcpWindowConstants
    {
        public const Int32 JobMenuItem = 1;
        public const Int32 SeparatorMenuItem = -1;
        public const Int32 JobSettingsMenuItem = -2;
    }
}
