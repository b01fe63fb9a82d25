/*
 * Broadcasts a player's team to RemoteAuthority_All recipients as a TankPlayerTeamReference.
 * TeamRequest uses the same serializer pair in the other direction, toward LocalAuthority, so both
 * messages share one team encoding.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetTeam : NetworkWorldIdMessage<SetTeam>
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
