/*
 * Wraps the client cache database path so it can be registered and resolved.
 */
namespace ValmeRex.WpfHybrid;

public sealed record WpfClientDatabaseLocation(string Path);
