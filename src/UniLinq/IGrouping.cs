#if !NETFX_CORE // .NET 4.5 already has IGrouping
using System.Collections;
using System.Collections.Generic;

namespace UniLinq
{
	public interface IGrouping<TKey, TElement> : IEnumerable, IEnumerable<TElement>
	{
		TKey Key { get; }
	}
	
}
#endif
