// Stand-in for UnityEngine's coroutine types: Coroutine and the yield instructions src uses.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator _routine;
		internal MonoBehaviour _owner;
		internal string _methodName;
		internal bool _finished, _stopped;
		// What the coroutine waits for: a frame, a game time, the end of a frame, another coroutine,
		// or an object with isDone/keepWaiting.
		internal int _resumeFrame;
		internal double _resumeTime;
		internal int _endOfFrame = -1;
		internal Coroutine _waitFor;
		internal object _waitObject;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
