// Stand-in for the serial devices the program drives (D800 scales, a TA11622 hot-water unit):
// opens one serial port and answers their Modbus RTU frames there. On Linux, run it on one end of
// a socat pair (socat -d -d pty,raw,echo=0,link=/tmp/ttyA pty,raw,echo=0,link=/tmp/ttyB) and point
// the program at the other end.
using System.Globalization;
using System.IO.Ports;

namespace SerialDevices;

public static class Program
{
    /// <summary>
    /// SerialDevices PORT [scale=ID:GRAMS ...] [hotwater=ID] [baud=9600]
    /// Defaults: scales 1 (125.4 g) and 2 (80 g), hot-water unit 3. Lines on standard input change
    /// the devices: "load ID GRAMS" puts a load on a scale, "io INPUTS OUTPUTS" sets the unit's bits.
    /// </summary>
    public static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("SerialDevices PORT [scale=ID:GRAMS ...] [hotwater=ID] [baud=9600]");
            return;
        }
        var line = new Line();
        line.HotWater.SiteId = 3;
        line.HotWater.Inputs = 1;
        int baud = 9600;
        foreach (var arg in args.Skip(1))
        {
            var (key, value) = (arg.Split('=')[0], arg.Split('=', 2)[^1]);
            if (key == "scale")
                line.Scales[int.Parse(value.Split(':')[0])] = new Scale { Load = double.Parse(value.Split(':', 2)[^1], CultureInfo.InvariantCulture) };
            else if (key == "hotwater")
                line.HotWater.SiteId = int.Parse(value);
            else if (key == "baud")
                baud = int.Parse(value);
        }
        if (line.Scales.Count == 0)
        {
            line.Scales[1] = new Scale { Load = 125.4 };
            line.Scales[2] = new Scale { Load = 80 };
        }
        using var port = new SerialPort(args[0], baud);
        port.Open();
        Console.WriteLine($"{args[0]}: scales {string.Join(", ", line.Scales.Keys)}, hot-water unit {line.HotWater.SiteId}");
        var cts = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
        new Thread(() => Commands(line)) { IsBackground = true }.Start();
        line.Run(port, cts.Token);
    }

    static void Commands(Line line)
    {
        while (Console.ReadLine() is string text)
        {
            var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (line)
                if (words is ["load", var id, var grams] && line.Scales.TryGetValue(int.Parse(id), out var scale))
                    scale.Load = double.Parse(grams, CultureInfo.InvariantCulture);
                else if (words is ["io", var inputs, var outputs])
                    (line.HotWater.Inputs, line.HotWater.Outputs) = (ushort.Parse(inputs), ushort.Parse(outputs));
                else
                    Console.WriteLine("load ID GRAMS | io INPUTS OUTPUTS");
        }
    }
}
