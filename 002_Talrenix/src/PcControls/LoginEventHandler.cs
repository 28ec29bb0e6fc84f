namespace Talrenix.PcControls
{
    /// <summary>
    /// Represents a method used to login to the EOL system.
    /// </summary>
    /// <param name="username">username</param>
    /// <param name="password">password</param>
    /// <returns>true if the password was correct.</returns>
    public delegate bool LoginEventHandler(string username, string password);
}
