using System;
namespace Talrenix.Utilities
{
    /// <summary>
    /// Absolutely identical to the BCL Func, except it is included in Probe Elevator 
    /// for those projects that do not include a reference to System.Core. 
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    public delegate TResult Func<out TResult>();
    /// <summary>
    /// Absolutely identical to the BCL Func, except it is included in Probe Elevator 
    /// for those projects that do not include a reference to System.Core. 
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    /// <typeparam name="T1">The type of the param.</typeparam>
    public delegate TResult Func<out TResult, in T1>(T1 param1);
    /// <summary>
    /// Absolutely identical to the BCL Func, except it is included in Probe Elevator 
    /// for those projects that do not include a reference to System.Core. 
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    /// <typeparam name="T1">The type of the param.</typeparam>
    /// <typeparam name="T2">The type of the second.</typeparam>
    public delegate TResult Func<out TResult, in T1, in T2>(T1 param1, T2 param2);
    /// <summary>
    /// Absolutely identical to the BCL Func, except it is included in Probe Elevator 
    /// for those projects that do not include a reference to System.Core. 
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    /// <typeparam name="T1">The type of the param.</typeparam>
    /// <typeparam name="T2">The type of the second.</typeparam>
    /// <typeparam name="T3">The type of the third.</typeparam>
    public delegate TResult Func<out TResult, in T1, in T2, in T3>(T1 param1, T2 param2, T3 param3);
    /// <summary>
    /// Absolutely identical to the BCL Func, except it is included in Probe Elevator 
    /// for those projects that do not include a reference to System.Core. 
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    /// <typeparam name="T1">The type of the param.</typeparam>
    /// <typeparam name="T2">The type of the second.</typeparam>
    /// <typeparam name="T3">The type of the third.</typeparam>
    /// <typeparam name="T4">The type of the fourth.</typeparam>
    public delegate TResult Func<out TResult, in T1, in T2, in T3, in T4>(T1 param1, T2 param2, T3 param3, T4 param4);

    /// <summary>
    /// Unlike the delegates above, this one returns a value and also hands back a second result
    /// through the out fourth argument. A caller must pass a variable for it, and an implementation
    /// must assign it before returning. T4 has no variance annotation because C# does not allow
    /// variant type parameters in out or ref parameter positions. As in every Func delegate in this
    /// namespace, the result type is the first type argument, for example Func2&lt;bool, int, int,
    /// int, string&gt;. These names also exist in the System namespace, so a file that imports both
    /// namespaces must qualify them.
    /// </summary>
    public delegate TResult Func2<out TResult, in T1, in T2, in T3, T4>(T1 param1, T2 param2, T3 param3, out T4 param4);

}
