/*
 * Holds the mutable state of one communicator: its connected client names, hub connection status,
 * repair flag and message counters. Each async mutator changes state only when the new value
 * differs, then awaits the matching event, so handlers run once per real change and already see
 * the new state. Duplicate or blank client names and repeated status values raise no event.
 */
using Microsoft.VisualStudio.Threading;

namespace Torrador.DeviceManager.Comms;

public class CommunicatorStatus
{
    public CommunicatorStatus(EnumCommunicatorType communicatorType)
    {
        // Starts with no clients and disconnected, so a first move to Connected raises
        // OnConnectionStatusChanged.
        this.ConnectTo = [];
        this.ConnectionStatus = HubConnectionStatus.Disconnected;

        CommunicatorType = communicatorType;
    }
    public EnumCommunicatorType CommunicatorType { get; private set; }
    public string? ServerProgram { get; set; }
    public string? ClientProgram { get; set; }
    public HubConnectionStatus ConnectionStatus { get; private set; }
    public DateTime LastMessageReceived { get; set; }
    public DateTime LastMessageSent { get; set; }
    public int MessagesSent { get; set; }
    public int MessagesReceived { get; set; }
    public List<string?> ConnectTo { get; set; }
    public bool IsReparing { get; private set; }

    /// <summary>
    /// On client added to peers
    /// </summary>
    public event AsyncEventHandler<string?>? OnClientAdded;

    /// <summary>
    /// On client removed from peers
    /// </summary>
    public event AsyncEventHandler<string?>? OnClientRemoved;

    /// <summary>
    /// On communicator status changed
    /// </summary>
    public event AsyncEventHandler<HubConnectionStatus>? OnConnectionStatusChanged;

    public event AsyncEventHandler<bool>? OnSetRepairing;



    public async Task AddClientAsync(string? client)
    {
        // Contains uses default string equality, which is case-sensitive, so "Till" and "till" are
        // both added as separate clients.
        if (!string.IsNullOrWhiteSpace(client) && !ConnectTo.Contains(client))
        {
            ConnectTo.Add(client);

            await OnClientAdded.InvokeAsync(this, client);
        }
    }

    public async Task RemoveClientAsync(string? client)
    {
        if (!string.IsNullOrWhiteSpace(client) && ConnectTo.Contains(client))
        {
            ConnectTo.Remove(client);

            await OnClientRemoved.InvokeAsync(this, client);
        }
    }


    public async Task RemoveClientsAsync()
    {
        // Walks backward because each removal shrinks the list; with three clients it removes
        // indexes 2, 1, then 0.
        for (int i = ConnectTo.Count - 1; i >= 0; i--)
        {
            // A handler awaited during a removal may shrink the list further, leaving i past the
            // end; such an index is skipped instead of throwing.
            if (i < ConnectTo.Count)
            {
                await RemoveClientAsync(ConnectTo[i]);
            }
        }
    }

    public async Task SetConnectionStatusAsync(HubConnectionStatus newStatus)
    {
        // ConnectionStatus has a private setter, so this is the only way it changes and the only
        // place OnConnectionStatusChanged is raised.
        if (newStatus != this.ConnectionStatus)
        {
            this.ConnectionStatus = newStatus;

            await OnConnectionStatusChanged.InvokeAsync(this, newStatus);
        }
    }

    public async Task SetIsReparingAsync(bool isReparing)
    {
        if (this.IsReparing != isReparing)
        {
            this.IsReparing = isReparing;

            await OnSetRepairing.InvokeAsync(this, isReparing);
        }
    }
}
