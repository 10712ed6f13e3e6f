namespace NationalInstruments.Internal;

/// <summary>
/// Version strings for the NationalInstruments.iPXI.ProductDefinition.Plugin assembly.
/// </summary>
internal class NIAssemblyInfo
{
    public const string Version = "22.0.0.0";
    public const string ReadableFileVersion = "22.2.0f2792";
    public const string FileVersion = "22.2.0.51944";
    public const int FileBuildYear = 2022;
}
