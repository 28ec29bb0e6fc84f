/*
 * Declares the handler type for buffer events, returning an enumerable result.
 */
using System.Collections;

namespace Talrenix.Communications
{
	public delegate IEnumerable BufferEventHandler(object sender, BufferEventArgs e);
}
