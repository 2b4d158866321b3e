// Stand-in for Photon Realtime: a player in the room.
namespace Photon.Realtime;

public class Player
{
    public int ActorNumber;
    public string NickName;
}
