// One side of an online match: its controller id (1 host, 10 client).
public class NetworkingPlayer
{
    public int id;
}
