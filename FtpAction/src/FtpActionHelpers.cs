using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

internal static class ConfigEncryption
{
    public static string EncryptText(string text, string key)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        try
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            des.Key = FitKey(keyBytes, des.Key.Length);
            des.IV = FitKey(keyBytes, des.IV.Length);
            try
            {
                return EncryptBytes(data, des);
            }
            catch (ArgumentException)
            {
                throw new CryptographicException();
            }
        }
        finally
        {
            ((IDisposable)des).Dispose();
        }
    }

    private static string EncryptBytes(byte[] data, DESCryptoServiceProvider des)
    {
        MemoryStream output = new MemoryStream();
        try
        {
            using (ICryptoTransform transform = des.CreateEncryptor())
            {
                CryptoStream cryptoStream = new CryptoStream((Stream)output, transform, CryptoStreamMode.Write);
                try
                {
                    cryptoStream.Write(data, 0, data.Length);
                    cryptoStream.FlushFinalBlock();
                }
                finally
                {
                    ((IDisposable)cryptoStream).Dispose();
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }
        finally
        {
            ((IDisposable)output).Dispose();
        }
    }

    public static string DecryptText(string text, string key)
    {
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        try
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            des.Key = FitKey(keyBytes, des.Key.Length);
            des.IV = FitKey(keyBytes, des.IV.Length);
            MemoryStream input = new MemoryStream(Convert.FromBase64String(text));
            try
            {
                return DecryptStream(des, input);
            }
            finally
            {
                ((IDisposable)input).Dispose();
            }
        }
        catch (ArgumentException)
        {
            throw new CryptographicException();
        }
        finally
        {
            ((IDisposable)des).Dispose();
        }
    }

    private static string DecryptStream(DESCryptoServiceProvider des, MemoryStream input)
    {
        using (ICryptoTransform transform = des.CreateDecryptor())
        {
            CryptoStream cryptoStream = new CryptoStream((Stream)input, transform, CryptoStreamMode.Read);
            try
            {
                StreamReader reader = new StreamReader((Stream)cryptoStream, Encoding.UTF8);
                try
                {
                    return reader.ReadToEnd();
                }
                finally
                {
                    ((IDisposable)reader).Dispose();
                }
            }
            finally
            {
                ((IDisposable)cryptoStream).Dispose();
            }
        }
    }

    private static byte[] FitKey(byte[] source, int length)
    {
        byte[] result = new byte[length];
        if (source.Length <= length)
        {
            for (int index = 0; index < source.Length; index++)
            {
                result[index] = source[index];
            }
        }
        else
        {
            int target = 0;
            for (int index = 0; index < source.Length; index++)
            {
                result[target++] ^= source[index];
                if (target >= result.Length)
                {
                    target = 0;
                }
            }
        }
        return result;
    }

    public static void WriteEncryptedElement(XmlWriter writer, string name, string value, string key)
    {
        if (value.Length == 0)
        {
            writer.WriteElementString(name, value);
            return;
        }
        try
        {
            string encrypted = EncryptText(value, key);
            writer.WriteElementString(name, encrypted);
        }
        catch (CryptographicException)
        {
            writer.WriteElementString(name, value);
        }
    }

    public static string ProtectForUser(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), (byte[])null, DataProtectionScope.CurrentUser));
    }

    public static string UnprotectForUser(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        try
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(text), (byte[])null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
        catch
        {
            throw new CryptographicException();
        }
    }

    public static void EncryptConfigFile(string path)
    {
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
        if (fileInfo.Length == 0L)
        {
            return;
        }
        XmlDocument document = new XmlDocument();
        document.Load(path);
        XmlNode root;
        string version = document.SelectSingleNode(StringTable.LookupString(1293613769))?.InnerText;
        XmlElement marker;
        decimal versionNumber;
        if (string.IsNullOrWhiteSpace(version) || (!decimal.TryParse(version, out versionNumber) || versionNumber < new decimal(102, 0, 0, false, (byte)2)))
        {
            return;
        }
        foreach (XmlNode node in document[StringTable.LookupString(1293614812)])
        {
            if (node.Name == StringTable.LookupString(1293614871) && !string.IsNullOrEmpty(node.InnerText) || (node.Name == StringTable.LookupString(1293614976) && !string.IsNullOrEmpty(node.InnerText) || node.Name == StringTable.LookupString(1293615007) && !string.IsNullOrEmpty(node.InnerText)))
            {
                try
                {
                    node.InnerText = EncryptText(UnprotectForUser(node.InnerText), StringTable.LookupString(1293613785));
                }
                catch (CryptographicException)
                {
                    throw;
                }
            }
        }
        {
            root = document[StringTable.LookupString(1293614812)];
            {
                if (root != null && root[StringTable.LookupString(1293614886)] == null)
                {
                    marker = document.CreateElement(StringTable.LookupString(1293614886));
                    marker.InnerText = StringTable.LookupString(1293613872);
                    root.PrependChild((XmlNode)marker);
                }
                document.Save(path);
            }
        }
    }

    public static void DecryptConfigFile(string path)
    {
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
        if (fileInfo.Length == 0L)
        {
            return;
        }
        XmlDocument document = new XmlDocument();
        document.Load(path);
        XmlNode root;
        string version = document.SelectSingleNode(StringTable.LookupString(1293613769))?.InnerText;
        XmlNode marker;
        decimal versionNumber;
        if (string.IsNullOrWhiteSpace(version) || (!decimal.TryParse(version, out versionNumber) || versionNumber < new decimal(102, 0, 0, false, (byte)2)))
        {
            return;
        }
        foreach (XmlNode node in document[StringTable.LookupString(1293614812)])
        {
            if (node.Name == StringTable.LookupString(1293614871) && !string.IsNullOrEmpty(node.InnerText) || (node.Name == StringTable.LookupString(1293614976) && !string.IsNullOrEmpty(node.InnerText) || node.Name == StringTable.LookupString(1293615007) && !string.IsNullOrEmpty(node.InnerText)))
            {
                try
                {
                    node.InnerText = ProtectForUser(DecryptText(node.InnerText, StringTable.LookupString(1293613785)));
                }
                catch (CryptographicException)
                {
                    throw;
                }
            }
        }
        {
            root = document[StringTable.LookupString(1293614812)];
            {
                marker = root != null ? root[StringTable.LookupString(1293614886)] : null;
                if (marker != null)
                {
                    root.RemoveChild(marker);
                }
                document.Save(path);
            }
        }
    }
}

internal static class XmlHelpers
{
    public static void WriteBoolElement(XmlWriter writer, string name, bool value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteEndElement();
    }

    public static void SkipElement(XmlReader reader)
    {
        reader.Skip();
    }

    public static void ReadElements(XmlReader reader, Dictionary<string, VoidCallback> handlers, string endName)
    {
        int depth = reader.Depth;
        reader.Read();
        while (true)
        {
            if (handlers.ContainsKey(reader.Name))
            {
                handlers[reader.Name]();
            }
            else
            {
                SkipElement(reader);
            }
            if (!reader.EOF)
            {
                if (depth != reader.Depth || reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(endName))
                {
                    continue;
                }
                reader.ReadEndElement();
            }
            break;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class LocalizedText
{
    private static ResourceManager resourceManager;

    private static CultureInfo culture;

    public LocalizedText()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(StringTable.LookupString(1293613835), typeof(LocalizedText).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return culture;
    }

    internal static void SetCulture(CultureInfo value)
    {
        culture = value;
    }

    internal static string GetMessage1()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613830), culture);
    }

    internal static string GetMessage2()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613944), culture);
    }

    internal static string GetMessage3()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613997), culture);
    }

    internal static string GetMessage4()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613970), culture);
    }

    internal static string GetMessage5()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293614020), culture);
    }

    internal static string GetMessage6()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613113), culture);
    }

    internal static string GetMessage7()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613084), culture);
    }

    internal static string GetMessage8()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613178), culture);
    }

    internal static string GetMessage9()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613145), culture);
    }

    internal static string GetMessage10()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613221), culture);
    }

    internal static string GetMessage11()
    {
        return GetResourceManager().GetString(StringTable.LookupString(1293613290), culture);
    }
}
