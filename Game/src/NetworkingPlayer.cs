// One side of an online match: its controller id (1 host, 10 client) and user.
public class NetworkingPlayer
{
    public int id;
}
