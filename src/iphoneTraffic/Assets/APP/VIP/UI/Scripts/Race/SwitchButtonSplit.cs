using UnityEngine;

/// <summary>
/// Clase que maneja el comportamiento del boton de switch de la interfaz de la carrera
/// </summary>
public class SwitchButtonSplit : SwitchButton
{
	public int joystick;

	//Textura del boton
    protected BoxCollider boxColliderL;
    protected UISprite _stSpriteL;
    protected UISprite _bgSpriteL;

    protected bool _isActiveL = false;
    
	/// <summary>
	/// Replaces the base Awake without calling it, so only this class's exit handler is registered.
	/// </summary>
	protected override void Awake()
    {
        _stSprite = transform.Find("Sprite").GetComponent<UISprite>();
        _bgSprite = GetComponent<UISprite>();

        _isActive = false;

        boxCollider = GetComponent<BoxCollider>();

        //Nos registramos para recibir informacion desde touchInput que pasa cuando un coche del usuario
        //cruza por un cruce y por tanto se desacttiva el cruce
        CrossBlock.OnExitBlockCar-= CrossBlock_OnExitBlockCar;
        CrossBlock.OnExitBlockCar += CrossBlock_OnExitBlockCar;
    }

    private void OnDestroy()
    {
        CrossBlock.OnExitBlockCar -= CrossBlock_OnExitBlockCar;
    }

    private void CrossBlock_OnExitBlockCar(Car c)
    {
    	// Any car other than the current user's clears the other player's switch.
    	if(c.IsCurrentUserCar())
    	{
    		TouchInputControllerSplit.Instance.SwitchOn = false;
    	}
    	else
    	{
    		TouchInputControllerSplit.Instance.SwitchOnOther = false;
    	}
    }
    
	protected override void OnEnable()
    {
		// joystick 0 listens to OnSwitchChanged, any other value to OnSwitchOtherChanged. Both
		// call the same handler.
		if(joystick == 0)
		{
			//Nos registramos en la cola de eventos al evento OnSwitchChanged de touchInputController
	        TouchInputControllerSplit.Instance.OnSwitchChanged -= OnSwitchChanged;
	        TouchInputControllerSplit.Instance.OnSwitchChanged += OnSwitchChanged;

	        OnSwitchChanged(false);
		}
		else
		{
			//Nos registramos en la cola de eventos al evento OnSwitchOtherChanged de touchInputController
	        TouchInputControllerSplit.Instance.OnSwitchOtherChanged -= OnSwitchChanged;
	        TouchInputControllerSplit.Instance.OnSwitchOtherChanged += OnSwitchChanged;

	        OnSwitchChanged(false);
		}

        raceHasSwitchBlock = false;

        foreach (IRaceBlock rb in TrackEditor.Instance.Track.RaceBlocks)
        {
            if (rb.GetBlockType() == IRaceBlock.blockType.group)
            {
                if (((BlockGroup)rb).groupType == BlockGroup.GroupType.cross)
                {
                    //Encontramos un cruce en la carrera
                    raceHasSwitchBlock = true;
                    break;
                }
            }
        }

        if (boxCollider == null) boxCollider = GetComponent<BoxCollider>();

        boxCollider.enabled = raceHasSwitchBlock;

        if (raceHasSwitchBlock)
        {
            SetButtonOpacity(false);
        }
        else
        {
            GetComponent<UISprite>().alpha = 0f;
        }
    }
    
    private void OnClick()
    {
    	if(joystick == 0)
        {
            // Each tap flips that player's switch flag.
            TouchInputControllerSplit.Instance.SwitchOn = !TouchInputControllerSplit.Instance.SwitchOn;
        }
        else
        {
            TouchInputControllerSplit.Instance.SwitchOnOther = !TouchInputControllerSplit.Instance.SwitchOnOther;
        }
    }
}
