/*
 * These are plain data holders. Deal pairs a key, a description, an expiry and a type with an
 * optional callback. Gift wraps either a car or a power-up purchase and records its computed
 * value.
 */
using System;
using UnityEngine;

public class Deal
{
    public enum DealType
    {
        PREMIUM,
        CAR
    }
    public Deal() {}

    public Deal(string n, string d, DealType t, Action cb = null)
    {
        Key = n;
        Description = d;
        Type = t;
        callback = cb;
    }

    public string Key { get; set; }

    public string Description { get; set; }

    public DateTime ExpireDate { get; set; }

    public DealType Type { get; set; }

    public Action callback;

    /// <summary>
    /// Runs the stored callback if there is one. A Deal built with the parameterless constructor,
    /// or with cb left null, does nothing here.
    /// </summary>
    public void ExecuteCallback()
    {
        if (callback != null)
            callback();
    }
}

public class Gift
{
    public GiftBagType type;

    public Gift(CarShop c)
    {
        this.Car = c;
        type = GiftBagType.Car;
        Value = c.price;
    }

    public Gift(PowerShop p)
    {
        Power = p;
        type = GiftBagType.Powerup;
        // Value is the price of the whole bundle. For example, a price of 50 with Qnt 3 gives 150.
        Value = p.price * p.Qnt;
    }
    public CarShop Car { get; set; }

    public PowerShop Power { get; set; }

    public float Value { get; set; }

    public float Coverage { get; set; }

    public override string ToString()
    {
        if(type == GiftBagType.Powerup)
            return "Powerup => Type: " + Power.type + ", Qnt: " + Power.Qnt + ", Price: " + Power.price + ", Value: " + Value;
        else
            if (type == GiftBagType.Car)
                return "Car => Name: " + Car.name + ", Price: " + Car.price + ", Value: " + Value;
            else
                return "Credits => Value: " + Value;
    }
}
