/*
 * Asks the LocalAuthority recipient to put the player on a team, sent as a
 * TankPlayerTeamReference. It uses the same serializer pair as SetTeam, which sends a team the
 * other way, to RemoteAuthority_All recipients.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class TeamRequest : NetworkWorldIdMessage<TeamRequest>
    {
        //data
        public TankPlayerTeam.TankPlayerTeamReference team;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            TankPlayerTeam.SerializeTankPlayerTeamReference(writer, team);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
        }
    }
}
