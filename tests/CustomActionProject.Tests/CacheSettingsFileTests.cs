/*
 * Checks what BSUtilityCacheSettingsFile.Install writes. Each test writes Settings.xml into a
 * fresh source folder, runs the action, and loads the copy it leaves under the same name in the
 * destination folder.
 */
using System;
using System.IO;
using System.Xml;
using Intel.SELVILIN.Bootstrapper.UX;
using Xunit;

namespace CustomActionProject.Tests
{
    public class CacheSettingsFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random pair of
        /// folders, which Dispose removes recursively.
        /// </summary>
        private readonly string source = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
        private readonly string destination = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );

        public CacheSettingsFileTests()
        {
            Directory.CreateDirectory( source );
            Directory.CreateDirectory( destination );
        }

        public void Dispose()
        {
            Directory.Delete( source, true );
            Directory.Delete( destination, true );
        }

        private XmlDocument Cache( string settings )
        {
            string sourceFile = Path.Combine( source, "Settings.xml" );
            File.WriteAllText( sourceFile, settings );

            // The last two arguments are the values expected back as EffectiveConfig and
            // EffectiveInstallDir under an installer settings root, next to the source's own Tic.
            Assert.True( new BSUtilityCacheSettingsFile(
                "cache", sourceFile, destination, "Custom", "/opt/wifi" ).Install() );

            var saved = new XmlDocument();
            saved.Load( Path.Combine( destination, "Settings.xml" ) );
            return saved;
        }

        [Fact]
        public void InstallerSettingsGetTheEffectiveValues()
        {
            XmlDocument saved = Cache( "<SELVILINInstallerSettings><Tic>1</Tic></SELVILINInstallerSettings>" );

            Assert.Equal( "1", saved.SelectSingleNode( "/SELVILINInstallerSettings/Tic" ).InnerText );
            Assert.Equal( "Custom", saved.SelectSingleNode( "/SELVILINInstallerSettings/EffectiveConfig" ).InnerText );
            Assert.Equal( "/opt/wifi", saved.SelectSingleNode( "/SELVILINInstallerSettings/EffectiveInstallDir" ).InnerText );
        }

        [Fact]
        public void OtherSettingsAreSavedUnchanged()
        {
            XmlDocument saved = Cache( "<OtherSettings><Tic>1</Tic></OtherSettings>" );

            // The root name decides the treatment: the same Tic child under OtherSettings comes
            // back with no Effective elements added.
            Assert.Equal( "<OtherSettings><Tic>1</Tic></OtherSettings>", saved.DocumentElement.OuterXml );
        }
    }
}
