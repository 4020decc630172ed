using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace Microsoft.Extensions.Configuration
{
    /// <summary>
    /// Marks a property whose value is a stored setting. SectionName defaults to the owner type's
    /// name and Key to the property's name; [DefaultValue] beside it gives the value when none is stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AppSettingAttribute : Attribute
    {
        public string SectionName { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// The program's configuration, seen from the type T whose [AppSetting] properties it serves.
    /// </summary>
    public interface IConfiguration<T> : IConfiguration
    {
    }

    internal sealed class AppConfiguration<T>(IConfiguration root) : IConfiguration<T>, IAppConfigurationOwner
    {
        public Type Owner => typeof(T);
        public string this[string key] { get => root[key]; set => root[key] = value; }
        public IConfigurationSection GetSection(string key) => root.GetSection(key);
        public IEnumerable<IConfigurationSection> GetChildren() => root.GetChildren();
        public IChangeToken GetReloadToken() => root.GetReloadToken();
    }

    internal interface IAppConfigurationOwner
    {
        Type Owner { get; }
    }
}

namespace Leader
{
    /// <summary>
    /// Reads and writes the setting behind the calling [AppSetting] property. These live in namespace
    /// Leader so that, inside the program, they are found before ConfigurationBinder.GetValue.
    /// </summary>
    public static class AppSettingExtensions
    {
        public static TValue GetValue<TValue>(this IConfiguration config, [CallerMemberName] string property = null)
        {
            var (key, info) = Find(config, property);
            var text = config?[key];
            if (text != null)
                return (TValue)FromText(text, typeof(TValue));
            var value = info?.GetCustomAttribute<DefaultValueAttribute>()?.Value;
            if (value == null)
                return default;
            return value is TValue typed ? typed : (TValue)FromText(Convert.ToString(value, CultureInfo.InvariantCulture), typeof(TValue));
        }

        public static void SetValue<TValue>(this IConfiguration config, TValue value, [CallerMemberName] string property = null)
        {
            var (key, _) = Find(config, property);
            config[key] = value == null ? null : TypeDescriptor.GetConverter(typeof(TValue)).ConvertToInvariantString(value);
        }

        /// <summary>
        /// "section:key" of the owner's property; a configuration that knows no owner uses the name as
        /// it is.
        /// </summary>
        public static (string Key, PropertyInfo Property) Find(IConfiguration config, string property)
        {
            var owner = (config as IAppConfigurationOwner)?.Owner;
            var info = owner?.GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (info == null)
                return (property, null);
            var attr = info.GetCustomAttribute<AppSettingAttribute>();
            return ($"{attr?.SectionName ?? owner.Name}:{attr?.Key ?? property}", info);
        }

        static object FromText(string text, Type type)
            => type == typeof(string) ? text : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
    }
}
