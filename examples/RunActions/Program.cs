using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Intel.SELVILIN.Bootstrapper.UX;

namespace RunActions
{
    /// <summary>
    /// Runs a chain of utility actions saved to xml, as the bootstrapper does
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Loads each action of the chain file by its TypeId, then runs Install, Uninstall or Repair on it
        /// </summary>
        /// <param name="args">The chain file, then Install, Uninstall or Repair (Install when absent)</param>
        /// <returns>0 when the chain ran, otherwise 1</returns>
        public static int Main( string[] args )
        {
            string operation = args.Length > 1 ? args[1] : "Install";
            if( args.Length < 1 || !new[] { "Install", "Uninstall", "Repair" }.Contains( operation ) )
            {
                Console.WriteLine( "Usage: mono RunActions.exe <chain.xml> [Install|Uninstall|Repair]" );
                return 1;
            }

            Dictionary<string, Type> actionTypes = typeof( BootstrapperUtilityAction ).Assembly.GetTypes()
                .Where( type => type.IsSubclassOf( typeof( BootstrapperUtilityAction ) ) )
                .ToDictionary( type => ( (BootstrapperUtilityAction)Activator.CreateInstance( type ) ).TypeId );

            var chain = new XmlDocument();
            chain.Load( args[0] );
            var actions = new List<BootstrapperUtilityAction>();
            foreach( XmlNode node in chain.DocumentElement.SelectNodes( "*" ) )
            {
                var action = (BootstrapperUtilityAction)Activator.CreateInstance( actionTypes[node.Name] );
                action.LoadXml( node );
                actions.Add( action );
            }

            foreach( BootstrapperUtilityAction action in actions )
            {
                bool result = operation == "Uninstall" ? action.Uninstall() :
                    operation == "Repair" ? action.Repair() : action.Install();
                Console.WriteLine( "{0} {1}: {2}", action.TypeId, action.Id, result );
            }
            return 0;
        }
    }
}
