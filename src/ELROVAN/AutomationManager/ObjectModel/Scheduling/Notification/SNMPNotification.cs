/*
 * Sends job notifications as SNMP traps. The constructor reads the community, the version and a
 * pipe-separated destination list from the notification XML, but only when the notification is
 * enabled. SendMessage then reuses one agent for each destination in turn. For each one it
 * rebuilds the variable list from the JobNotificationInfo fields and sends a trap. Destinations is
 * filled only by the enabled branch of the constructor, so SendMessage relies on that branch
 * having run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using nsoftware.IPWorksSSNMP;
using ELROVAN.AutomationManager.DataAccess.Time;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.Scheduling.Notification
{
    /// <summary>
    /// Handles SNMP transmission of Job Notifications as an SNMP trap.
    /// </summary>
    public class SNMPNotification : JobNotification
    {
        /// <summary>
        /// The base enterprise Object Identifier.
        /// </summary>
        private const string ELROVAN_OID = "1.3.6.1.4.1.17422";

        /// <summary>
        /// The ELROVAN WISDOM OID is composed of the ELROVAN Software enterprise OID and the identifier ELROVAN WISDOM.
        /// </summary>
        private const string ELROVAN_WISDOM_OID = ELROVAN_OID + ".2";

        /// <summary>
        /// The enterprise specific Object Identifier for traps.
        /// </summary>
        private const string ELROVAN_WISDOM_TRAPS_OID = ELROVAN_WISDOM_OID + ".1";

        /// <summary>
        /// The enterprise specific Object Identifier for variables.
        /// </summary>
        private const string ELROVAN_WISDOM_VARS_OID = ELROVAN_WISDOM_OID + ".2";

        /// <summary>Gets or sets the SNMP version.</summary>
        /// <value>The version.</value>
        public SNMPVersionType Version { get; set; }

        /// <summary>Gets or sets the community.</summary>
        /// <value>The community.</value>
        public string Community { get; set; }

        /// <summary>Gets or sets the destinations.</summary>
        /// <value>The destinations.</value>
        public List<string> Destinations { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SNMPNotification"/> class.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public SNMPNotification( XmlNode xml )
          : base( xml )
        {
            // With null XML the base constructor has still run, but Community and Destinations
            // stay null and Version keeps its default value.
            if ( xml == null )
                return;

            // Only bother initializing the settings if this notification is actually enabled.
            if ( Enabled )
            {
                Community = GalvoMex.XmlOperations.GetNodeValue( xml, "community" );
                // SNMPv1 is the value passed as the fallback when the version node gives no usable
                // value.
                Version = GalvoMex.XmlOperations.GetEnumNodeValueFromStringNode<SNMPVersionType>( xml, "version", SNMPVersionType.SNMPv1, false );

                Destinations = new List<string>();
                // Each entry is trimmed, so "hostA | hostB" yields "hostA" and "hostB".
                foreach ( string destination in GalvoMex.XmlOperations.GetNodeValue( xml, "destinations" ).Split( '|' ) )
                    Destinations.Add( destination.Trim() );
            }
        }

        /// <summary>Sends a message.</summary>
        /// <param name="jobInfo">The job information.</param>
        public void SendMessage( JobNotificationInfo jobInfo )
        {
            ELROVANDiagnostics.Trace( "Sending SNMP trap" );

            // A single agent serves every destination and is disposed once after the loop. Each
            // pass resets and reconfigures it before adding objects again.
            Snmpagent snmpAgent = new Snmpagent();
            foreach ( string destination in this.Destinations )
            {
                ELROVANDiagnostics.Trace( string.Format( "Sending SNMP trap to {0}", destination ) );
                ELROVANDiagnostics.Trace( string.Format( "SNMP trap OID: {0}", ELROVAN_WISDOM_TRAPS_OID ) );
                ELROVANDiagnostics.Trace( string.Format( "SNMP trap type: {0}", SNMPTrapType.JobNotification ) );

                // Set some required snmpAgent properties.
                snmpAgent.Reset();
                // A local port of 0 lets the system choose an ephemeral port for the outgoing
                // trap.
                snmpAgent.LocalPort = 0;
                ulong currentSystemTickCount = TimeManager.GetCurrentSystemTickCount();
                // The tick count is divided by 10 and capped at int.MaxValue so the int cast
                // cannot wrap to a negative value. For example, 50,000 ticks becomes 5,000.
                // Anything above 21,474,836,470 becomes 2,147,483,647.
                snmpAgent.SysUpTime = ( int ) Math.Min( int.MaxValue, ( currentSystemTickCount / 10 ) );
                // The community string is passed through Config as a key=value setting rather than
                // a property.
                snmpAgent.Config( string.Format( "snmpcommunity={0}", this.Community ) ); // " community string: used as password
                snmpAgent.Config( string.Format( "snmpudpasynchronous=true" ) );

                // For v2c the trap starts with sysUpTime.0 and snmpTrapOID.0, following the SNMPv2
                // trap layout. These two objects are therefore added before any job variable.
                if ( Version == SNMPVersionType.SNMPv2c )
                {
                    snmpAgent.SNMPVersion = SnmpagentSNMPVersions.snmpverV2c;

                    SNMPObject sysUpTimeObject = new SNMPObject { Oid = "1.3.6.1.2.1.1.3.0", ObjectType = SNMPObjectTypes.otTimeTicks, Value = snmpAgent.SysUpTime.ToString() };
                    snmpAgent.Objects.Add( sysUpTimeObject );

                    // The trap OID is the traps OID with ".1" appended, giving
                    // 1.3.6.1.4.1.17422.2.1.1.
                    SNMPObject trapOidObject = new SNMPObject { Oid = "1.3.6.1.6.3.1.1.4.1.0", ObjectType = SNMPObjectTypes.otObjectID, Value = string.Format( "{0}.{1}", ELROVAN_WISDOM_TRAPS_OID, 1 ) };
                    snmpAgent.Objects.Add( trapOidObject );
                }
                else
                    snmpAgent.SNMPVersion = SnmpagentSNMPVersions.snmpverV1;

                // Each job field is sent as an octet string at the vars OID plus ".1." and a field
                // number. For example, the job name goes to 1.3.6.1.4.1.17422.2.2.1.1. Fields are
                // added in the order 1, 8, 7, 5, 2, 6, 4, 3, which is the order the receiver sees
                // them in.
                SNMPObject obj = null;

                // OID: Specific trap type ID
                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.1", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.JobName };
                // The trace writes a line shaped like the Add call, showing the OID and value of
                // each variable.
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.8", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.ScheduledDatetime };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.7", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.Status };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.5", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.Start };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.2", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.Stop };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.6", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.Duration };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.4", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.What };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                obj = new SNMPObject { Oid = string.Format( "{0}.{1}.3", ELROVAN_WISDOM_VARS_OID, 1 ), ObjectType = SNMPObjectTypes.otOctetString, Value = jobInfo.Who };
                ELROVANDiagnostics.Trace( string.Format( "snmpAgent.Objects.Add(new SNMPObject(\"{0}\", SNMPObjectTypes.otOctetString, \"{1}\"));", obj.Oid, obj.Value ) );
                snmpAgent.Objects.Add( obj );

                try
                {
                    // The agent is activated only after all objects are added. Any failure from
                    // here on goes to ExceptionHandler, so one bad destination does not stop the
                    // traps to the remaining ones.
                    snmpAgent.Active = true;

                    switch ( this.Version )
                    {
                        case SNMPVersionType.SNMPv1:
                            // Both version branches pass the same OID built from the traps OID.
                            // The protocol difference comes from the SNMPVersion set earlier.
                            snmpAgent.SendTrap( destination, string.Format( ELROVAN_WISDOM_TRAPS_OID + ".{0}", 1 ) ); // send the trap with the ELROVAN_WISDOM_TRAPS_OID
                            break;

                        case SNMPVersionType.SNMPv2c:
                            snmpAgent.SendTrap( destination, string.Format( "{0}.{1}", ELROVAN_WISDOM_TRAPS_OID, 1 ) ); // send the trap with the ELROVAN_WISDOM_TRAPS_OID
                            break;

                        default:
                            // Any other version value throws here and is caught below. No trap
                            // goes to this destination, and the loop moves on.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch ( Exception ex )
                {
                    ExceptionHandler.HandleException( ex );
                }
                finally
                {
                    // Asynchronous UDP was turned on earlier, so DoEvents gives pending send work
                    // a chance to run before the agent is deactivated for the next pass.
                    snmpAgent.DoEvents();
                    snmpAgent.Active = false;
                }
            }

            if( snmpAgent != null )
                snmpAgent.Dispose();

            ELROVANDiagnostics.Trace( "Sent SNMP trap" );
        }
    }
}
