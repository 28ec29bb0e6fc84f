/*
 * Generic delegates that return a result and pass the last argument out.
 */
namespace Talrenix.Utilities
{
    /// <summary>
    /// Fits methods shaped like int.TryParse: Func2&lt;bool, string, int&gt;.
    /// </summary>
    public delegate TResult Func2<out TResult, in T1, T2> (T1 param1, out T2 param2);

    public delegate TResult Func2<out TResult, in T1, in T2, T3> (T1 param1, T2 param2, out T3 param3);


}
