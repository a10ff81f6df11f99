/// <summary>
/// Holds compile-time version strings from short to fully qualified, plus a complete design-time
/// assembly identity; referencing code embeds these const values when it compiles.
/// </summary>
internal class _XceedVersionInfo {
    public const string BaseVersion = "3.1";
    public const string Version = "3.1.107.0";
    public const string FullVersion = "3.1.107.0, Culture=neutral, PublicKeyToken=ba83ff368b7563c6";
    public const string DesignFullName = "Xceed.SmartUI.Design, Version=3.1.107.0, Culture=neutral, PublicKeyToken=ba83ff368b7563c6";
}
