/*
 * Keeps a single persistent manager that tracks whether the top banner space is free and holds
 * notifications until it is. Instance finds the scene object lazily, Awake destroys extra copies,
 * and setting IsTopSpaceAvailable to true reposts a queued notification through
 * NotificationCenter.Post.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TopBannerSpaceManager : MonoBehaviour
{
	
	private static TopBannerSpaceManager _instance;
	
	private bool _isTopSpaceAvailable = true;
	
	private Queue<Notification> queue = new Queue<Notification>();
	
	public static TopBannerSpaceManager Instance {
		get {
			if( _instance == null ) {        
				// The search covers access before this component's Awake has assigned the
				// instance.
				_instance = FindObjectOfType(typeof(TopBannerSpaceManager)) as TopBannerSpaceManager;
				
				if( _instance == null ) { 
					Debug.LogError("No gameObject with TopBannerManager component exists. Make sure to create a gameObject with TopBannerManager component");
				}
				
			}
			return _instance;
		}
	}
	
	/* Awake is called when the script instance is being loaded. Remove duplicate TopBannerSpaceManager instances in scene during scene load*/
	void Awake() {
		
		// The first instance to wake stays and survives scene loads; later duplicates destroy
		// their whole GameObject.
		if (_instance != null && _instance != this) {
			
			Debug.LogWarning ("TopBannerManager instance already exists on another gameObject. Destroying this gameObject " + gameObject.name);
			
			Destroy (this.gameObject);
			return;
			
		}
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	public bool IsTopSpaceAvailable {
		
		get{ return _isTopSpaceAvailable;}
		set{ 
			
			_isTopSpaceAvailable = value;
			
			// Each assignment of true releases at most one queued notification, oldest first; the
			// rest wait for later assignments.
			if(_isTopSpaceAvailable && queue.Count > 0) {
				Notification note = queue.Dequeue ();
				NotificationCenter.Post (note.type, note.data);
			}
		}
		
	}
	
	public void QueueForLater(Notification note) {
		
		queue.Enqueue (note);
		
	}
	
	
}
