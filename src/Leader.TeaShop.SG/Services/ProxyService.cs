namespace ProxyService;

/// <summary>
/// What the maker's remote proxy calls on a database service; nothing in this program calls it.
/// </summary>
public interface IProxyService
{
    Task<byte[]> ProcessCommand(PacketHeader header, byte[] data);
}

/// <summary>
/// The header of a proxy packet.
/// </summary>
public class PacketHeader
{
}
