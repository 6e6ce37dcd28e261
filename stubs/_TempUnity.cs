// Temporary placeholder for UnityEngine.WWWForm, which the Facebook stand-in names, until the
// engine stand-in's WWWForm lands on main; delete this file then.
namespace UnityEngine
{
	public class WWWForm { }
}
