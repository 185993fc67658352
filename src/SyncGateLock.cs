/// <summary>
/// The object that SyncGate locks on.
/// </summary>
public sealed class SyncGateLock {
}
