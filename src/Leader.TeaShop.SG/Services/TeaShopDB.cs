using System.ComponentModel;
using System.Data.SQLite;
using Microsoft.Extensions.Configuration;

namespace Leader.Services;

/// <summary>
/// The tea shop's database. A new database file gets the schema and first rows of TeaShopDB.sql.
/// </summary>
public class TeaShopDB : RobotDatabase
{
    public const string ConfigSection = "TeaShop";

    public TeaShopDB(IServiceProvider service) : base(service)
    {
        if (File.Exists(Path.Combine(SqliteAppSettings.SQLiteInit.DataPath, Filename)))
            return;
        using var stream = typeof(TeaShopDB).Assembly.GetManifestResourceStream("Leader.Services.TeaShopDB.sql")!;
        using var reader = new StreamReader(stream);
        using var db = OpenDb();
        using var cmd = new SQLiteCommand(reader.ReadToEnd(), db);
        cmd.ExecuteNonQuery();
    }

    [AppSetting(SectionName = SystemSection), DefaultValue("TeaShop.db")]
    public override string Filename => _config.GetValue<string>();

    [AppSetting(SectionName = ConfigSection), DefaultValue(3)]
    public int PowderCount { get => _config.GetValue<int>(); set => _config.SetValue(value); }

    [AppSetting(SectionName = ConfigSection), DefaultValue(12)]
    public int FillPortCount { get => _config.GetValue<int>(); set => _config.SetValue(value); }

    /// <summary>
    /// The remote proxy has no command for the tea shop yet: every command answers no data.
    /// </summary>
    protected override Task<byte[]> ProcessProxyServiceCommand(ProxyService.PacketHeader header, byte[] data)
        => Task.FromResult<byte[]>(null);
}
