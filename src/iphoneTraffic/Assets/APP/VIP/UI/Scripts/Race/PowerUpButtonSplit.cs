/*
 * Powerup button for one of the two split-screen players, chosen by joystick. On enable it binds
 * to that player's slot and car and hides itself when the slot is empty. Clicks are routed to the
 * matching TouchInputControllerSplit method.
 */
using System;
using UnityEngine;

/// <summary>
/// Clase para gestionar los botones de los powerups
/// </summary>
public class PowerUpButtonSplit : PowerUpButton 
{
    public int joystick;

    /// <summary>
    /// The bound player's car, cached on enable for the click check.
    /// </summary>
    protected Car c;

    protected override void OnEnable()
    {
        if(joystick == 0)
        {
            player = RaceManagerSplit.Instance.UserPlayer;
            currentSlot = player.powerUps[powerupSlot];
            c = RaceManagerSplit.Instance.UserPlayer.currentRaceCar;
        }
        else
        {
            player = RaceManagerSplit.Instance.OtherPlayer;
            currentSlot = player.powerUps[powerupSlot];
            c = RaceManagerSplit.Instance.OtherPlayer.currentRaceCar;
        }

        isEnabled = false;

        //Si el slot no tiene powerup equipado
        if(currentSlot.num <= 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // isEnabled becomes true only when the three powerup events are subscribed, and this
            // is the flag the base OnDisable checks before unsubscribing.
            isEnabled = true;

            getLabel("number/Label").text = "" + currentSlot.num;
            getSprite("progressSprite").gameObject.SetActive(false);
            getSprite("pUpBtn/icon").spriteName = "powerup" + ((int)currentSlot.powerup.Type);

            currentSlot.powerup.OnActivatePowerUpEvent += OnPowerupConsume;
            currentSlot.powerup.OnUpdatePowerUpEvent += OnPUpUpdate;
            currentSlot.powerup.OnDeactivatePowerUpEvent += OnPUpDeactivate;
        }
    }

    /// <summary>
    /// A click does nothing while the bound car is flying or has exited.
    /// </summary>
    protected override void OnClick()
    {
        //Si el coche esta volando o ha salido de la carretera no usamos el powerup
        if(c.IsFlying || c.IsExited())
        {
            return;
        }

        if(joystick == 0)
        {
            TouchInputControllerSplit.Instance.UsePowerUp(powerupSlot);
        }
        else
        {
            TouchInputControllerSplit.Instance.UsePowerUpOther(powerupSlot);
        }
    }
}
