using System.Runtime.CompilerServices;

using UnityEngine;

namespace UniLinq {
#if !GOT_SYSTEM_LINQ
internal enum SortDirection
{
	Ascending = 0,
	Descending = 1
}
#endif

}
