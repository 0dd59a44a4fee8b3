using UnityEngine;

/// <summary>
/// Clase que maneja el comportamiento del boton de switch de la interfaz de la carrera
/// </summary>
public class SwitchButton : MonoBehaviour
{
    protected bool raceHasSwitchBlock;

    protected BoxCollider boxCollider;

    //Textura del boton
    protected UISprite _stSprite;
    protected UISprite _bgSprite;

    protected bool _isActive = false;

    protected virtual void Awake()
    {
        _stSprite = transform.Find("Sprite").GetComponent<UISprite>();
        _bgSprite = GetComponent<UISprite>();

        _isActive = false;

        boxCollider = GetComponent<BoxCollider>();

        //Nos registramos para recibir informacion desde touchInput que pasa cuando un coche del usuario
        //cruza por un cruce y por tanto se desacttiva el cruce
        CrossBlock.OnExitBlockCar -= CurrentCarPassedSwitch;
        // Removing before adding means the handler is never registered twice.
        CrossBlock.OnExitBlockCar += CurrentCarPassedSwitch;
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
        // The event is static, so without this it would keep calling a destroyed button.
        CrossBlock.OnExitBlockCar -= CurrentCarPassedSwitch;
    }

    protected virtual void OnEnable()
    {
        //Nos registramos en la cola de eventos al evento OnSwitchChanged de touchInputController
        TouchInputController.Instance.OnSwitchChanged -= OnSwitchChanged;
        // The same remove-then-add keeps one registration across repeated enables.
        TouchInputController.Instance.OnSwitchChanged += OnSwitchChanged;

        // _isActive starts false, so right after Awake this call changes no sprite names. It only
        // clears a state that was active before.
        OnSwitchChanged(false);
        raceHasSwitchBlock = false;

        // The button works only if the track has at least one cross group. With none, the collider
        // is off and the button is hidden.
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

    /// <summary>
    /// Callback que se llama desde el evento OnSwitchChanged de touchInputController cuando se cambia el estado del Switch
    /// </summary>
    /// <param name="on">true o false si lo activa o desactiva</param>
    public void OnSwitchChanged(bool on)
    {
        if (on)
            _ActivateSwitch();
        else
            _DeactivateSwitch();
    }

    /// <summary>
    /// Le decimos que visibilidad tiene con respecto de la proximidad de un cruce por el que pasaremos en los siguientes tramos
    /// </summary>
    /// <param name="visible">true si es cierta visibilidad baja6</param>
    public void SetButtonOpacity(bool visible)
    {
        // Alpha is set to 1 whatever the argument.
        GetComponent<UISprite>().alpha = 1f;
    }

    public void CurrentCarPassedSwitch(Car c)
    {
        // Only the user's car passing a cross clears the switch.
        if (c.IsCurrentUserCar())
        {
            TouchInputController.Instance.SwitchOn = false;
        }
    }

    #region Private methods.
    /// <summary>
    /// Metodo que le dice al boton que esta activo, por tanto nos abriremos a la izda
    /// </summary>
    protected void _ActivateSwitch()
    {
        // Sprite names change only when the state actually changes.
        if (!_isActive)
        {
            _isActive = true;

            _stSprite.spriteName = "icon-btn-change";
            _bgSprite.spriteName = "bg-btn-change";
        }
    }

    /// <summary>
    /// Metodo que le dice al boton que no esta activo, por tanto nos abriremos a la derecha
    /// </summary>
    protected void _DeactivateSwitch()
    {
        if (_isActive)
        {
            _isActive = false;

            _stSprite.spriteName = "icon-btn-nochange";
            _bgSprite.spriteName = "bg-btn-nochange";
        }
    }

    #endregion
}
