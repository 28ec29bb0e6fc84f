using System;
namespace Talrenix.Utilities
{
    /// <summary>
    /// Represents a method to execute with two arguments.
    /// </summary>
    /// <typeparam name="T1">The type of the first argument.</typeparam>
    /// <typeparam name="T2">The type of the second.</typeparam>
    /// <param name="param1">The first argument.</param>
    /// <param name="param2">The second argument.</param>
    public delegate void Action<T1, T2>(T1 param1, T2 param2);
    /// <summary>
    /// Represents a method to execute with three arguments.
    /// </summary>
    /// <typeparam name="T1">The type of the first argument.</typeparam>
    /// <typeparam name="T2">The type of the second.</typeparam>
    /// <typeparam name="T3">The type of the third.</typeparam>
    /// <param name="param1">The first argument.</param>
    /// <param name="param2">The second argument.</param>
    /// <param name="param3">The third argument.</param>
    public delegate void Action<T1, T2, T3>(T1 param1, T2 param2, T3 param3);
    /// <summary>
    /// Represents a method to execute with four arguments.
    /// </summary>
    /// <typeparam name="T1">The type of the first argument.</typeparam>
    /// <typeparam name="T2">The type of the second.</typeparam>
    /// <typeparam name="T3">The type of the third.</typeparam>
    /// <typeparam name="T4">The type of the fourth.</typeparam>
    /// <param name="param1">The first argument.</param>
    /// <param name="param2">The second argument.</param>
    /// <param name="param3">The third argument.</param>
    /// <param name="param4">The fourth argument.</param>
    public delegate void Action<T1, T2, T3, T4>(T1 param1, T2 param2, T3 param3, T4 param4);
}
