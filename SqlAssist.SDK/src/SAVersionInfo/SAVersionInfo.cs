/*
 * Sets the assembly file version attribute from the fileVesion constant declared just below.
 */
[assembly: System.Reflection.AssemblyFileVersion(SAVersionInfo.SAVersionInfo.fileVesion)]

namespace SAVersionInfo
{
    static class SAVersionInfo
    {
        public const string fileVesion = "9.5.409.0";
    }
}
