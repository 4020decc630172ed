/*
 * Base class for SQLite-backed services that also answer proxy commands. A subclass supplies the
 * database file name and the command handler. The base resolves a logger and settings typed to the
 * concrete runtime type, opens connections on that file and keeps a byte cache that reports
 * whether a keyed value changed.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProxyService;
using SqliteAppSettings;

namespace Leader.Services;

public abstract class RobotDatabase : IProxyService
{
    public const  string              SystemSection = "System";
    protected     IServiceProvider    _service;
    protected     ILogger             _logger;
    protected     IConfiguration      _config;
    public abstract string Filename { get; }
    protected TelemetryClient TelemetryClient => _service.GetService<TelemetryClient>();
    protected readonly Dictionary<string, byte[]> _stateCache = new();

    public RobotDatabase(IServiceProvider service)
    {
        _service = service;
        // MakeGenericType with GetType() asks for ILogger<T> and IConfiguration<T> of the runtime
        // type, e.g. ILogger<TeaShopDB> for a TeaShopDB instance, not of RobotDatabase.
        _logger = (ILogger)service.GetService(typeof(ILogger<>).MakeGenericType(GetType()));
        _config = (IConfiguration)service.GetService(typeof(IConfiguration<>).MakeGenericType(GetType()));
    }

    public SQLiteConnection OpenDb()
    {
        return SQLiteInit.OpenDb(Filename);
    }

    /// <summary>
    /// Returns true only when the stored bytes change. A new key or different bytes are stored;
    /// identical bytes return false; null removes the key and returns whether it was there. Storing
    /// {1,2} twice gives true, then false.
    /// </summary>
    protected bool UpdateCache(string key, byte[] data)
    {
        if (data == null)
        {
            lock (_stateCache)
                return _stateCache.Remove(key);
        }
        lock (_stateCache)
        {
            if(_stateCache.TryGetValue(key, out var cache))
            {
                if (cache.AsSpan().SequenceEqual(data))
                {
                    return false;
                }
            }
            
            _stateCache[key] = data;
        }

        return true;
    }

    protected abstract Task<byte[]> ProcessProxyServiceCommand(ProxyService.PacketHeader header, byte[] data);
    /// <summary>
    /// Only an exception thrown before the task is returned is logged here, and then null is
    /// returned; a fault inside the returned task reaches whoever awaits it.
    /// </summary>
    Task<byte[]> IProxyService.ProcessCommand(ProxyService.PacketHeader header, byte[] data)
    {
        try
        {
            return ProcessProxyServiceCommand(header, data);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
        }

        return null;
    }
}
