// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip: legacy animation timing.
// Clips are art; a clip named but not added is a blank one of no length.
using System.Collections.Generic;
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		AnimationClip _clip;

		// The default clip.
		public AnimationClip clip
		{
			get => _clip ?? (_clip = new AnimationClip { name = name });
			set => _clip = value;
		}

		public AnimationState this[string name]
		{
			get
			{
				if (!_states.TryGetValue(name, out AnimationState state))
					_states[name] = state = new AnimationState { name = name, clip = new AnimationClip { name = name } };
				return state;
			}
		}
	}
}
