using System;
using UnityEngine;

/// <summary>
/// Clase para gestionar los botones de los powerups
/// </summary>
public class PowerUpButton : FinderBaseClass 
{

    public int powerupSlot;

    protected RacePlayer player;
    protected RacePlayer.PowerUpSlot currentSlot;
    protected bool isEnabled;
    
    protected UILabel counter;
    protected UISprite progressSprite;
    protected UISprite icon;

    void Awake()
    {
        counter		= getLabel("number/Label");
        progressSprite	= getSprite("progressSprite");
        icon	= getSprite("pUpBtn/icon");
    }

    protected virtual void OnEnable()
    {
        player = RaceManager.Instance.UserPlayer;
        currentSlot = player.powerUps[powerupSlot];
        isEnabled = false;

        // If slot has no powerup equipped
        if (currentSlot.num <= -1)
        {
            gameObject.SetActive(false);
        }
        else if((currentSlot.num == 0 || (!IPowerUp.MPPowerUps.Contains(currentSlot.powerup.Type) && RaceModesManager.mode != RaceModesManager.RaceModes.SinglePlayer)) //If slot has the powerup but quantity is 0 or user don't enabled to use it
                )
        {
            // A slot with zero charges, or with a powerup not allowed outside single player, shows
            // "+" and no icon.
            counter.text = "+";
            icon.gameObject.SetActive(false);
            progressSprite.gameObject.SetActive(false);
            progressSprite.fillAmount = 1f;
        }
        else
        {
            // User has the powerup and quantity >0 and enabled to use it
            isEnabled = true;
            counter.text = currentSlot.num.ToString();
            progressSprite.gameObject.SetActive(false);
            icon.gameObject.SetActive(true);
            // The icon name is "powerup" followed by the type's numeric value.
            icon.spriteName = "powerup" + ((int)currentSlot.powerup.Type);

            // Subscribed only in this branch, where isEnabled is set, so OnDisable removes only
            // what was added.
            currentSlot.powerup.OnActivatePowerUpEvent += OnPowerupConsume;
			currentSlot.powerup.OnUpdatePowerUpEvent += OnPUpUpdate;
			currentSlot.powerup.OnDeactivatePowerUpEvent += OnPUpDeactivate;
        }

    }

    /// <summary>
    /// Callback invocado cuando el jugador consume un powerup
    /// </summary>
    /// <param name="powerup">El powerup consumido</param>
    protected void OnPowerupConsume(IPowerUp powerup)
	{
        // Progress is shown only for powerups that have a duration.
        if(powerup.Duration > 0)
            progressSprite.gameObject.SetActive(true);

        // Shows one less than num: 3 becomes 2.
        counter.text = (currentSlot.num - 1).ToString();
	}

    /// <summary>
    /// Callback invocado cuando un powerup se desactiva
    /// </summary>
    /// <param name="powerup">El powerup desactivado</param>
    protected void OnPUpDeactivate(IPowerUp powerup)
	{
        // Read again so num is the current count.
        currentSlot = player.powerUps[powerupSlot];

        if(currentSlot.num == 0)
        {
            counter.text = "+";
            icon.spriteName = "";
            icon.gameObject.SetActive(false);
            progressSprite.gameObject.SetActive(false);
            progressSprite.fillAmount = 1.0f;

            // With no charges left the button stops listening. A later -= in OnDisable does
            // nothing, since removing an absent handler has no effect.
            currentSlot.powerup.OnActivatePowerUpEvent -= OnPowerupConsume;
            currentSlot.powerup.OnUpdatePowerUpEvent -= OnPUpUpdate;
            currentSlot.powerup.OnDeactivatePowerUpEvent -= OnPUpDeactivate;
        }
        else
        {
            progressSprite.gameObject.SetActive(false);
        }

	}

    /// <summary>
    /// Callback invocado cuando un powerup se actualiza
    /// </summary>
    /// <param name="powerup">El powerup actualizado</param>
    protected void OnPUpUpdate(IPowerUp powerup)
	{
		// The fill shows what remains: progress 0.25 gives 0.75.
		progressSprite.fillAmount = 1 - powerup.GetProgress();
	}

    protected virtual void OnClick()
    {
        currentSlot = RaceManager.Instance.UserPlayer.powerUps[powerupSlot];
		// An empty slot showing "+" opens the powerup race instead of using anything.
		if(currentSlot.num <= 0 && counter.text == "+")
		{
            RaceManager.Instance.PowerupRace();
		}
		else
		{
            //Si el coche esta volando o ha salido de la carretera no usamos el powerup
			if(RaceManager.Instance.UserPlayer.currentRaceCar.IsFlying || RaceManager.Instance.UserPlayer.currentRaceCar.IsExited())
			{
				return;
			}

            TouchInputController.Instance.UsePowerUp(powerupSlot);
		}
    }

    protected void OnDisable()
    {
        if(isEnabled)
        {
            currentSlot.powerup.OnActivatePowerUpEvent -= OnPowerupConsume;
            currentSlot.powerup.OnUpdatePowerUpEvent -= OnPUpUpdate;
            currentSlot.powerup.OnDeactivatePowerUpEvent -= OnPUpDeactivate;
		}
    }
}
