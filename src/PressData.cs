/*
 * Packs a scene file into one byte array and back. The layout is a 4-byte version length in
 * BitConverter's machine byte order, then the UTF-8 version, then the bundle bytes.
 */
using System;
using System.Text;

/// <summary>
/// 场景文件读写: a 4-byte length, the UTF-8 version, then the bundle bytes
/// </summary>
public static class PressData
{
    public static byte[] StructToByte(MySceneFile file)
    {
        byte[] version = Encoding.UTF8.GetBytes(file.Version);
        byte[] bytes = new byte[4 + version.Length + file.AbByte.Length];
        BitConverter.GetBytes(version.Length).CopyTo(bytes, 0);
        version.CopyTo(bytes, 4);
        file.AbByte.CopyTo(bytes, 4 + version.Length);
        return bytes;
    }

    public static MySceneFile ByteToStruct(byte[] bytes)
    {
        int length = BitConverter.ToInt32(bytes, 0);
        // The bundle is whatever follows the version. For example, 20 bytes with a 5-byte version
        // leave 11 bundle bytes starting at offset 9.
        byte[] ab = new byte[bytes.Length - 4 - length];
        Array.Copy(bytes, 4 + length, ab, 0, ab.Length);
        return new MySceneFile(ab, Encoding.UTF8.GetString(bytes, 4, length));
    }
}
