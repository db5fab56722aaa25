using System;

namespace Velderen.Windows.Installer.MSI
{
    /// <summary>Return codes of the msi.dll functions (winerror.h).</summary>
    internal enum MsiError : uint
    {
        /// <summary>
        /// These are the Win32 codes that the msi.dll functions return as UINT, so a return value
        /// casts directly. A code not listed here still casts but matches no name.
        /// </summary>
        Success = 0,
        FileNotFound = 2,
        AccessDenied = 5,
        InvalidHandle = 6,
        NotEnoughMemory = 8,
        InvalidData = 13,
        InvalidParameter = 87,
        OpenFailed = 110,
        BadPathName = 161,
        /// <summary>
        /// This is returned when the caller's buffer is too small, with the needed size written
        /// back through the size argument.
        /// </summary>
        MoreData = 234,
        NoMoreItems = 259,
        InstallUserExit = 1602,
        InstallFailure = 1603,
        UnknownProduct = 1605,
        UnknownFeature = 1606,
        UnknownComponent = 1607,
        UnknownProperty = 1608,
        InvalidHandleState = 1609,
        BadConfiguration = 1610,
        InstallSourceAbsent = 1612,
        BadQuerySyntax = 1615,
        FunctionFailed = 1627,
        InstallPackageInvalid = 1620,
        /// <summary>
        /// 3010 means the call succeeded and a reboot is needed. Checking only for Success would
        /// report it as a failure.
        /// </summary>
        SuccessRebootRequired = 3010
    }

    /// <summary>INSTALLSTATE values.</summary>
    internal enum MsiInstallState
    {
        NotUsed = -7,
        BadConfig = -6,
        Incomplete = -5,
        SourceAbsent = -4,
        MoreData = -3,
        InvalidArg = -2,
        Unknown = -1,
        Broken = 0,
        Advertised = 1,
        Absent = 2,
        Local = 3,
        Source = 4,
        Default = 5
    }

    /// <summary>INSTALLLEVEL values.</summary>
    internal enum MsiInstalllevel
    {
        Default = 0,
        Minimum = 1,
        Maximum = 0xFFFF
    }

    /// <summary>INSTALLTYPE values for MsiApplyPatch.</summary>
    internal enum InstallTypes
    {
        Default = 0,
        NetworkImage = 1,
        SingleInstance = 2
    }

    /// <summary>INSTALLLOGMODE flags.</summary>
    [Flags]
    internal enum InstallLogModes
    {
        None = 0,
        FatalExit = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        User = 1 << 3,
        Info = 1 << 4,
        FilesInUse = 1 << 5,
        ResolveSource = 1 << 6,
        OutOfDiskSpace = 1 << 7,
        ActionStart = 1 << 8,
        ActionData = 1 << 9,
        PropertyDump = 1 << 10,
        CommonData = 1 << 11,
        Verbose = 1 << 12,
        ExtraDebug = 1 << 13,
        LogOnlyOnError = 1 << 14
    }

    /// <summary>INSTALLLOGATTRIBUTES flags.</summary>
    [Flags]
    internal enum InstallLogAttributes
    {
        None = 0,
        Append = 1 << 0,
        FlushEachLine = 1 << 1
    }

    /// <summary>INSTALLUILEVEL values and flags.</summary>
    [Flags]
    internal enum InstallUILevels
    {
        /// <summary>
        /// Levels 0-5 use the low three bits and flags start at 0x20, so combine one level with
        /// flags, e.g. None | HideCancel = 0x22. Levels are not single bits: Full (5) also passes
        /// HasFlag(Default) and HasFlag(Reduced), so read the level as value &amp; 0x7.
        /// </summary>
        NoChange = 0,
        Default = 1,
        None = 2,
        Basic = 3,
        Reduced = 4,
        Full = 5,
        HideCancel = 0x20,
        ProgressOnly = 0x40,
        EndDialog = 0x80,
        SourceResOnly = 0x100
    }
}
