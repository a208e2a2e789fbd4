// Stands in for a CAP transport over Redis Streams (no CAP transport package is served).
// A CAP message is one entry of the stream named by its topic: each CAP header is a field of its
// own (a header without a value is left out) and the field "body" holds the JSON payload, so any
// Redis client can publish (XADD) to the program and read what it publishes (XRANGE).
// A subscriber group is a Redis consumer group of that name on each stream it subscribes to.
using DotNetCore.CAP;
using DotNetCore.CAP.Internal;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;

namespace Stubs.CapRedis;

/// <summary>
/// Registers the Redis Streams transport with CAP.
/// </summary>
public static class CapRedisStreamsExtensions
{
    /// <summary>
    /// Uses Redis Streams on the server named by a StackExchange.Redis connection string as CAP's transport.
    /// </summary>
    public static CapOptions UseRedisStreams(this CapOptions options, string connectionString)
    {
        options.RegisterExtension(new Extension(connectionString));
        return options;
    }

    sealed class Extension(string connectionString) : ICapOptionsExtension
    {
        public void AddServices(IServiceCollection services)
        {
            services.AddSingleton(new CapMessageQueueMakerService("Redis Streams"));
            services.AddSingleton(new RedisStreamsConnection(connectionString));
            services.AddSingleton<ITransport, RedisStreamsTransport>();
            services.AddSingleton<IConsumerClientFactory, RedisStreamsConsumerClientFactory>();
        }
    }
}

/// <summary>
/// The one connection to Redis that the transport shares; it reconnects by itself.
/// </summary>
sealed class RedisStreamsConnection(string connectionString) : IDisposable
{
    /// <summary>The stream field that holds the message body.</summary>
    public const string BodyField = "body";

    readonly Lazy<ConnectionMultiplexer> _connection = new(() =>
    {
        var options = ConfigurationOptions.Parse(connectionString);
        options.AbortOnConnectFail = false;
        return ConnectionMultiplexer.Connect(options);
    });

    public BrokerAddress Address { get; } = new("redis", connectionString);

    public IDatabase Database => _connection.Value.GetDatabase();

    public void Dispose()
    {
        if (_connection.IsValueCreated) _connection.Value.Dispose();
    }
}

/// <summary>
/// Sends a message as an entry of the stream named by the message name.
/// </summary>
sealed class RedisStreamsTransport(RedisStreamsConnection redis) : ITransport
{
    public BrokerAddress BrokerAddress => redis.Address;

    public async Task<OperateResult> SendAsync(TransportMessage message)
    {
        try
        {
            var fields = message.Headers.Where(h => h.Value != null)
                .Select(h => new NameValueEntry(h.Key, h.Value))
                .Append(new NameValueEntry(RedisStreamsConnection.BodyField, message.Body.ToArray()))
                .ToArray();
            await redis.Database.StreamAddAsync(message.GetName(), fields);
            return OperateResult.Success;
        }
        catch (Exception ex)
        {
            return OperateResult.Failed(new PublisherSentFailedException(ex.Message, ex));
        }
    }
}

/// <summary>
/// Makes one consumer per CAP group.
/// </summary>
sealed class RedisStreamsConsumerClientFactory(RedisStreamsConnection redis) : IConsumerClientFactory
{
    public Task<IConsumerClient> CreateAsync(string groupName, byte groupConcurrent) =>
        Task.FromResult<IConsumerClient>(new RedisStreamsConsumerClient(groupName, redis));
}

/// <summary>
/// Reads the group's streams with XREADGROUP and hands each entry to CAP, one at a time.
/// An entry is acknowledged (XACK) on commit; a rejected one stays pending and is read again
/// after the polling delay, as are the entries left pending when the program stopped.
/// </summary>
sealed class RedisStreamsConsumerClient(string group, RedisStreamsConnection redis) : IConsumerClient
{
    static readonly RedisValue Pending = "0-0";

    // The read position of each stream: an entry id while this consumer's pending entries are
    // being read again, then ">" for new entries.
    readonly Dictionary<string, RedisValue> _positions = [];
    readonly string _consumer = Environment.MachineName;
    bool _rejected;

    public BrokerAddress BrokerAddress => redis.Address;

    public Func<TransportMessage, object, Task> OnMessageCallback { get; set; }

    public Action<LogMessageEventArgs> OnLogCallback { get; set; }

    public async Task SubscribeAsync(IEnumerable<string> topics)
    {
        foreach (var topic in topics)
        {
            try
            {
                // From the stream's start, so entries added before the group existed are read too.
                await redis.Database.StreamCreateConsumerGroupAsync(topic, group, StreamPosition.Beginning);
            }
            catch (RedisServerException ex) when (ex.Message.StartsWith("BUSYGROUP"))
            {
                // The group is there already.
            }
            catch (RedisException ex)
            {
                throw new BrokerConnectionException(ex);
            }
            _positions[topic] = Pending;
        }
    }

    public async Task ListeningAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            RedisStream[] streams;
            try
            {
                var positions = _positions.Select(p => new StreamPosition(p.Key, p.Value)).ToArray();
                streams = await redis.Database.StreamReadGroupAsync(positions, group, _consumer, 100);
            }
            catch (RedisException ex)
            {
                throw new BrokerConnectionException(ex);
            }

            var received = false;
            _rejected = false;
            foreach (var topic in _positions.Keys.ToArray())
            {
                var entries = streams.FirstOrDefault(s => s.Key == topic).Entries ?? [];
                if (_positions[topic] != StreamPosition.NewMessages)
                {
                    // Reading pending entries again: go on after the last one, or take new ones when none are left.
                    _positions[topic] = entries.Length == 0 ? StreamPosition.NewMessages : entries[^1].Id;
                }
                foreach (var entry in entries)
                {
                    received = true;
                    await ConsumeAsync(topic, entry);
                }
            }
            if (!received || _rejected)
            {
                await Task.Delay(timeout, cancellationToken);
            }
        }
    }

    async Task ConsumeAsync(string topic, StreamEntry entry)
    {
        if (entry.Values is not { Length: > 0 })
        {
            // A pending entry deleted from the stream meanwhile.
            if (!entry.Id.IsNull) await CommitAsync((topic, entry.Id));
            return;
        }
        var headers = new Dictionary<string, string>();
        byte[] body = [];
        foreach (var field in entry.Values)
        {
            if (field.Name == RedisStreamsConnection.BodyField) body = (byte[])field.Value ?? [];
            else headers[field.Name] = field.Value;
        }
        headers[Headers.Group] = group;
        // A publisher other than CAP may leave out the name (the stream's) and the id (made from the entry id).
        headers.TryAdd(Headers.MessageName, topic);
        if (!headers.ContainsKey(Headers.MessageId))
        {
            var id = ((string)entry.Id).Split('-');
            headers[Headers.MessageId] = (long.Parse(id[0]) * 1000 + long.Parse(id[1])).ToString();
        }
        try
        {
            await OnMessageCallback(new TransportMessage(headers, body), (topic, entry.Id));
        }
        catch (Exception ex)
        {
            OnLogCallback?.Invoke(new LogMessageEventArgs { LogType = MqLogType.RedisConsumeError, Reason = ex.ToString() });
        }
    }

    public async Task CommitAsync(object sender)
    {
        var (topic, id) = ((string, RedisValue))sender;
        await redis.Database.StreamAcknowledgeAsync(topic, group, id);
    }

    public Task RejectAsync(object sender)
    {
        var (topic, _) = ((string, RedisValue))sender;
        _positions[topic] = Pending;
        _rejected = true;
        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
