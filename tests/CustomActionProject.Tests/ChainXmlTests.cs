/*
 * Round-trips actions through chain xml. SaveXml appends one element to a parent node, and LoadXml
 * fills a fresh action from such an element. The element name is the TypeId that RunActions looks
 * up to pick which action type to create.
 */
using System.Xml;
using Intel.SELVILIN.Bootstrapper.UX;
using Xunit;

namespace CustomActionProject.Tests
{
    public class ChainXmlTests
    {
        [Fact]
        public void SavedActionLoadsBackWithTheSameValues()
        {
            var saved = new BSUtilityPublishARPSettings( "arp", "TIC42", "{PRODUCT}", "1.2.3" )
            {
                ExecuteBefore = "cache",
                ExecuteAfter = "cleanup"
            };
            var doc = new XmlDocument();
            XmlNode chain = doc.AppendChild( doc.CreateElement( "Chain" ) );
            // The saved element is expected to be named ARPSettings, and Id, ExecuteBefore,
            // ExecuteAfter and the three constructor values must all survive the round trip.
            saved.SaveXml( doc, chain );

            var loaded = new BSUtilityPublishARPSettings();
            loaded.LoadXml( chain.FirstChild );

            Assert.Equal( "ARPSettings", chain.FirstChild.Name );
            Assert.Equal( "arp", loaded.Id );
            Assert.Equal( "cache", loaded.ExecuteBefore );
            Assert.Equal( "cleanup", loaded.ExecuteAfter );
            Assert.Equal( "TIC42", loaded.TicNumber );
            Assert.Equal( "{PRODUCT}", loaded.ProductCodeGUID );
            Assert.Equal( "1.2.3", loaded.ProductVersion );
        }

        [Fact]
        public void ParameterValueIsReadFromInnerText()
        {
            var doc = new XmlDocument();
            doc.LoadXml( "<RemoveRelatedOrphan Id=\"orphan\">" +
                "<Parameter Name=\"OrphanProductCode\">{ORPHAN}</Parameter></RemoveRelatedOrphan>" );

            var loaded = new BSUtilityRemoveRelatedOrphan();
            loaded.LoadXml( doc.DocumentElement );

            Assert.Equal( "orphan", loaded.Id );
            // With no ExecuteBefore attribute the property stays null. A Parameter element's Name
            // attribute selects the property that receives its inner text.
            Assert.Null( loaded.ExecuteBefore );
            Assert.Equal( "{ORPHAN}", loaded.OrphanProductCode );
        }
    }
}
