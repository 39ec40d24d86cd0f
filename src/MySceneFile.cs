/// <summary>
/// 场景文件 (a downloaded scene bundle with its version, stored by PressData)
/// </summary>
public struct MySceneFile
{
    public byte[] AbByte;
    public string Version;

    public MySceneFile(byte[] abByte, string version)
    {
        AbByte = abByte;
        Version = version;
    }
}
