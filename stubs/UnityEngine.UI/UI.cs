// Stand-in for Unity UI (UnityEngine.UI): the scripts only import the namespace and use none of its
// types. A namespace without types is not written to the assembly, so one internal placeholder type
// keeps it there.
namespace UnityEngine.UI
{
	static class NamespacePlaceholder
	{
	}
}
