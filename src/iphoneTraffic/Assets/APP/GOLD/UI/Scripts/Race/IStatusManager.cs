using UnityEngine;

/// <summary>
/// Interfaz del manager de las camaras dependiendo del estado de la carrera
/// </summary>
public abstract class IStatusManager : MonoBehaviour 
{

	/// <summary>
	/// Holds whichever subclass activated last.
	/// </summary>
	public static IStatusManager CurrentStatusManager;

    public GameObject toggle;

    public CameraMover cameraMover;
		
	void Awake()
	{
        // Every subclass needs a "ToggleContainer" child, and RaceManager must exist by Awake.
        toggle = transform.FindChild("ToggleContainer").gameObject;
        RaceManager.Instance.onChangeStatus += _OnStatusChange;
	}

	/// <summary>
	/// Activa la camara adecuada al estado pasado por parametro
	/// </summary>
	/// <param name="s">Nuevo estado</param>
	protected abstract void _OnStatusChange(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus);

}
