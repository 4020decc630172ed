using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data.SQLite;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Leader;
using Microsoft.Net.Http.Headers;
using SqliteAppSettings;

namespace System.Globalization
{
    /// <summary>
    /// The texts of one circuit: the text group Path, the Culture they are shown in, and the stored
    /// texts of all languages.
    /// </summary>
    public interface IViewLang
    {
        string Path { get; set; }
        CultureInfo Culture { get; set; }
        Microsoft.Extensions.DependencyInjection.ViewLangExtensions.Languages Languages { get; }

        /// <summary>
        /// Shows the texts in that culture; null shows the default language.
        /// </summary>
        void SetCulture(CultureInfo culture);

        string this[string key] { get; }
        string this[string key, string defaultText] { get; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ViewLangExtensions
    {
        /// <summary>
        /// Registers the language texts and one IViewLang per circuit whose Path starts at basePath.
        /// </summary>
        public static IServiceCollection ViewLangBasePath(this IServiceCollection services, string basePath)
        {
            services.AddSingleton<Languages>();
            services.AddScoped<IViewLang>(provider => new ViewLang(provider.GetRequiredService<Languages>()) { Path = basePath });
            return services;
        }

        /// <summary>
        /// Takes the request's language (Accept-Language) as the UI culture when it is an active one,
        /// so that the circuit started by this request begins in it.
        /// </summary>
        public static IApplicationBuilder UseViewLang(this IApplicationBuilder app)
        {
            var languages = app.ApplicationServices.GetRequiredService<Languages>();
            return app.Use((context, next) =>
            {
                var wanted = context.Request.GetTypedHeaders().AcceptLanguage
                    .OrderByDescending(value => value.Quality ?? 1);
                foreach (var value in wanted)
                {
                    var culture = languages.Find(value.Value.Value);
                    if (culture != null)
                    {
                        CultureInfo.CurrentUICulture = culture;
                        break;
                    }
                }
                return next(context);
            });
        }

        /// <summary>
        /// The stored texts of every language, by path, key and LCID, kept in the settings database.
        /// </summary>
        public class Languages(IConfiguration<Languages> config)
        {
            ConcurrentDictionary<(string Path, string Key, int LCID), string> _texts;
            string _dataPath;

            /// <summary>
            /// The active languages, as culture names separated by ';'.
            /// </summary>
            [AppSetting(SectionName = "ViewLang")]
            [DefaultValue("en-US;zh-TW")]
            public string ActiveNames
            {
                get => config.GetValue<string>();
                set => config.SetValue(value);
            }

            public IReadOnlyList<CultureInfo> Actives
                => ActiveNames.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(CultureInfo.GetCultureInfo).ToList();

            /// <summary>
            /// The active culture of that name, or null.
            /// </summary>
            public CultureInfo Find(string name)
                => Actives.FirstOrDefault(culture => culture.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            ConcurrentDictionary<(string Path, string Key, int LCID), string> Texts
            {
                get
                {
                    lock (this)
                    {
                        // As ConfigDb.Rows: the folder is taken before the read, so that a change
                        // during the read makes the next call read again.
                        var path = SQLiteInit.DataPath;
                        if (_texts == null || _dataPath != path)
                        {
                            var texts = new ConcurrentDictionary<(string, string, int), string>();
                            using var db = Open();
                            using var cmd = new SQLiteCommand("Select Path, Key, LCID, Text from LangText", db);
                            using var reader = cmd.ExecuteReader();
                            while (reader.Read())
                                texts[(reader.GetString(0), reader.GetString(1), reader.GetInt32(2))] = reader.GetString(3);
                            _texts = texts;
                            _dataPath = path;
                        }
                        return _texts;
                    }
                }
            }

            static SQLiteConnection Open()
            {
                var db = SQLiteInit.OpenDb(ConfigDb.Filename);
                using var cmd = new SQLiteCommand("Create Table If Not Exists LangText (Path TEXT NOT NULL, Key TEXT NOT NULL, LCID INTEGER NOT NULL, Text TEXT NOT NULL, PRIMARY KEY (Path, Key, LCID))", db);
                cmd.ExecuteNonQuery();
                return db;
            }

            public IEnumerable<(string Path, string Key, int LCID, string Text)> GetTexts()
                => Texts.Select(t => (t.Key.Path, t.Key.Key, t.Key.LCID, t.Value)).OrderBy(t => t.Path).ThenBy(t => t.Key).ThenBy(t => t.LCID);

            public string GetText(string path, string key, int lcid)
                => Texts.TryGetValue((path, key, lcid), out var text) ? text : null;

            /// <summary>
            /// Stores the text of key under path for that language; null removes it.
            /// </summary>
            public void SetText(string path, string key, int lcid, string text)
            {
                var texts = Texts;
                using var db = Open();
                using var cmd = new SQLiteCommand(text == null
                    ? "Delete from LangText where Path = @path and Key = @key and LCID = @lcid"
                    : "Insert or Replace into LangText (Path, Key, LCID, Text) values (@path, @key, @lcid, @text)", db);
                cmd.Parameters.AddWithValue("@path", path);
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@lcid", lcid);
                cmd.Parameters.AddWithValue("@text", text);
                cmd.ExecuteNonQuery();
                if (text == null)
                    texts.TryRemove((path, key, lcid), out _);
                else
                    texts[(path, key, lcid)] = text;
            }
        }

        sealed class ViewLang : IViewLang
        {
            public ViewLang(Languages languages)
            {
                Languages = languages;
                // UseViewLang set the UI culture from the request that started this circuit.
                Culture = languages.Find(CultureInfo.CurrentUICulture.Name);
            }

            public string Path { get; set; }
            public CultureInfo Culture { get; set; }
            public Languages Languages { get; }

            public void SetCulture(CultureInfo culture) => Culture = culture;

            public string this[string key] => this[key, null];

            /// <summary>
            /// The text of key under Path for Culture, else defaultText, else the key itself.
            /// </summary>
            public string this[string key, string defaultText]
                => (Culture == null ? null : Languages.GetText(Path, key, Culture.LCID)) ?? defaultText ?? key;
        }
    }
}
