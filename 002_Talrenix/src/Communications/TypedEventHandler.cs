namespace Talrenix.Communications
{
    /// <summary> 
    /// Represents the method that will handle an typed event. 
    /// </summary> 
    /// <remarks> 
    /// Subscribe to typed events if the operations depend on a
    /// typed "filtered" value. 
    /// </remarks> 
    public delegate void TypedEventHandler<T>(object sender, T value);
    /// <summary> 
    /// Represents the method that will handle an event which is filtered by a predicate.  
    /// </summary> 
    /// <remarks> 
    /// Subscribe to typed predicate events if the operations depend on an 
    /// event returning a true or false result.  Each object that is subscribed 
    /// will be called on the filter methods until one returns false. If all 
    /// subscribers of the filter method return true, then the process method will 
    /// be called on each subscriber in the subscription order. 
    /// </remarks> 
    public delegate bool PredicateEventHandler<T>(object sender, T value);
}
