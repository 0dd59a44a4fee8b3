using UnityEngine;

/// <summary>
/// Clase que muestra un indicador que aumenta su valor dependiendo del tiempo que el coche del usuario lleva descontrolado
/// </summary>
public class DifficultyIndicator : MonoBehaviour 
{

	protected Car currentCar;

	private UISprite sprite;
	private UIWidget widget;
	public UIProgressBar pgbar;

	public Color StartColor;
	public Color EndColor;
	
	//Cotas para mostrar el indicador
	public float minDifficultForShow = 0.8f;

	public Vector3 startPos = new Vector3(0,15,0);
	public Vector3 pos = new Vector3(0, 30,0);

	void Awake()
	{
		widget = GetComponent<UIWidget>();
	}

	protected virtual void OnEnable()
    {
		// RaceManager must exist at enable. The indicator follows the user's car.
		currentCar = RaceManager.Instance.GetCurrentUserCar();

		GetComponent<UIFollowTarget>().target = currentCar.transform;
    }

    void Update()
    {
		// Doubled, so the bar reaches its end position at half the timeout. Example:
		// ExitTimeOutPerc 0.25 gives t 0.5, halfway between startPos and pos.
		float t = currentCar.ExitTimeOutPerc * 2;
		pgbar.transform.localPosition = Vector3.Lerp(startPos, pos, t);

		widget.alpha = t;

		// Colour and bar value use the percentage before it is doubled.
		pgbar.foregroundWidget.color = Color.Lerp(StartColor, EndColor, currentCar.ExitTimeOutPerc);
		pgbar.value = currentCar.ExitTimeOutPerc;
    }
}
