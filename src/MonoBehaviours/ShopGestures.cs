/*
 * Turns objects about their up axis by horizontal pointer drags, then lets the spin coast to a
 * stop after release. Press records the start point, Update rotates while the pointer is held and
 * again during the coast, and Release decides whether a coast happens. The objects turned are the
 * ones in appliesTo; if that list is empty, ShopManager rotates the current shop item instead. In
 * the menu scene, analytics events mark the start and end of each interaction.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopGestures : MonoBehaviour {
	private Vector3 _mouseStart = new Vector3();
	private Vector3 _mouseEnd = new Vector3();
	private Vector3 _mouseCurrent = new Vector3();
	
	private bool   			_pressed           = false;
	private bool   			_completeAnim      = false;
	
	private int _currentItemAnim = -1;
	public  float mouseDeltaX     = 0;
	public  float speedRotate     = 0;
	public  float direction       = 0;
	public  float tollerance      = 2.0f;
	public  float sense           = 40.0f;
	public  float animationCut    = 0.0f;
	
	public List<GameObject> appliesTo;
	
	
	private void Start() {
		// With animationCut equal to sense, the speed falls by Time.deltaTime each frame. For
		// example, with sense 40 and 0.02 s frames, speed starts at 0.8 and stops after about 40
		// frames.
		animationCut = sense;
	}
	
	private void Update() {
		if( _pressed ) {
			float delta = Input.mousePosition.x - _mouseCurrent.x;
	
	        // The speed is refreshed only when the pointer has moved more than tollerance since
	        // _mouseCurrent. Otherwise it keeps decaying.
	        if (Mathf.Abs(delta) > tollerance) {
	            mouseDeltaX  = Mathf.Sign(delta);
	            speedRotate = sense * Time.deltaTime;
	        }
	
			if (speedRotate > 0 ) {
				float angle = (-1) * mouseDeltaX * speedRotate;
				
				if (appliesTo.Count > 0 ) {
					foreach(GameObject o in appliesTo) {
						o.transform.Rotate(Vector3.up, angle);
					}
				}
				else SceneSingleton<ShopManager>.Instance.RotateItem(angle, _currentItemAnim);
	
				speedRotate -= ((sense/animationCut) * Time.deltaTime);
	
	            _mouseCurrent += (Vector3.right * delta) * speedRotate;
			} 
			else {
	        	speedRotate = 0;
				mouseDeltaX  = 0;
	            _mouseCurrent = Input.mousePosition;
			}
		}
		else if( _completeAnim ) {
			// The coast turns at twice the drag rate, starting from whatever speed is left.
			float angle = direction *  speedRotate * 2.0f;
			if( speedRotate > 0 ) {
				if (appliesTo.Count > 0 ) {
					foreach(GameObject o in appliesTo) {
						o.transform.Rotate(Vector3.up, angle);
					}
				}
				else SceneSingleton<ShopManager>.Instance.RotateItem(angle, _currentItemAnim);
					
				speedRotate -= ((sense/animationCut) * Time.deltaTime);
			}
			else {
	        	speedRotate = 0;
				_completeAnim = false;
				_currentItemAnim = -1;
				
				if( ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu ) {
					FlurryEvents.Instance.ShoppingCarInteractionStop();
				}
			}
		}
	}
	
	
	public void Press() {
		_mouseStart   = Input.mousePosition;
		_mouseCurrent = _mouseStart;
		
		_pressed = true;
		_completeAnim = false;
		
		if(appliesTo.Count == 0) _currentItemAnim = SceneSingleton<ShopManager>.Instance.GetCurrentItemIndex();
		
		if( ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu ) {
			FlurryEvents.Instance.ShoppingCarInteractionStart(SceneSingleton<ShopManager>.Instance.GetCurrentCarId());
		}
	}
	
	public void Release() {
		mouseDeltaX  = 0;
		_mouseEnd = Input.mousePosition;
		
		// This is start minus end, so a leftward drag gives direction +1, the same sign the drag
		// itself rotated with.
		float delta = _mouseStart.x - _mouseEnd.x;
		if(Mathf.Abs(delta) > tollerance) {
			direction     = Mathf.Sign(delta);
			_completeAnim = true;
		}
		else {
			direction = 0;
			_completeAnim = false;
		}
		_pressed      = false;
	}
}
