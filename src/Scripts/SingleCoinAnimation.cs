/*
 * Each time the object is enabled, it slides padAnim units down while fading to zero alpha over
 * speedAnim seconds, then destroys itself when the fade ends.
 */
using UnityEngine;

public class SingleCoinAnimation : MonoBehaviour {
	
	public float speedAnim = 1.0f;
	public float padAnim = 150.0f;
	
	void OnEnable()
	{
		_Anim();
	}
	
	private void _Anim()
	{
		TweenPosition tweenP = TweenPosition.Begin(gameObject, speedAnim, gameObject.transform.localPosition + Vector3.down * padAnim);
		
		TweenAlpha tw = TweenAlpha.Begin(gameObject, speedAnim, 0.0f);
		tw.eventReceiver = gameObject;
		tw.callWhenFinished = "_DestroyCoin";		
	}
	
	private void _DestroyCoin()
	{
		Destroy(gameObject);		
	}
	
	
}
