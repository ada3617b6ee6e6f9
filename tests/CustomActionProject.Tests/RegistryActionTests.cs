/*
 * Tests the registry-based actions against Mono's registry, inside the Registry collection so that
 * every test shares one MachineRegistryFolder. Each test seeds keys in the machine or user hive,
 * runs an action's Install or Uninstall, and reads back what it left. Dispose clears the seeded
 * trees and the Package Cache folder after every test, so each test starts empty. The actions
 * cover value writes, backing up and restoring a flag, copying user settings to the machine hive,
 * publishing uninstall data, and cleaning up an old install.
 */
using System;
using System.IO;
using Intel.SELVILIN.Bootstrapper.UX;
using Microsoft.Win32;
using Xunit;

namespace CustomActionProject.Tests
{
    /// <summary>
    /// Points Mono's HKEY_LOCAL_MACHINE at a folder of its own for the registry tests
    /// </summary>
    public class MachineRegistryFolder : IDisposable
    {
        /// <summary>
        /// The folder is set as the process's registry path before any test in the collection runs,
        /// and it is deleted recursively once all of them are done.
        /// </summary>
        private readonly string folder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

        public MachineRegistryFolder()
        {
            Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", folder );
        }

        public void Dispose()
        {
            Directory.Delete( folder, true );
        }
    }

    /// <summary>
    /// xUnit builds the collection fixture once and shares it with every class marked with this
    /// name. It does not run tests of one collection in parallel, so they never touch the one
    /// redirected hive at the same time.
    /// </summary>
    [CollectionDefinition( "Registry" )]
    public class RegistryCollection : ICollectionFixture<MachineRegistryFolder>
    {
    }

    [Collection( "Registry" )]
    public class RegistryActionTests : IDisposable
    {
        private const string DriverInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\WirelessDriver\Install";
        private const string WirelessInstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Intel\Wireless\Install";
        private const string SysInfo = @"SOFTWARE\Dell Computer Corporation\SysInfo";
        private const string DellCustom = @"Software\Intel\Wireless\DellCustom";
        private const string OldProduct = "{8920A7F4-9326-4FDE-97A7-549FB59FD209}";
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string Uninstall32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string Dependencies = @"SOFTWARE\Classes\Installer\Dependencies\";
        private const string SharedDependency = "{1D044ADD-DEE2-4140-AF95-EBECCDB0B702}";
        private const string OwnDependency = "{CD1ACF27-9AC7-406F-98F9-BE9A95E92A26}";

        /// <summary>
        /// The cleanup tests place the old product's cached folders here, under the common
        /// application data folder.
        /// </summary>
        private readonly string packageCache = Path.Combine( Environment.GetFolderPath(
            Environment.SpecialFolder.CommonApplicationData ), @"Package Cache\" );

        public void Dispose()
        {
            // DeleteSubKeyTree with false does not throw when a key is absent, so Dispose works
            // whichever keys a test created. Removing all of SOFTWARE under the machine hive wipes
            // every seeded machine key at once.
            Registry.LocalMachine.DeleteSubKeyTree( "SOFTWARE", false );
            Registry.CurrentUser.DeleteSubKeyTree( @"SOFTWARE\Dell Computer Corporation", false );
            Registry.CurrentUser.DeleteSubKeyTree( @"Software\Intel", false );
            if( Directory.Exists( packageCache ) )
                Directory.Delete( packageCache, true );
        }

        [Fact]
        public void RegistryWriteValueWritesStringsAndDwords()
        {
            Assert.True( InvokeRegistry.RegistryWriteValue(
                InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Test", "Text", "value" ) );
            Assert.True( InvokeRegistry.RegistryWriteValue(
                InvokeRegistry.RegHive.HKEY_LOCAL_MACHINE, @"SOFTWARE\Test", "Number", 7 ) );

            using( RegistryKey key = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Test" ) )
            {
                Assert.Equal( "value", key.GetValue( "Text" ) );
                // The int argument must land as a DWord rather than a string, and both writes must
                // report true.
                Assert.Equal( 7, key.GetValue( "Number" ) );
                Assert.Equal( RegistryValueKind.DWord, key.GetValueKind( "Number" ) );
            }
        }

        [Fact]
        public void ForceDriverRemovalFlagIsBackedUpAndRestored()
        {
            Registry.SetValue( DriverInstall, "FORCEDRIVERREMOVAL", "TRUE" );

            Assert.True( new BSUtilityHPWUForceDriverRemovalFlagBackup( "backup" ).Install() );
            // Backup renames the value in place by prefixing x, so TRUE becomes xTRUE; restore
            // strips it back to TRUE.
            Assert.Equal( "xTRUE", Registry.GetValue( DriverInstall, "FORCEDRIVERREMOVAL", null ) );

            Assert.True( new BSUtilityHPWUForceDriverRemovalFlagRestore( "restore" ).Install() );
            Assert.Equal( "TRUE", Registry.GetValue( DriverInstall, "FORCEDRIVERREMOVAL", null ) );
        }

        [Fact]
        public void OtherForceDriverRemovalValuesAreLeftAlone()
        {
            Registry.SetValue( DriverInstall, "FORCEDRIVERREMOVAL", "FALSE" );

            new BSUtilityHPWUForceDriverRemovalFlagBackup( "backup" ).Install();
            new BSUtilityHPWUForceDriverRemovalFlagRestore( "restore" ).Install();

            // A value other than TRUE passes through both steps unchanged; their return values are
            // not checked here.
            Assert.Equal( "FALSE", Registry.GetValue( DriverInstall, "FORCEDRIVERREMOVAL", null ) );
        }

        [Fact]
        public void DellSettingsThatExistReachTheMachineHive()
        {
            Registry.SetValue( @"HKEY_CURRENT_USER\" + SysInfo, "SystemIdHex", "0x0A1B" );
            Registry.SetValue( @"HKEY_CURRENT_USER\" + SysInfo, "RegulatoryID", "P42" );
            Registry.SetValue( @"HKEY_CURRENT_USER\" + DellCustom, "MSGID", 5, RegistryValueKind.DWord );

            // SystemIdHex and RegulatoryID are copied from the user SysInfo key, and the DWord
            // MSGID from the user custom key, into the same paths under the machine hive.
            Assert.True( new BSUtilityPublishDellSettings( "dell" ).Install() );

            using( RegistryKey key = Registry.LocalMachine.OpenSubKey( SysInfo ) )
            {
                Assert.Equal( "0x0A1B", key.GetValue( "SystemIdHex" ) );
                Assert.Equal( "P42", key.GetValue( "RegulatoryID" ) );
                // System Manufacturer was never set in the user hive, so a missing source value
                // must stay missing rather than become empty.
                Assert.Null( key.GetValue( "System Manufacturer" ) );
            }
            Assert.Equal( 5, Registry.GetValue( @"HKEY_LOCAL_MACHINE\" + DellCustom, "MSGID", null ) );
        }

        [Fact]
        public void ArpSettingsArePublishedAndCleared()
        {
            // The wireless Install key has to exist beforehand; the next test shows the action
            // does not create it otherwise.
            Registry.LocalMachine.CreateSubKey( @"SOFTWARE\Intel\Wireless\Install" ).Close();
            var arp = new BSUtilityPublishARPSettings( "arp", "TIC42", "{PRODUCT}", "1.2.3" );
            // The uninstall entry is expected under Wow6432Node on a 64-bit system, so the test
            // follows SystemInfo.IsWin64 to find it.
            string uninstall = SystemInfo.IsWin64() ?
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{PRODUCT}" :
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{PRODUCT}";

            Assert.True( arp.Install() );
            Assert.Equal( "TIC: TIC42", Registry.GetValue( uninstall, "Comments", null ) );
            Assert.Equal( "TIC42", Registry.GetValue( WirelessInstall, "TIC", null ) );
            Assert.Equal( "1.2.3", Registry.GetValue( WirelessInstall, "Version", null ) );

            Assert.True( arp.Uninstall() );
            // Uninstall blanks TIC and Version to empty strings rather than deleting them, so
            // GetValue returns "" and not the null default.
            Assert.Equal( "", Registry.GetValue( WirelessInstall, "TIC", null ) );
            Assert.Equal( "", Registry.GetValue( WirelessInstall, "Version", null ) );
        }

        [Fact]
        public void ArpSettingsSkipTheWirelessKeyWhereItIsMissing()
        {
            Assert.True( new BSUtilityPublishARPSettings( "arp", "TIC42", "{PRODUCT}", "1.2.3" ).Install() );

            // Install still reports true when the key is missing, and does not create it.
            Assert.Null( Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Intel\Wireless\Install" ) );
        }

        /// <summary>
        /// Registers the old 1560 install: its Uninstall keys, a dependency it shares with another
        /// product, one it is the only dependent of, and its Package Cache folders
        /// </summary>
        private void RegisterOld1560Install()
        {
            Registry.LocalMachine.CreateSubKey( Uninstall + OldProduct ).Close();
            Registry.LocalMachine.CreateSubKey( Uninstall32 + OldProduct ).Close();
            Registry.LocalMachine.CreateSubKey( Dependencies + SharedDependency + @"\Dependents\" + OldProduct ).Close();
            Registry.LocalMachine.CreateSubKey( Dependencies + SharedDependency + @"\Dependents\{OTHER}" ).Close();
            Registry.LocalMachine.CreateSubKey( Dependencies + OwnDependency + @"\Dependents\" + OldProduct ).Close();
            Directory.CreateDirectory( Path.Combine( packageCache, OldProduct ) );
            Directory.CreateDirectory( Path.Combine( packageCache, "B521F279FD183D4694BC7951C156EF9C3F5AD39B" ) );
        }

        [Fact]
        public void Old1560InstallIsRemovedOnceTheNewProductIsRegistered()
        {
            RegisterOld1560Install();
            // Registering the new product under the 64-bit Uninstall path alone is enough to let
            // the cleanup proceed.
            Registry.LocalMachine.CreateSubKey( Uninstall + "{NEW}" ).Close();

            Assert.True( new BSUtility1560UpgradeCleanup( "cleanup", OldProduct, "{NEW}" ).Install() );

            Assert.Null( Registry.LocalMachine.OpenSubKey( Uninstall + OldProduct ) );
            Assert.Null( Registry.LocalMachine.OpenSubKey( Uninstall32 + OldProduct ) );
            Assert.Null( Registry.LocalMachine.OpenSubKey( Dependencies + SharedDependency + @"\Dependents\" + OldProduct ) );
            Assert.NotNull( Registry.LocalMachine.OpenSubKey( Dependencies + SharedDependency + @"\Dependents\{OTHER}" ) );
            // The whole own dependency key is gone, not only its Dependents entry, while the
            // shared key keeps its {OTHER} dependent.
            Assert.Null( Registry.LocalMachine.OpenSubKey( Dependencies + OwnDependency ) );
            Assert.False( Directory.Exists( Path.Combine( packageCache, OldProduct ) ) );
            Assert.False( Directory.Exists( Path.Combine( packageCache, "B521F279FD183D4694BC7951C156EF9C3F5AD39B" ) ) );
        }

        [Fact]
        public void Old1560InstallStaysWhileTheNewProductIsNotRegistered()
        {
            RegisterOld1560Install();

            // Without the new product's Uninstall key, the action still returns true but removes
            // nothing.
            Assert.True( new BSUtility1560UpgradeCleanup( "cleanup", OldProduct, "{NEW}" ).Install() );

            Assert.NotNull( Registry.LocalMachine.OpenSubKey( Uninstall + OldProduct ) );
            Assert.NotNull( Registry.LocalMachine.OpenSubKey( Dependencies + OwnDependency ) );
            Assert.True( Directory.Exists( Path.Combine( packageCache, OldProduct ) ) );
        }
    }
}
