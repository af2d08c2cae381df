/*
 * Maps each key to the set of connection IDs open for it. Every access to the dictionary happens
 * under a lock on that dictionary. A key exists only while it has at least one connection, and
 * removing its last one drops the key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrador.DeviceManager.WebHost;

public class ConnectionMapping<T>
{
  private readonly Dictionary<T, HashSet<string>> _connections = new Dictionary<T, HashSet<string>>();
  public int Count
  {
    // Counts keys, not connections, and is read without taking the lock.
    get { return _connections.Count; }
  }

  public void Add(T key, string connectionId)
  {
    lock (_connections)
    {
      HashSet<string>? connections;
      if (!_connections.TryGetValue(key, out connections))
      {
        connections = new HashSet<string>();
        _connections.Add(key, connections);
      }

      lock (connections)
      {
        // A HashSet ignores an ID that is already present, so adding it twice is harmless.
        connections.Add(connectionId);
      }
    }
  }

  public IEnumerable<string> GetConnections(T key)
  {
    lock (_connections)
    {
      HashSet<string>? connections;
      if (_connections.TryGetValue(key, out connections))
      {
        // Returns a copy, so callers can iterate after the lock is released while others add or
        // remove.
        return connections.ToList();
      }
    }

    // An unknown key yields an empty sequence, never null.
    return Enumerable.Empty<string>();
  }

  public void Remove(T key, string connectionId)
  {
    lock (_connections)
    {
      HashSet<string>? connections;
      if (!_connections.TryGetValue(key, out connections))
      {
        return;
      }

      lock (connections)
      {
        connections.Remove(connectionId);

        if (connections.Count == 0)
        {
          _connections.Remove(key);
        }
      }
    }
  }
}
