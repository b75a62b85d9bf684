namespace ServerConfiguration
{
    /// <summary>
    /// A server connection that the editor can test.
    /// </summary>
    public abstract class Connection
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
