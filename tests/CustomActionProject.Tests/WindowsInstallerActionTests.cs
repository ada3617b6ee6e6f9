/*
 * Tests the Windows Installer removal actions against a product list that the MSI_PRODUCTS
 * variable points at. The list is a temp file with one "ProductCode UpgradeCode" line per
 * installed product, which each test writes and then reads back after the action.
 */
using System;
using System.IO;
using Intel.SELVILIN.Bootstrapper.UX;
using Xunit;

namespace CustomActionProject.Tests
{
    public class WindowsInstallerActionTests : IDisposable
    {
        private const string Bths = "{5664EF6C-10AA-409E-BC99-14618BEAD171}";
        private const string Cam = "{9A838C65-29FD-435B-A56A-5C617C2D62EA}";

        /// <summary>
        /// GetTempFileName creates the empty file at once; each test instance gets its own and
        /// deletes it in Dispose.
        /// </summary>
        private readonly string products = Path.GetTempFileName();

        public WindowsInstallerActionTests()
        {
            Environment.SetEnvironmentVariable( "MSI_PRODUCTS", products );
        }

        public void Dispose()
        {
            File.Delete( products );
        }

        [Fact]
        public void RelatedOrphanIsRemoved()
        {
            File.WriteAllText( products, "{ORPHAN} {UPGRADE}\n{OTHER} {UPGRADE}\n" );

            Assert.True( new BSUtilityRemoveRelatedOrphan( "orphan", "{ORPHAN}" ).Install() );

            // The orphan is matched by product code, so the {OTHER} line with the same upgrade
            // code is kept.
            Assert.Equal( "{OTHER} {UPGRADE}\n", File.ReadAllText( products ) );
        }

        [Theory]
        [InlineData( typeof( BSUtilityRemoveBTHS ), Bths )]
        [InlineData( typeof( BSUtilityRemoveCAM ), Cam )]
        public void RelatedProductIsRemovedOnInstallAndRepair( Type actionType, string upgradeCode )
        {
            File.WriteAllText( products, "{FIRST} " + upgradeCode + "\n{KEPT} {UPGRADE}\n{SECOND} " + upgradeCode + "\n" );
            var action = (BootstrapperUtilityAction)Activator.CreateInstance( actionType );

            Assert.True( action.Install() );
            // Each call removes only the first product with the type's upgrade code, so Install
            // takes {FIRST} and the later Repair takes {SECOND}.
            Assert.Equal( "{KEPT} {UPGRADE}\n{SECOND} " + upgradeCode + "\n", File.ReadAllText( products ) );

            Assert.True( action.Repair() );
            Assert.Equal( "{KEPT} {UPGRADE}\n", File.ReadAllText( products ) );
        }

        [Theory]
        [InlineData( typeof( BSUtilityRemoveBTHS ) )]
        [InlineData( typeof( BSUtilityRemoveCAM ) )]
        public void NoRelatedProductLeavesTheProductsAlone( Type actionType )
        {
            File.WriteAllText( products, "{KEPT} {UPGRADE}\n" );

            Assert.True( ( (BootstrapperUtilityAction)Activator.CreateInstance( actionType ) ).Install() );

            // With no matching upgrade code the action still returns true and leaves the list as
            // it was.
            Assert.Equal( "{KEPT} {UPGRADE}\n", File.ReadAllText( products ) );
        }
    }
}
