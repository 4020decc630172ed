/*
 * Checks the settings behind AppSetting properties. Owner's getters and setters go through
 * IConfiguration<Owner>, and the stored values are visible in ConfigDb and in the program's
 * IConfiguration.
 */
using System.ComponentModel;
using Leader.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqliteAppSettings;

namespace Leader.Tests.Core;

public class SettingsTests
{
    public class Owner(IConfiguration<Owner> config)
    {
        [AppSetting(SectionName = "System", Key = "Title")]
        [DefaultValue("none")]
        public string Named { get => config.GetValue<string>(); set => config.SetValue(value); }

        /// <summary>
        /// With no SectionName or Key, the value is stored under the class name and the property
        /// name, here Owner and Scale.
        /// </summary>
        [AppSetting]
        [DefaultValue(1.5)]
        public double Scale { get => config.GetValue<double>(); set => config.SetValue(value); }

        /// <summary>
        /// It has no DefaultValue, so the getter gives the type's default, 0.
        /// </summary>
        [AppSetting]
        public int NoDefault { get => config.GetValue<int>(); set => config.SetValue(value); }
    }

    [Fact]
    public void A_setting_reads_its_default_then_its_stored_value_under_its_section_and_key()
    {
        var services = TestServices.Create();
        var owner = ActivatorUtilities.CreateInstance<Owner>(services);
        Assert.Equal("none", owner.Named);
        Assert.Equal(1.5, owner.Scale);
        Assert.Equal(0, owner.NoDefault);

        owner.Named = "Kiosk";
        // Values are stored as text: 1.25 is read back from ConfigDb as "1.25".
        owner.Scale = 1.25;
        Assert.Equal("Kiosk", ConfigDb.Instance.GetValue("System", "Title"));
        Assert.Equal("1.25", ConfigDb.Instance.GetValue("Owner", "Scale"));
        Assert.Equal("Kiosk", services.GetRequiredService<IConfiguration>()["System:Title"]);

        // Setting null brings back the DefaultValue.
        owner.Named = null;
        Assert.Equal("none", owner.Named);
    }

    [Fact]
    public void A_setting_written_is_read_back_after_a_restart()
    {
        var services = TestServices.Create();
        services.GetRequiredService<MainService>().IsDualPickupPort = false;

        // Another program in between drops what the store keeps in memory.
        var path = SQLiteInit.DataPath;
        TestServices.Create();
        // Create with the saved path reopens the same data file, so the false it reads must come
        // from storage.
        var restarted = TestServices.Create(path).GetRequiredService<MainService>();
        Assert.False(restarted.IsDualPickupPort);
    }
}
