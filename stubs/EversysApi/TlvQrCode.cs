// Stand-in for the coffee machine SDK's QR-code element of a custom screen (namespace Common.Utils),
// with the fields the test page sets.
namespace Common.Utils;

public class TlvQrCode
{
    public string content;
    public int posX;
    public int posY;
    public int width;
    public int height;
}
