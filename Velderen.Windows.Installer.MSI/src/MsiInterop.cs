using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Velderen.Windows.Installer.MSI
{
    /// <summary>
    /// Contains pinvoke signatures from the msi.dll file for manipulating .msi files.
    /// </summary>
    static internal class MsiInterop 
    {
        /// <summary>Opens a product for use with the functions that access the product database.</summary>
        /// <param name="szProduct">Unique product identifer</param>
        /// <param name="hProduct">handle recieved from this function MsiOpenProduct.</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiOpenProduct(
            string szProduct,
            out IntPtr hProduct);

        /// <summary>Returns the handle of the database that is currently open in the specified installation session.</summary>
        /// <param name="hProduct">Internal handle returned from MsiOpenProduct</param>
        /// <returns>Returns a database handle corresponding to a product.</returns>
        [DllImport("msi.dll")]
        internal static extern IntPtr MsiGetActiveDatabase(IntPtr hProduct);

        /// <summary>Retrieves product information for published products.</summary>
        /// <param name="szProduct">Unique product identifer</param>
        /// <param name="szProperty">The property works with the basic property names listed in Product Properties for determining the available properties for specific products.</param>
        /// <param name="lpValueBuf">on return contains the value</param>
        /// <param name="pcchValueBuf">buffer size for the value</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiGetProductInfo(
            string szProduct,
            string szProperty,
            StringBuilder lpValueBuf,
            ref int pcchValueBuf);

        /// <summary>Returns the installed state of a product.</summary>
        /// <param name="szProduct">Unique product identifer</param>
        /// <returns>Returns the current installation state of the specified product.</returns>
        [DllImport("msi.dll")]
        internal static extern MsiInstallState MsiQueryProductState(string szProduct);

        /// <summary>Installs or configures a product</summary>
        /// <param name="szPackagePath">Specifies the package path.</param>
        /// <param name="szCommandLine">Specifies the command line arguments. </param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiInstallProduct(
            string szPackagePath,
            string szCommandLine);

        /// <summary>
        /// The first argument is the patch package path, as msi.dll takes it. The second names
        /// the installed package to patch and only applies to
        /// some install types. No CharSet is given, so C# uses the default ANSI marshalling and
        /// binds to the ANSI entry point. Characters outside the current code page in a path or
        /// command line cannot reach the installer intact.
        /// </summary>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiApplyPatch(
            string szPatchPackage,
            string szInstallPackage,
            InstallTypes installType,
            string szCommandLine);

        /// <summary>
        /// This sets logging for the installer calls that follow in this process, so it must run
        /// before MsiInstallProduct, MsiApplyPatch or MsiConfigureProduct for their output to be
        /// captured. The setting is process-wide, so another thread calling this changes the log
        /// for every later install. The log path is marshalled as ANSI because of the explicit
        /// CharSet. A path with characters outside the current code page will not open the intended
        /// file.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Ansi)]
        internal static extern MsiError MsiEnableLog(
            InstallLogModes logMode,
            string szLogFile,
            InstallLogAttributes logAttributes);

        /// <summary>
        /// The return value is the previous UI level. Keep it if the level must be restored later,
        /// because the setting applies to every installer call made afterwards in this process.
        /// phWnd is passed by reference as an in/out value: the window handle passed in becomes the
        /// owner for installer dialogs, and on return it holds the previous owner. IntPtr.Zero
        /// therefore still passes a real pointer to a zero handle, which differs from passing no
        /// pointer at all.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Ansi)]
        internal static extern InstallUILevels MsiSetInternalUI(
            InstallUILevels dwUILevel,
            ref IntPtr phWnd);

        /// <summary>Retrieves either the property names in the XML data in a patch or the XML data itself </summary>
        /// <param name="szPatchPath">name of the patch package</param>
        /// <param name="dwReserved">Must be zero</param>
        /// <param name="szXMLData">Remotely stored patch package XML data</param>
        /// <param name="pcchXMLData">Number of characters in XML data</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll", EntryPoint = "MsiExtractPatchXMLData", CallingConvention = CallingConvention.Winapi)]
        internal static extern MsiError MsiExtractPatchXMLData(
            string szPatchPath, 
            int dwReserved,
            StringBuilder szXMLData, 
            ref int pcchXMLData);

        /// <summary> Installs or uninstalls a product. </summary>
        /// <param name="szProduct">Unique product identifer</param>
        /// <param name="iInstallLevel">The install level for the installation.</param>
        /// <param name="eInstallState">The installation state for the product</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll", CharSet = CharSet.Ansi)]
        internal static extern MsiError MsiConfigureProduct(
            string szProduct,
            MsiInstalllevel iInstallLevel, 
            MsiInstallState eInstallState);

        /// <summary> Configures an MSI product </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern MsiError MsiConfigureProductEx(
            [MarshalAs(UnmanagedType.LPTStr)] string product,
            MsiInstalllevel level,
            MsiInstallState installState,
            [MarshalAs(UnmanagedType.LPTStr)] string commandLine);

        /// <summary>Enumerates the products related to the given UpgradeCode.</summary>
        /// <param name="lpUpgradeCode">The UpgradeCode for which the products are being enumerated. </param>
        /// <param name="dwReserved">This parameter is unused.</param>
        /// <param name="iProductIndex">The zero-based index of the product in the chain of related products to be returned.</param>
        /// <param name="lpProductBuf">A null-terminated string that receives the product code of the enumerated product.</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiEnumRelatedProducts(
            string lpUpgradeCode, 
            int dwReserved, 
            int iProductIndex, 
            StringBuilder lpProductBuf);

        /// <summary>Returns the full path to an installed component.</summary>
        /// <param name="szProduct">Unique product identifer</param>
        /// <param name="szComponent">The component name</param>
        /// <param name="lpPathBuf">The buffer on output contains the path</param>
        /// <param name="pcchBuf">Size of the buffer</param>
        /// <returns>Returns the current installation state of the specified component.</returns>
        [DllImport("msi.dll")]
        internal static extern MsiInstallState MsiGetComponentPath(
            string szProduct, 
            string szComponent,
            StringBuilder lpPathBuf,
            ref int pcchBuf);

        /// <summary>Opens an MSI database file.</summary>
        /// <param name="szPath">The path to the file.</param>
        /// <param name="szPersist">The modes to open the file.</param>
        /// <param name="handle">The handle to the opened file.</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll", CharSet=CharSet.Auto)]
        internal static extern MsiError MsiOpenDatabase(
            string szPath, 
            IntPtr szPersist, 
            out IntPtr handle);

        /// <summary>Create an open view on the database.</summary>
        /// <param name="dbHandle">Specifies an open database handle</param>
        /// <param name="szQUery">Specifies an SQL format query string <see href="http://msdn.microsoft.com/en-us/library/aa369790.aspx"/></param>
        /// <param name="viewHandle">Specifies a pointer to a view handle if successful, NULL if the view cannot be created or on an error</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiDatabaseOpenView(
            IntPtr dbHandle, 
            string szQUery, 
            out IntPtr viewHandle);
 
        /// <summary>Executes a view query</summary>
        /// <param name="viewHandle">Specifies a open view handle </param>
        /// <param name="recordHandle">Record supplying values for parameter markers in the query; may be zero.</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiViewExecute(IntPtr viewHandle, IntPtr recordHandle);
   
        /// <summary>Returns the next sequential record that satisfies the query.</summary>
        /// <param name="viewHandle">Specifies a open view handle</param>
        /// <param name="recordHandle">Specifies a pointer to record handle.</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiViewFetch(
            IntPtr viewHandle, 
            out IntPtr recordHandle);

        /// <summary>Retrieves a field as a NULL-terminated string</summary>
        /// <param name="record">Specifies a record handle</param>
        /// <param name="field">Specifies a field to retrieve <see href="http://msdn.microsoft.com/en-us/library/aa369766(VS.85).aspx"/></param>
        /// <param name="value">Specifies a string buffer<see href="http://msdn.microsoft.com/en-us/library/aa369766(VS.85).aspx"/></param>
        /// <param name="valueSize">size of the string buffer</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        /// <remarks>Character count will fail if there is not enough space in the szValueBuf buffer</remarks>
        [DllImport("msi.dll",CharSet=CharSet.Auto)]
        internal static extern MsiError MsiRecordGetString(
            IntPtr record, 
            int field, 
            StringBuilder value, 
            ref int valueSize);

        /// <summary>Opens a handle to the summary information stream of an installer database.</summary>
        /// <param name="dbHandle">Specifies an open database handle</param>
        /// <param name="szPath">The path for the stream</param>
        /// <param name="updateCount">The maximum number that can be updated</param>
        /// <param name="summaryInfo">Opened summary stream handle</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        internal static extern MsiError MsiGetSummaryInformation(
            IntPtr dbHandle, 
            IntPtr szPath, 
            uint updateCount,
            out IntPtr summaryInfo);

        /// <summary>Gets a single property from the summary information stream.</summary>
        /// <param name="summaryInfo">Specifies an open summary stream handle</param>
        /// <param name="id">Specifies the property</param>
        /// <param name="type">Pointer to the variant type of the property</param>
        /// <param name="intValue">Pointer to the integer value of the property</param>
        /// <param name="fileTime">Pointer to the FILETIME value of the property</param>
        /// <param name="value">String buffer to receive string values</param>
        /// <param name="valueSize">Size of the buffer</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        internal static extern MsiError MsiSummaryInfoGetProperty(
            IntPtr summaryInfo,
            uint id,
            out VariantType type,
            out int intValue,
            out FILETIME fileTime,
            StringBuilder value,
            ref int valueSize);

        /// <summary>Closes an open object handle</summary>
        /// <param name="hAny">Specifies an open object handle</param>
        /// <returns>Returns the error id indicating the success or failure of the function call</returns>
        [DllImport("msi.dll")]
        internal static extern MsiError MsiCloseHandle(IntPtr hAny);

        /// <summary> MSI File time. </summary>
        internal struct FILETIME
        {
            /// <summary>
            /// Together these two fields form one 64-bit count of 100-nanosecond intervals since
            /// 1601-01-01 UTC, split into unsigned 32-bit halves. The struct relies on default
            /// sequential layout, so the low half must stay first to match the native structure
            /// that MsiSummaryInfoGetProperty writes into. Reordering these fields or adding one
            /// would swap or shift the values. This field is not a time by itself: rebuild the full
            /// value as ((ulong)HighDateTime &lt;&lt; 32) | LowDateTime. That full value can then
            /// go to DateTime.FromFileTimeUtc after a cast to long.
            /// </summary>
            public uint LowDateTime;
            /// <summary>
            /// Holds the upper 32 bits of the tick count. For example, HighDateTime = 1 and
            /// LowDateTime = 0 give 4,294,967,296 ticks, which is about 429.5 seconds after the
            /// 1601 epoch. Each step of this field adds that same 2^32 ticks. Both halves are
            /// unsigned, so shifting before the cast to ulong would lose the high bits. The field
            /// is only meaningful when the property type returned alongside it is Filetime. For
            /// other variant types its content should not be read as a date.
            /// </summary>
            public uint HighDateTime;
        }

        /// <summary> MSI Variant type. </summary>
        internal enum VariantType : uint
        {
            /// <summary>
            ///     No value.
            /// </summary>
            Empty = 0,

            /// <summary>
            ///     SQL style Null.
            /// </summary>
            Null = 1,

            /// <summary>
            ///     16-bit signed int.
            /// </summary>
            I2 = 2,

            /// <summary>
            ///     32-bit signed int.
            /// </summary>
            I4 = 3,

            /// <summary>
            ///     32-bit floating point number.
            /// </summary>
            R4 = 4,

            /// <summary>
            ///     64-bit floating point number.
            /// </summary>
            R8 = 5,

            /// <summary>
            ///     Currency value.
            /// </summary>
            Currency = 6,

            /// <summary>
            ///     Date
            /// </summary>
            Date = 7,

            /// <summary>
            ///     BSTR string.
            /// </summary>
            BStr = 8,

            /// <summary>
            ///     OLE error.
            /// </summary>
            Error = 10,

            /// <summary>
            ///     Boolean; True=-1, False=0.
            /// </summary>
            Bool = 11,

            /// <summary>
            ///     Variant, only allowed with arrays.
            /// </summary>
            Variant = 12,

            /// <summary>
            ///     Decimal value
            /// </summary>
            Decimal = 14,

            /// <summary>
            ///     Signed char.
            /// </summary>
            I1 = 16,

            /// <summary>
            ///     Unsigned char.
            /// </summary>
            UI1 = 17,

            /// <summary>
            ///     Unsigned 16-bit value.
            /// </summary>
            UI2 = 18,

            /// <summary>
            ///     Unsigned 32-bit value.
            /// </summary>
            UI4 = 19,

            /// <summary>
            ///     Large integer.
            /// </summary>
            I8 = 20,

            /// <summary>
            ///     Large unsigned integer.
            /// </summary>
            UI8 = 21,

            /// <summary>
            ///     Signed machine int.
            /// </summary>
            Int = 22,

            /// <summary>
            ///     Unsigned machine int.
            /// </summary>
            UInt = 23,

            /// <summary>
            ///     null terminated string.
            /// </summary>
            LPStr = 30,

            /// <summary>
            ///     wide null terminated string.
            /// </summary>
            LPWStr = 31,

            /// <summary>
            ///     FILETIME structure.
            /// </summary>
            Filetime = 64,

            /// <summary>
            ///     Length-prefixed bytes.
            /// </summary>
            Blob = 65,

            /// <summary>
            ///     Name of the stream follows.
            /// </summary>
            Stream = 66,

            /// <summary>
            ///     Name of the storage follows.
            /// </summary>
            Storage = 67,

            /// <summary>
            ///     Stream follows.
            /// </summary>
            StreamObject = 68,

            /// <summary>
            ///     Storage follows.
            /// </summary>
            StoredObject = 69,

            /// <summary>
            ///     BLOB portion of the BLOB - OBJECT pair.
            /// </summary>
            BlobObject = 70,

            /// <summary>
            ///     Clipboard format.
            /// </summary>
            ClipFormat = 71,

            /// <summary>
            ///     Class ID.
            /// </summary>
            CLSID = 72,

            /// <summary>
            ///     Simple counted array.
            /// </summary>
            Vector = 0x1000,

            /// <summary>
            ///     SAFEARRAY.
            /// </summary>
            Array = 0x2000,

            /// <summary>
            ///     Void * - used with VT_VARIANT and VT_ARRAY only.
            /// </summary>
            ByRef = 0x4000,

            /// <summary>
            ///     Mask for the base type.
            /// </summary>
            TypeMask = 0x0fff,
        }
    }
}
