namespace Talrenix.Communications
{
    /// <summary>
    /// Describes the connection so the ConnectionDictionary can reuse compatible connections.
    /// Used in place of object for C# &lt; 4.0
    /// </summary>
    public abstract class Descriptor { protected Descriptor() { } }
}
