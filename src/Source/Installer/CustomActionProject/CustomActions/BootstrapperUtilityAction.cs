using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace Intel.SELVILIN.Bootstrapper.UX
{
    /// <summary>
    /// Base type for utility actions that can be chained. Each instance is represented in xml
    /// like {TypeId} {Id}="{Value}" {Before}="{Value}" {After}="{value}"
    /// </summary>
    public class BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BootstrapperUtilityAction()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BootstrapperUtilityAction(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public virtual string TypeId
        {
            get { return "UtilityAction"; }
        }

        /// <summary>
        /// Gets or sets an identifier for this action
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the id of an action which must be executed before this one, or null if there are no dependencies
        /// </summary>
        public string ExecuteBefore { get; set; }

        /// <summary>
        /// Gets or sets the id of an action which must be executed after this one, or null if there are no dependencies
        /// </summary>
        public string ExecuteAfter { get; set; }

        /// <summary>
        /// Imports data from an xml file.
        /// </summary>
        /// <param name="node">The xml file node containing the data</param>
        public void LoadXml(XmlNode node)
        {
            // Id is required: a node without an Id attribute throws here. Before and After are
            // optional and keep their current values when absent.
            Id = node.Attributes["Id"].Value;
            if(node.Attributes["Before"] != null)
                ExecuteBefore = node.Attributes["Before"].Value;

            if(node.Attributes["After"] != null)
                ExecuteAfter = node.Attributes["After"].Value;

            // Base attributes are read before the derived properties, so overrides can rely on Id,
            // ExecuteBefore and ExecuteAfter being set.
            LoadActionProperties(node);
        }

        /// <summary>
        /// Saves this element to an xml file
        /// </summary>
        /// <param name="saveFile">The xml file document we are changing</param>
        /// <param name="node">The parent node which will contain this data</param>
        public void SaveXml(XmlDocument saveFile, XmlNode node)
        {
            // The element name comes from TypeId, so each derived type must return a distinct name
            // for its elements to be told apart.
            XmlElement element = saveFile.CreateElement(TypeId);
            element.SetAttribute("Id", Id);
            // Before and After are written only when non-null, so a null dependency is still null
            // after a save and reload.
            if(ExecuteBefore != null)
                element.SetAttribute("Before", ExecuteBefore);

            if(ExecuteAfter != null)
                element.SetAttribute("After", ExecuteAfter);

            // Derived parameters are written as children of the new element.
            XmlNode memberNode = node.AppendChild(element);
            SaveActionProperties(saveFile, memberNode);
        }

        /// <summary>
        /// When implemented in derived classes, this is called from LoadXml to initialize an action's parameters
        /// </summary>
        /// <param name="node">The node read from xml</param>
        public virtual void LoadActionProperties(XmlNode node) { }

        /// <summary>
        /// When implemented in derived classes, this is called from SaveXml to save an action's parameters
        /// </summary>
        /// <param name="saveFile">The xml save document</param>
        /// <param name="node">The xml node to save</param>
        public virtual void SaveActionProperties(XmlDocument saveFile, XmlNode node) { }

        /// <summary>
        /// When implemented in derived classes, this specifies which action to execute for install
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public virtual bool Install()
        {
            // The base phases report success without doing anything, so an action that overrides
            // only Install is a successful no-op in the other phases.
            return true;
        }

        /// <summary>
        /// When implemented in derived classes, this specifies which action to execute for uninstall
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public virtual bool Uninstall()
        {
            return true;
        }

        /// <summary>
        /// Same default as Install and Uninstall: does nothing and reports success.
        /// </summary>
        public virtual bool Repair()
        {
            return true;
        }
    }

    /// <summary>
    /// Performs RegSetValueEx in a given hive. Supports string and DWORD values.
    /// </summary>
    public class InvokeRegistry
    {
        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKey(
            UIntPtr hKey,
            string lpSubKey,
            out UIntPtr phkResult);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            int Reserved,
            string lpClass,
            RegOption dwOptions,
            RegSAM samDesired,
            UIntPtr lpSecurityAttributes,
            out UIntPtr phkResult,
            out RegResult lpdwDisposition);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(
            UIntPtr hKey);

        /// <summary>
        /// This overload is for REG_SZ: name and data go as ANSI strings, and cbData is the byte
        /// length including the terminating null.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(
            UIntPtr hKey,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string lpValueName,
            int Reserved,
            Microsoft.Win32.RegistryValueKind dwType,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string lpData,
            int cbData);

        /// <summary>
        /// This overload is for binary data such as REG_DWORD: lpData points to an unmanaged buffer
        /// of cbData bytes that the caller fills.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern UInt32 RegSetValueEx(
                UIntPtr hKey,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
                string lpValueName,
                int Reserved,
                Microsoft.Win32.RegistryValueKind dwType,
                IntPtr lpData,
                int cbData);

        /// <summary>
        /// These are the predefined root-key handle values. They are cast through uint to UIntPtr
        /// and passed as hKey.
        /// </summary>
        public enum RegHive : uint
        {
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003
        }

        public enum RegResult
        {
            CreatedNewKey = 1,
            OpenedExistingKey = 2
        }

        [Flags]
        public enum RegOption
        {
            NonVolatile = 0x00000000,  // Parameter is ignored; the key is not volatile.
            Volatile = 0x00000001, // The key is volatile; it is not preserved when the system is restarted.
            CreateLink = 0x00000002, // The key is a symbolic link.
            BackupRestore = 0x00000004, // If this flag is set, the function ignores the samDesired parameter
            OpenLink = 0x00000008 // Do not normalize link target 
        }

        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00000001,   // Required to query the values of a registry key.
            SetValue = 0x00000002,   // Required to create, delete, or set a registry value.
            CreateSubKey = 0x00000004,   // Required to create a subkey of a registry key.
            EnumerateSubKeys = 0x00000008,   // Required to enumerate the subkeys of a registry key.
            Notify = 0x00000010,   // Required to request change notifications for a registry key or for subkeys of a registry key.
            CreateLink = 0x00000020,   // Required to create a symbolic link to a registry key.
            WOW64_32Key = 0x00000200,   // Indicates that an application on 64-bit Windows should operate on the 32-bit registry view. 
            WOW64_64Key = 0x00000100,   // Indicates that an application on 64-bit Windows should operate on the 64-bit registry view.
            WOW64_Res = 0x00000300,   // Combination of WOW64_32Key | WOW64_64Key
            Read = 0x00020019,   // Combination of KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY & ~SYNCHRONIZE
            Write = 0x00020006,   // Combination of KEY_SET_VALUE | KEY_CREATE_SUB_KEY & ~SYNCHRONIZE
            Execute = 0x00020019, // Same as READ
            AllAccess = 0x000f003f  // Combination of KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY | KEY_CREATE_SUB_KEY | KEY_CREATE_LINK | KEY_SET_VALUE & ~SYNCHRONIZE
        }

        /// <summary>
        /// Writes a REG_SZ value and returns true only if both the open/create and the set succeed.
        /// A null value throws on value.Length, and callers' catch blocks absorb that.
        /// </summary>
        public static bool RegistryWriteValue(
            RegHive hive,
            string key,
            string name,
            string value )
        {
            UIntPtr hkResult = System.UIntPtr.Zero;
            RegResult result;
            bool retValue = false;

            try
            {
                // RegCreateKeyEx opens the key if it exists and creates it otherwise, so a write
                // to a missing path creates the path. WOW64_64Key selects the 64-bit registry view
                // whatever the bitness of this process; 32-bit Windows ignores the flag. Zero
                // means ERROR_SUCCESS, and any other code makes the method return false.
                if( RegCreateKeyEx(
                    (UIntPtr)(uint)hive,
                    key,
                    0,
                    null,
                    RegOption.NonVolatile,
                    RegSAM.WOW64_64Key |RegSAM.AllAccess,
                    UIntPtr.Zero,
                    out hkResult,
                    out result ) == 0 )
                {
                    // cbData counts the terminating null as well as the characters, so "TRUE" is
                    // sent as 5 and String.Empty as 1. The LPStr marshalling sends one byte per
                    // character, which is why the character count is used as a byte count.
                    int size = value.Length + 1;

                    if( RegSetValueEx(
                        hkResult,
                        name,
                        0,
                        Microsoft.Win32.RegistryValueKind.String,
                        value,
                        size ) == 0 )
                    {
                        retValue = true;
                    }
                }
            }
            finally
            {
                // The handle is closed only if RegCreateKeyEx handed one back. hkResult starts as
                // zero so that a failed open skips the close.
                if( System.UIntPtr.Zero != hkResult )
                {
                    RegCloseKey( hkResult );
                }
            }

            return retValue;
        }


        /// <summary>
        /// Writes a REG_DWORD value. Apart from the data buffer, it follows the same open/create,
        /// set and close sequence as the string overload.
        /// </summary>
        public static bool RegistryWriteValue(
            RegHive hive,
            string key,
            string name,
            int value)
        {
            UIntPtr hkResult = System.UIntPtr.Zero;
            RegResult result;
            bool retValue = false;

            try
            {
                if( RegCreateKeyEx(
                    (UIntPtr)(uint)hive,
                    key,
                    0,
                    null,
                    RegOption.NonVolatile,
                    RegSAM.WOW64_64Key | RegSAM.AllAccess,
                    UIntPtr.Zero,
                    out hkResult,
                    out result ) == 0 )
                {
                    // A REG_DWORD value is 4 bytes, which is what SizeOf(int) gives.
                    int size = System.Runtime.InteropServices.Marshal.SizeOf( typeof( int ) );
                    IntPtr dataPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal( size );
                    // The registry API reads the value from unmanaged memory, so the managed int
                    // is copied into the buffer before the call.
                    System.Runtime.InteropServices.Marshal.WriteInt32( dataPtr, value );

                    if( RegSetValueEx(
                        hkResult,
                        name,
                        0,
                        Microsoft.Win32.RegistryValueKind.DWord,
                        dataPtr,
                        size ) == 0 )
                    {
                        retValue = true;
                    }
                }
            }
            finally
            {
                if( System.UIntPtr.Zero != hkResult )
                {
                    RegCloseKey( hkResult );
                }
            }

            return retValue;
        }
    }

    /// <summary>
    /// Action to clean up leftover wireless setup files if present in the system.
    /// </summary>
    public class BSUtilityWindowsUpdateCleanup : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityWindowsUpdateCleanup()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityWindowsUpdateCleanup( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "CleanupWindowsUpdate"; }
        }

        /// <summary>
        /// In the Intel\Wireless folder on the system drive
        /// 1) Delete the Data and Data_BTHS directories, setup.xml and Setup.exe
        /// 2) Delete the Wireless folder and then the Intel folder if they are empty
        /// </summary>
        /// <returns>Always returns true</returns>
        public override bool Install()
        {
            // GetPathRoot of the system directory gives the system drive root, such as C:\, so
            // intelPath becomes C:\Intel.
            var systemDriveLetter = System.IO.Path.GetPathRoot(
                          System.Environment.SystemDirectory );
            var intelPath = System.IO.Path.Combine(
                                        systemDriveLetter, "Intel" );
            var intelWirelessPath =
                System.IO.Path.Combine( intelPath, "Wireless" );

            if( System.IO.Directory.Exists( intelWirelessPath ) )
            {
                // we found the folder lets clean up what we know is there
                var intelWirelessDataPath =
                    System.IO.Path.Combine( intelWirelessPath, "Data" );
                var intelWirelessBTHS_DataPath =
                    System.IO.Path.Combine( intelWirelessPath, "Data_BTHS" );

                // The subfolders and files are removed before the folder that contains them, so
                // that the non-recursive delete of the Wireless folder can succeed.
                AttemptDirectoryDeleteIgnoreError( intelWirelessBTHS_DataPath, true );
                AttemptDirectoryDeleteIgnoreError( intelWirelessDataPath, true );
                AttemptFileDeleteIgnoreError(
                    System.IO.Path.Combine( intelWirelessPath, "setup.xml" ) );
                AttemptFileDeleteIgnoreError(
                    System.IO.Path.Combine( intelWirelessPath, "Setup.exe" ) );
                // This delete is non-recursive, so the folder is removed only if it is now empty.
                // Otherwise the error is swallowed and the folder stays.
                AttemptDirectoryDeleteIgnoreError( intelWirelessPath );
            }

            // Cleanup the Intel folder if it exists and we didn't explicitly delete it
            // with the Wireless folder
            if( System.IO.Directory.Exists( intelPath ) )
            {
                // Also non-recursive: the folder is removed only when nothing else is left in it.
                AttemptDirectoryDeleteIgnoreError( intelPath );
            }
            return true;
        }

        /// <summary>
        /// Swallows every exception, so a locked or protected file is silently left behind.
        /// </summary>
        private void AttemptFileDeleteIgnoreError( string path )
        {
            try
            {
                System.IO.File.Delete( path );
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recursive is false by default, so a folder that is not empty throws and is left in
        /// place.
        /// </summary>
        private void AttemptDirectoryDeleteIgnoreError(
            string path,
            bool recursive = false )
        {
            try
            {
                System.IO.Directory.Delete( path, recursive );
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Action to reset the ForceDriverRemoval flag to allow customers with Intel drivers already
    /// installed to transition to the WindowsUpdate based driver install.
    /// </summary>
    public class BSUtilityHPWUForceDriverRemovalFlagBackup : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityHPWUForceDriverRemovalFlagBackup()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityHPWUForceDriverRemovalFlagBackup( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "WUForceDriverRemovalFlagBackup"; }
        }

        /// <summary>
        /// Backup the ForceDriverRemoval flag they had been prepped with 
        /// If SOFTWARE\Intel\WirelessDriver\Install   TRUE 
        /// Then SOFTWARE\Intel\WirelessDriver\Install   xTRUE
        /// </summary>
        /// <returns>Always returns true</returns>
        public override bool Install()
        {
            // Every failure is absorbed here, and the action always reports success.
            try
            {
                var regInstallPath =
                    @"SOFTWARE\Intel\WirelessDriver\Install";

                Microsoft.Win32.RegistryKey Key =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    regInstallPath );

                if( Key != null )
                {
                    var forceDriverRemoval = (string)Key.GetValue(
                        "FORCEDRIVERREMOVAL" );

                    // The lowercase comparison accepts any casing of "true", such as TRUE or True.
                    // A missing value gives null, and the ToLower call then throws into the catch
                    // below, so nothing is written and the method still returns true. A value that
                    // is not a string fails the cast in the same way.
                    if( "true" == forceDriverRemoval.ToLower() )
                    {
                        // The value is rewritten as "xTRUE" rather than deleted. The restore
                        // action later turns exactly this marker back into "TRUE", so the two
                        // actions must agree on the marker.
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                            Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                            regInstallPath,
                            "FORCEDRIVERREMOVAL",
                            "xTRUE");
                    }
                    Key.Close();
                }
            }
            catch( Exception )
            {
            }
            return true;
        }
    }

    /// <summary>
    /// Action to restore the ForceDriverRemoval flag to allow customers with Intel drivers already
    /// installed to transition to the WindowsUpdate based driver install.
    /// </summary>
    public class BSUtilityHPWUForceDriverRemovalFlagRestore : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityHPWUForceDriverRemovalFlagRestore()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityHPWUForceDriverRemovalFlagRestore( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "WUForceDriverRemovalFlagRestore"; }
        }

        /// <summary>
        /// Restore the forceeDriverRemoval flag they had been prepped with
        /// If SOFTWARE\Intel\WirelessDriver\Install   xTRUE
        /// Then SOFTWARE\Intel\WirelessDriver\Install   TRUE
        /// </summary>
        /// <returns>Always returns true</returns>
        public override bool Install()
        {
            try
            {
                var regInstallPath =
                    @"SOFTWARE\Intel\WirelessDriver\Install";

                Microsoft.Win32.RegistryKey Key =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    regInstallPath );

                if( Key != null )
                {
                    var ForceDriverRemoval = (string)Key.GetValue(
                        "FORCEDRIVERREMOVAL" );

                    // The restore action matches "xtrue" in lowercase, so it recognises the
                    // "xTRUE" written by the backup action. Any other value, including a plain
                    // "TRUE", is left alone.
                    if( "xtrue" == ForceDriverRemoval.ToLower() )
                    {
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                            Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                            regInstallPath,
                            "FORCEDRIVERREMOVAL",
                            "TRUE");
                    }
                    Key.Close();
                }
            }
            catch( Exception )
            {
            }
            return true;
        }
    }

    /// <summary>
    /// Action to remove the leftovers of the old 1560 install once the new product code is registered
    /// </summary>
    public class BSUtility1560UpgradeCleanup : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtility1560UpgradeCleanup()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtility1560UpgradeCleanup( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Creates a new instance with a specified id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        /// <param name="old1560ProductCode">The MSI product code we are checking to see if it is removable</param>
        /// <param name="newProductCode">For 17.1 the orphaned product code</param>
        public BSUtility1560UpgradeCleanup(
            string id,
            string old1560ProductCode,
            string newProductCode)
        {
            Id = id;
            Old1560ProductCode = old1560ProductCode;
            NewProductCode = newProductCode;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "Cleanup1560Upgrade"; }
        }

        public string Old1560ProductCode { get; set; }

        public string NewProductCode { get; set; }

        public override void LoadActionProperties(XmlNode node)
        {
            foreach( XmlNode param in node.ChildNodes )
            {
                // Parameters appear as Parameter child elements. Both element and Name are matched
                // case-sensitively, and unknown names are ignored. If a name repeats, the last
                // occurrence wins.
                if( string.Compare( param.Name, "Parameter" ) == 0 &&
                    param.Attributes["Name"] != null )
                {
                    if( string.Compare( param.Attributes["Name"].Value, "Old1560ProductCode" ) == 0 )
                    {
                        // A Value attribute takes precedence over the element's inner text.
                        if( param.Attributes["Value"] != null )
                            Old1560ProductCode = param.Attributes["Value"].Value;
                        else
                            Old1560ProductCode = param.InnerText;
                    }
                    if( string.Compare( param.Attributes["Name"].Value, "NewProductCode" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            NewProductCode = param.Attributes["Value"].Value;
                        else
                            NewProductCode = param.InnerText;
                    }
                }
            }
        }

        /// <summary>
        /// The parameters are always written with a Value attribute, in a form LoadActionProperties
        /// reads back.
        /// </summary>
        public override void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {
            XmlElement parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "Old1560ProductCode" );
            parameter.SetAttribute( "Value", Old1560ProductCode );
            node.AppendChild( parameter );

            parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "NewProductCode" );
            parameter.SetAttribute( "Value", NewProductCode );
            node.AppendChild( parameter );
        }

        /// <summary>
        /// Checks if the Intel 1560 setup does not actually own the product code, if not 
        /// assumes the GUID belongs to the 1560 installer and we should remove it
        /// This ensures if it's already removed we won't remove the wrong entry in ARP
        /// and if so removes related entries that ICHAIN does not remove.
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            // Nothing happens unless both codes are non-empty and the old code equals the single
            // hard-coded code. The old code is lowercased first, so the configured value may use
            // any casing.
            if( Old1560ProductCode != null && Old1560ProductCode.Length > 0 &&
                NewProductCode != null && NewProductCode.Length > 0 &&
                Old1560ProductCode.ToLower().Equals( "{8920a7f4-9326-4fde-97a7-549fb59fd209}" ) )
            {
                var bNewProductCodeInstalled = false;
                List<string> regPaths = new List<string>();
                List<string> dependencyMSIGuids = new List<string>();
                List<string> pkgCachePaths = new List<string>();

                regPaths.Add( @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" );
                regPaths.Add( @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" );
                regPaths.Add( @"SOFTWARE\Classes\Installer\Dependencies\" );
                dependencyMSIGuids.Add( @"{1D044ADD-DEE2-4140-AF95-EBECCDB0B702}" );
                dependencyMSIGuids.Add( @"{CD1ACF27-9AC7-406F-98F9-BE9A95E92A26}" );
                dependencyMSIGuids.Add( @"{5518D57D-5164-4E72-B501-45DCBD5CA953}" );
                // The old product code itself is also a Package Cache folder name, so it is
                // removed along with the fixed entries below.
                pkgCachePaths.Add( Old1560ProductCode );
                pkgCachePaths.Add( @"{5368D82D-CAA5-48CC-9017-5BAAAB87591B}v15.6.0" );
                pkgCachePaths.Add( @"{5664EF6C-10AA-409E-BC99-14618BEAD171}v15.6.0" );
                pkgCachePaths.Add( @"{FA026B12-71FB-4996-9B82-F64F70B06453}v15.6.0" );
                pkgCachePaths.Add( @"B521F279FD183D4694BC7951C156EF9C3F5AD39B" );

                // Check whether the new product code is registered
                foreach( var item in regPaths )
                {
                    // Each Uninstall parent ends with a backslash, so appending the product code
                    // forms its subkey path. The loop stops at the first parent where that subkey
                    // exists.
                    Microsoft.Win32.RegistryKey Key =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                         item + NewProductCode, true );
                    try
                    {
                        if( Key != null )
                        {
                            Key.Close();
                            bNewProductCodeInstalled = true;
                            break;
                        }
                    }
                    finally
                    {
                        if( Key != null )
                        {
                            Key.Dispose();
                        }
                    }
                }

                //if we have used the 17.1 product code, then remove old HSW 15.6
                if( bNewProductCodeInstalled )
                {
                    //Delete related install files from the cache
                    string allUsersPath = System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.CommonApplicationData );
                    allUsersPath = System.IO.Path.Combine(
                        allUsersPath, @"Package Cache\" );

                    // Each entry is a folder under CommonApplicationData\Package Cache. Entries
                    // that do not exist are skipped. A failed recursive delete is ignored, and the
                    // registry cleanup below still runs.
                    foreach( var item in pkgCachePaths )
                    {
                        var path = System.IO.Path.Combine(
                            allUsersPath, item );

                        if( System.IO.Directory.Exists( path ) )
                        {
                            try
                            {
                                System.IO.Directory.Delete( path, true );
                            }
                            catch
                            {
                            }
                        }
                    }

                    //Delete old registry entries
                    foreach( var item in regPaths )
                    {
                        // The old product code is removed under every parent in regPaths, not only
                        // under the one where the new code was found.
                        RemoveRegKey( item, Old1560ProductCode );
                    }

                    foreach( var item in dependencyMSIGuids )
                    {
                        RemoveMSIDependencyRegKey( item );
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false without touching the registry when Old1560ProductCode is null. Otherwise
        /// it returns true only if a delete succeeded.
        /// </summary>
        bool RemoveMSIDependencyRegKey(string msiCode) 
        {
            if( Old1560ProductCode == null )
                return false;

            bool retValue = false;
            var dependenciesPath = @"SOFTWARE\Classes\Installer\Dependencies\";
            var dependencyMSIPath = dependenciesPath + msiCode + @"\";
            var dependentsPath = dependencyMSIPath + "Dependents\\";

            using( Microsoft.Win32.RegistryKey dependents =
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey( dependentsPath, true ) )
            {
                if( dependents != null )
                {
                    // The dependents count decides how much is removed. With more than one
                    // dependent, only the old product code's entry goes. With exactly one, the
                    // whole provider key under Dependencies is deleted without checking which
                    // dependent it is. With zero, nothing is deleted and false is returned.
                    int count = dependents.SubKeyCount;
                    dependents.Close();

                    // if the 1560 dependency is the only one
                    // remove the entire key otherwise just remove the dependecy
                    if( count > 1 )
                    {
                        retValue = RemoveRegKey( dependentsPath, Old1560ProductCode );
                    }
                    else if( count == 1 )
                    {
                        retValue = RemoveRegKey( dependenciesPath, msiCode );
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Deletes HKLM\parent\key with its whole subtree. Returns false if the parent or the key
        /// is missing or the delete throws. The parent is opened writable because DeleteSubKeyTree
        /// needs write access on it.
        /// </summary>
        bool RemoveRegKey(string parent, string key)
        {
            bool retValue = false;

            using( Microsoft.Win32.RegistryKey parentKey =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey( parent, true ) )
            {
                if( parentKey != null )
                {
                    using( Microsoft.Win32.RegistryKey Key = parentKey.OpenSubKey( key ) )
                    {
                        if( Key != null )
                        {
                            // The existence check's own handle on the key is closed before the
                            // tree under it is deleted.
                            Key.Close();

                            try
                            {
                                parentKey.DeleteSubKeyTree( key );

                                retValue = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                    parentKey.Close();
                }
            }

            return retValue;
        }
    }

    /// <summary>
    /// Action to silently remove an orphaned related product using its product code
    /// </summary>
    public class BSUtilityRemoveRelatedOrphan : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityRemoveRelatedOrphan()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityRemoveRelatedOrphan( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Creates a new instance with a specified id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        /// <param name="orphanProductCode">The MSI product code we want to remove</param>
        public BSUtilityRemoveRelatedOrphan(
            string id,
            string orphanProductCode)
        {
            Id = id;
            OrphanProductCode = orphanProductCode;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "RemoveRelatedOrphan"; }
        }

        public string OrphanProductCode { get; set; }

        /// <summary>
        /// Reads OrphanProductCode from Parameter children. A Value attribute wins over inner text,
        /// and other names are ignored.
        /// </summary>
        public override void LoadActionProperties(XmlNode node)
        {
            foreach( XmlNode param in node.ChildNodes )
            {
                if( string.Compare( param.Name, "Parameter" ) == 0 &&
                    param.Attributes["Name"] != null ) 
                {
                    if( string.Compare( param.Attributes["Name"].Value, "OrphanProductCode" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            OrphanProductCode = param.Attributes["Value"].Value;
                        else
                            OrphanProductCode = param.InnerText;
                    }
                }
            }
        }

        public override void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {
            XmlElement parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "OrphanProductCode" );
            parameter.SetAttribute( "Value", OrphanProductCode );
            node.AppendChild( parameter );
        }

        /// <summary>
        /// Checks if the Intel 1560 setup does actually own the product code, if it does
        /// assume the IntelPCA setup got that GUID due to backward compatibility
        /// and we should attempt to remove it
        /// This ensures the 1560 and 6ESeries do not contain entries for one another
        /// thus supporting the upgrade path we intend.
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            // The silent UI setting applies to all later installer calls in this process, not just
            // the one below.
            Microsoft.Deployment.WindowsInstaller.Installer.SetInternalUI(
                Microsoft.Deployment.WindowsInstaller.InstallUIOptions.Silent );
            // InstallState.Absent removes the product. REBOOT=ReallySuppress stops the removal
            // from restarting the machine. The method returns true whenever ConfigureProduct
            // returns.
            Microsoft.Deployment.WindowsInstaller.Installer.ConfigureProduct(
                OrphanProductCode,
                0,
                Microsoft.Deployment.WindowsInstaller.InstallState.Absent,
                " ICHAIN=TRUE REBOOT=ReallySuppress " );
            return true;
        }
    }

    /// <summary>
    /// Modifies the settings xml to be saved in the local install directory allowing
    /// uninstalls to have the proper configuration on the setup.exe command line
    /// </summary>
    public class BSUtilityCacheSettingsFile : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityCacheSettingsFile()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityCacheSettingsFile( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Creates a new instance with a specified id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        /// <param name="settingsSourcePath">The full path to the source settings file</param>
        /// <param name="settingsDestPath">The directory to save the settings file in</param>
        /// <param name="effectiveConfig">The command line configure value</param>
        /// <param name="effectiveInstallDir">The command line installed to value</param>
        public BSUtilityCacheSettingsFile(
            string id,
            string settingsSourcePath,
            string settingsDestPath,
            string effectiveConfig,
            string effectiveInstallDir)
        {
            Id = id;
            SettingsSourcePath = settingsSourcePath;
            SettingsDestinationPath = settingsDestPath;
            EffectiveConfiguration = effectiveConfig;
            EffectiveInstallDir = effectiveInstallDir;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "CacheSettings"; }
        }

        public string SettingsSourcePath { get; set; }

        public string SettingsDestinationPath { get; set; }

        public string EffectiveConfiguration { get; set; }

        public string EffectiveInstallDir { get; set; }

        /// <summary>
        /// The four names are matched case-sensitively. A Value attribute wins over inner text, and
        /// the last duplicate wins.
        /// </summary>
        public override void LoadActionProperties(XmlNode node)
        {
            foreach( XmlNode param in node.ChildNodes )
            {
                if( string.Compare( param.Name, "Parameter" ) == 0 &&
                    param.Attributes["Name"] != null )
                {
                    if( string.Compare( param.Attributes["Name"].Value, "SourcePath" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            SettingsSourcePath = param.Attributes["Value"].Value;
                        else
                            SettingsSourcePath = param.InnerText;
                    }
                    else if( string.Compare( param.Attributes["Name"].Value, "DestPath" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            SettingsDestinationPath = param.Attributes["Value"].Value;
                        else
                            SettingsDestinationPath = param.InnerText;
                    }
                    else if( string.Compare( param.Attributes["Name"].Value, "EffectiveConfig" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            EffectiveConfiguration = param.Attributes["Value"].Value;
                        else
                            EffectiveConfiguration = param.InnerText;
                    }
                    else if( string.Compare( param.Attributes["Name"].Value, "EffectiveInstallDir" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            EffectiveInstallDir = param.Attributes["Value"].Value;
                        else
                            EffectiveInstallDir = param.InnerText;
                    }
                }
            }
        }

        public override void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {
            XmlElement parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "SourcePath" );
            parameter.SetAttribute( "Value", SettingsSourcePath );
            node.AppendChild( parameter );

            parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "DestPath" );
            parameter.SetAttribute( "Value", SettingsDestinationPath );
            node.AppendChild( parameter );

            parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "EffectiveConfig" );
            parameter.SetAttribute( "Value", EffectiveConfiguration );
            node.AppendChild( parameter );

            parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "EffectiveInstallDir" );
            parameter.SetAttribute( "Value", EffectiveInstallDir );
            node.AppendChild( parameter );
        }

        /// <summary>
        /// Loads the Intel WiFi Bootstrapper settings file from the source location
        /// adds Effective command line values then saves the file to the destination directory.
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            XmlDocument src = new XmlDocument();
            // The path must name an existing XML file. A missing or malformed file throws here.
            src.Load( SettingsSourcePath );
            // If the root element is missing, the file is saved to the destination unchanged,
            // without the effective values.
            XmlNode srcNode = src.SelectSingleNode( "/SELVILINInstallerSettings" );

            if( srcNode != null )
            {
                // The values are appended to the copy in memory. The source file on disk is never
                // modified.
                XmlElement newEntryC = src.CreateElement( "EffectiveConfig" );
                newEntryC.InnerText = EffectiveConfiguration;
                srcNode.AppendChild( newEntryC );
                XmlElement newEntryIDir = src.CreateElement( "EffectiveInstallDir" );
                newEntryIDir.InnerText = EffectiveInstallDir;
                srcNode.AppendChild( newEntryIDir );
            }

            // save to driver bootstrapper update folder
            string settingsDestFile = System.IO.Path.Combine(
                SettingsDestinationPath, System.IO.Path.GetFileName( SettingsSourcePath ) );

            // The destination keeps the source file name. For example, a source of
            // D:\x\settings.xml and a destination of C:\dir give C:\dir\settings.xml. Load and
            // Save errors are not caught and reach the caller.
            src.Save( settingsDestFile );
            return true;
        }
    }

    /// <summary>
    /// Copies the system information values from the current user hive to the local machine hive
    /// </summary>
    public class BSUtilityPublishDellSettings : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityPublishDellSettings()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityPublishDellSettings( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "PublishDellSettings"; }
        }


        /// <summary>
        /// Loads the Dell information from its source location
        /// adds new entries so windows update driver assistant
        /// can manage driver updates more effectively
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            // Every failure is absorbed here. A throw part-way leaves the earlier copies in place,
            // and true is returned either way.
            try
            {
                var systemInfoPath =
                    @"SOFTWARE\Dell Computer Corporation\SysInfo";
                Microsoft.Win32.RegistryKey systemInfoKey =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    systemInfoPath );

                if( systemInfoKey != null )
                {
                    // The casts need REG_SZ values. A value of another type throws into the catch
                    // below, and the remaining copies are skipped.
                    string systemIdHex =
                        (string)systemInfoKey.GetValue( "SystemIdHex" );

                    string regulatoryId =
                        (string)systemInfoKey.GetValue( "RegulatoryID" );

                    string systemManufacturer =
                        (string)systemInfoKey.GetValue( "System Manufacturer" );

                    // Each value is copied only if it exists under the current-user key. Absent
                    // values are not created under the machine key.
                    if( systemIdHex != null )
                    {
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                            Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                            systemInfoPath,
                            "SystemIdHex",
                            systemIdHex );
                    }

                    if( regulatoryId != null )
                    {
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                            Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                            systemInfoPath,
                            "RegulatoryID",
                            regulatoryId );
                    }

                    if( systemManufacturer != null )
                    {
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                            Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                            systemInfoPath,
                            "System Manufacturer",
                            systemManufacturer );
                    }

                    systemInfoKey.Close();
                }

                // This key is read from the current-user hive and written under the same path in
                // the machine hive.
                var dellCustomPath = @"Software\Intel\Wireless\DellCustom";
                Microsoft.Win32.RegistryKey dellCustomKey =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    dellCustomPath );

                if( dellCustomKey != null )
                {
                    var msgId = dellCustomKey.GetValue( "MSGID" );

                    if( msgId != null )
                    {
                        // The unboxing cast only works for a REG_DWORD value. Any other type
                        // throws into the catch, so MSGID is not copied.
                        int msgIdInt = (int)msgId;
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                            Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                            dellCustomPath,
                            "MSGID",
                            msgIdInt );
                    }
                    dellCustomKey.Close();
                }
            }
            catch( Exception )
            {
            }

            return true;
        }
    }

    /// <summary>
    /// Slates the required fields to be set in ARP during install
    /// </summary>
    public class BSUtilityPublishARPSettings : BootstrapperUtilityAction
    {
        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityPublishARPSettings()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityPublishARPSettings( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Creates a new instance with a specified id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        /// <param name="ticNumber">The SKU/TIC used for the install</param>
        /// <param name="productCodeGUID">The MSI product code</param>
        /// <param name="productVersion">The MSI product version</param>
        public BSUtilityPublishARPSettings(
            string id,
            string ticNumber,
            string productCodeGUID,
            string productVersion )
        {
            Id = id;
            TicNumber = ticNumber;
            ProductCodeGUID = productCodeGUID;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "ARPSettings"; }
        }

        public string TicNumber { get; set; }

        public string ProductCodeGUID { get; set; }

        public string ProductVersion { get; set; }

        /// <summary>
        /// The three names are matched case-sensitively. A Value attribute wins over inner text,
        /// and the last duplicate wins.
        /// </summary>
        public override void LoadActionProperties(XmlNode node)
        {
            foreach( XmlNode param in node.ChildNodes )
            {
                if( string.Compare( param.Name, "Parameter" ) == 0 &&
                    param.Attributes["Name"] != null )
                {
                    if( string.Compare( param.Attributes["Name"].Value, "ProductCodeGUID" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            ProductCodeGUID = param.Attributes["Value"].Value;
                        else
                            ProductCodeGUID = param.InnerText;
                    }
                    else if( string.Compare( param.Attributes["Name"].Value, "ProductVersion" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            ProductVersion = param.Attributes["Value"].Value;
                        else
                            ProductVersion = param.InnerText;
                    }
                    else if( string.Compare( param.Attributes["Name"].Value, "TicNumber" ) == 0 )
                    {
                        if( param.Attributes["Value"] != null )
                            TicNumber = param.Attributes["Value"].Value;
                        else
                            TicNumber = param.InnerText;
                    }
                }
            }
        }

        public override void SaveActionProperties(XmlDocument saveFile, XmlNode node)
        {
            XmlElement parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "ProductCodeGUID" );
            parameter.SetAttribute( "Value", ProductCodeGUID );
            node.AppendChild( parameter );

            parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "ProductVersion" );
            parameter.SetAttribute( "Value", ProductVersion );
            node.AppendChild( parameter );

            parameter = saveFile.CreateElement( "Parameter" );
            parameter.SetAttribute( "Name", "TicNumber" );
            parameter.SetAttribute( "Value", TicNumber );
            node.AppendChild( parameter );
        }

        /// <summary>
        /// Fills in the ARP settings using prior known settings
        /// The assumption is the PCA runs this first to know the MSI GUID
        /// and version number which are not available externally.
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            try
            {
                // On 64-bit Windows, the 32-bit Uninstall entries live under Wow6432Node. The path
                // names that node explicitly because the write always uses the 64-bit view.
                if( SystemInfo.IsWin64() )
                {
                    // The Comments value gets a "TIC: " prefix; for example, TicNumber 12345 gives
                    // "TIC: 12345". A null TicNumber leaves just "TIC: ".
                    var regUpgradeArpPath =
                        @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCodeGUID;

                    Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                                Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                                regUpgradeArpPath,
                                "Comments",
                                "TIC: " + TicNumber );
                }
                else
                {
                    var regUpgradeArpPath =
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCodeGUID;

                    Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                                Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                                regUpgradeArpPath,
                                "Comments",
                                "TIC: " + TicNumber );
                }

                var wirelessInstallPath = @"SOFTWARE\Intel\Wireless\Install";
                Microsoft.Win32.RegistryKey Key =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    wirelessInstallPath );

                // The key is opened only to check that it exists. RegistryWriteValue would
                // otherwise create it. A null ProductVersion throws in the second write, and that
                // throw is absorbed by the catch below.
                if( Key != null )
                {
                    Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                        wirelessInstallPath,
                        "TIC",
                        TicNumber );
                    Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                        wirelessInstallPath,
                        "Version",
                        ProductVersion );
                }
            }
            catch( Exception )
            {
            }
            return true;
        }

        /// <summary>
        /// Clears the TIC and version values written during install
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Uninstall()
        {
            try
            {
                var wirelessInstallPath = @"SOFTWARE\Intel\Wireless\Install";
                Microsoft.Win32.RegistryKey Key =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    wirelessInstallPath );

                if( Key != null )
                {
                    // The values are overwritten with empty strings rather than deleted, so the
                    // names stay under the key. Nothing is written if the key does not exist.
                    Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                        wirelessInstallPath,
                        "TIC",
                        String.Empty );
                    Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegistryWriteValue(
                        Intel.SELVILIN.Bootstrapper.UX.InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE,
                        wirelessInstallPath,
                        "Version",
                        String.Empty );
                }
            }
            catch( Exception )
            {
            }
            return true;
        }
    }

    /// <summary>
    /// Action to uninstall the BTHS driver that was included in WiFi 17.2
    /// </summary>
    public class BSUtilityRemoveBTHS : BootstrapperUtilityAction
    {
        /// <summary>
        /// Retrieve installed product codes based on the Upgrade 
        /// </summary>
        /// <param name="strUpGradecode">The product code of installer</param>
        /// <param name="reserved">value of zero</param>
        /// <param name="index">Index value, should start at 0</param>
        /// <param name="sbProductCode">Buffer to Hold Product Codes</param>
        /// <returns>This function returns zero (ERROR_SUCCESS) if it run successfully</returns>
        [System.Runtime.InteropServices.DllImport("msi.dll", SetLastError = true)]
        static extern uint MsiEnumRelatedProducts(string strUpGradecode,
                                                    Int32 reserved,
                                                    Int32 index,
                                                    System.Text.StringBuilder sbProductCode);    // ProductCode

        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityRemoveBTHS()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityRemoveBTHS( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "RemoveBTHS"; }
        }

        /// <summary>
        /// Uninstall without displaying a UI
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        private bool UninstallBths()
        {
            // The capacity of 39 holds a 38-character braced GUID plus the terminating null.
            System.Text.StringBuilder sbProductCode =
                new System.Text.StringBuilder( 39 );
            Int32 Index = 0;

            // The GUID is passed as the upgrade code, so the call finds products related to it.
            // Index 0 returns only the first related product, so at most one product is removed
            // per run.
            var resultEnum =
                MsiEnumRelatedProducts(
                "{5664EF6C-10AA-409E-BC99-14618BEAD171}", //BTHS product code
                0,
                Index,
                sbProductCode );

            // Any non-zero result, including the one for no related products, skips the removal,
            // and the method still returns true.
            if( resultEnum == 0 )
            {
                Microsoft.Deployment.WindowsInstaller.Installer.SetInternalUI(
                    Microsoft.Deployment.WindowsInstaller.InstallUIOptions.Silent );
                Microsoft.Deployment.WindowsInstaller.Installer.ConfigureProduct(
                    sbProductCode.ToString(),
                    0,
                    Microsoft.Deployment.WindowsInstaller.InstallState.Absent,
                    "REBOOT=ReallySuppress" );
            }

            return true;
        }

        /// <summary>
        /// Uninstall without displaying a UI
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            // Install and Repair both remove the product. Uninstall keeps the base no-op.
            return UninstallBths();
        }

        /// <summary>
        /// Uninstall without displaying a UI
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Repair()
        {
            return UninstallBths();
        }
    }

    /// <summary>
    /// Action to uninstall the connectivity applicaiton (CAM) that was included in WiFi 17.2
    /// </summary>
    public class BSUtilityRemoveCAM : BootstrapperUtilityAction
    {
        /// <summary>
        /// Retrieve installed product codes based on the Upgrade 
        /// </summary>
        /// <param name="strUpGradecode">The product code of installer</param>
        /// <param name="reserved">value of zero</param>
        /// <param name="index">Index value, should start at 0</param>
        /// <param name="sbProductCode">Buffer to Hold Product Codes</param>
        /// <returns>This function returns zero (ERROR_SUCCESS) if it run successfully</returns>
        [System.Runtime.InteropServices.DllImport("msi.dll", SetLastError = true)]
        static extern uint MsiEnumRelatedProducts(string strUpGradecode,
                                                    Int32 reserved,
                                                    Int32 index,
                                                    System.Text.StringBuilder sbProductCode);    // ProductCode

        /// <summary>
        /// Creates an empty instance
        /// </summary>
        public BSUtilityRemoveCAM()
        {
        }

        /// <summary>
        /// Creates a new instance with a specific id
        /// </summary>
        /// <param name="id">Name of the id which helps to link individual elements in a chain</param>
        public BSUtilityRemoveCAM( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Gets the identifier of this type of action. It is used as the xml element name.
        /// </summary>
        public override string TypeId
        {
            get { return "RemoveCAM"; }
        }

        /// <summary>
        /// Uninstall without displaying a UI
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        private bool UninstallCAM()
        {
            // The capacity of 39 holds a 38-character braced GUID plus the terminating null.
            System.Text.StringBuilder sbProductCode =
                new System.Text.StringBuilder( 39 );
            Int32 Index = 0;

            // The GUID is passed as the upgrade code. Index 0 means only the first related product
            // found is removed.
            var resultEnum =
                MsiEnumRelatedProducts(
                "{9A838C65-29FD-435B-A56A-5C617C2D62EA}", //CAM product code
                0,
                Index,
                sbProductCode );

            // A non-zero result means nothing is removed, and true is still returned.
            if( resultEnum == 0 )
            {
                Microsoft.Deployment.WindowsInstaller.Installer.SetInternalUI(
                    Microsoft.Deployment.WindowsInstaller.InstallUIOptions.Silent );
                Microsoft.Deployment.WindowsInstaller.Installer.ConfigureProduct(
                    sbProductCode.ToString(),
                    0,
                    Microsoft.Deployment.WindowsInstaller.InstallState.Absent,
                    "REBOOT=ReallySuppress" );
            }

            return true;
        }

        /// <summary>
        /// Uninstall without displaying a UI
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Install()
        {
            // Install and Repair both remove the product. Uninstall keeps the base no-op.
            return UninstallCAM();
        }

        /// <summary>
        /// Uninstall without displaying a UI
        /// </summary>
        /// <returns>True if the action succeeded, otherwise false</returns>
        public override bool Repair()
        {
            return UninstallCAM();
        }
    }
}
