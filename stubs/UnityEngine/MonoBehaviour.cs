// Stand-in for UnityEngine.MonoBehaviour: the base of scripts, with coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _onEnableCalled, _started;

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine, null);

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var routine = PlayerLoop.CallMethod(this, methodName, value, out bool found) as IEnumerator;
			if (!found)
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return routine == null ? null : PlayerLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutines(this, c => c._routine == routine);
		public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(string methodName) => PlayerLoop.StopCoroutines(this, c => c._methodName == methodName);
		public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time);
		public void CancelInvoke() => PlayerLoop.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => PlayerLoop.CancelInvokes(this, methodName);
	}
}
