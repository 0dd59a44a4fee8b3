/*
 * Records one timestamped snapshot of a car and converts it to and from a flat list of boxed
 * values. The snapshot holds time, position, speed and status, plus either a rotation or a
 * power-up flag. The Car constructor captures live state, ToArray writes the list and FromArray
 * reads it back, so both keep one layout: 0 time, 1–3 position, 4 speed, 5 status, then 6–9
 * rotation for status 1, or an optional 6 power-up value for status 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarStatusItem {
    private float _fixedTime;
    private float _endTime;
    private Vector3 _position;
    private Quaternion _rotation;
    private int _status;
    
    
    /// <summary>
    /// Only status 1 captures the local rotation. Status 0 records PowerUp 1 while the car's
    /// boostAnimation is active, which BoostPowerUp turns on for its duration.
    /// </summary>
    public CarStatusItem(float time, Car car)
    {
        FixedTime = time;
        _position = car.transform.position;
        Speed = car.currentSpeed;
        _status = (int)car.currentStatus;

        PowerUp = 0;
        if (_status == 1)
        {
            Rotation = car.transform.localRotation;
        } else if(_status == 0 && car.boostAnimation.activeSelf ) {
			PowerUp = 1;
        }
        

    }
    
    /// <summary>
    /// Rotation and PowerUp keep their defaults here; FromArray assigns them from the extra list
    /// entries.
    /// </summary>
    public CarStatusItem(float time, Vector3 pos, float speed, int status)
    {
        FixedTime = time;
        _position = pos;
        Speed = speed;
        _status = status;
    }
    
    public float FixedTime
    {
        get
        {
            return _fixedTime;
        }
        set
        {
            _fixedTime = value;
        }
    }
    
    public Vector3 Position {
        get {
            return _position;
        }
        set {
            _position = value;
        }
    }
    
    public Quaternion Rotation {
        get {
            return _rotation;
        }
        set {
            _rotation = value;
        }
    }
    
    public int Status {
        get {
            return _status;
        }
        set {
            _status = value;
        }
    }

    public float Speed { get; private set; }
    public int PowerUp { get; private set; }

    /// <summary>
    /// For status 0, a list of exactly six entries yields PowerUp 0, which matches ToArray leaving
    /// the entry out when PowerUp is 0.
    /// </summary>
    public static CarStatusItem FromArray(List<object> d) {
        int status = System.Convert.ToInt32(d[5]);
        CarStatusItem c = new CarStatusItem(
            Utils.GetFloat(d[0]),
            new Vector3(
                Utils.GetFloat(d[1]),
                Utils.GetFloat(d[2]),
                Utils.GetFloat(d[3])),
            Utils.GetFloat(d[4]),
            status
        );
        
        c.PowerUp = 0;
        if (status == 1) {
            c.Rotation = new Quaternion (
                    Utils.GetFloat (d [6]),
                    Utils.GetFloat (d [7]),
                    Utils.GetFloat (d [8]),
                    Utils.GetFloat (d [9])
                );
        } else if ( status == 0 && d.Count > 6 ) {
			c.PowerUp = System.Convert.ToInt32(d [6]);
        }
        

        return c;
    }

    /// <summary>
    /// Values are boxed as rounded doubles: time and position to three decimals, rotation to two,
    /// and Speed to a whole number with the default to-even rule, so 42.5 is stored as 42.
    /// </summary>
    public List<object> ToArray() {
        List<object> d = new List<object>();
        d.Add(System.Math.Round(_fixedTime, 3));
        d.Add(System.Math.Round(_position.x, 3));
        d.Add(System.Math.Round(_position.y, 3));
        d.Add(System.Math.Round(_position.z, 3));
        d.Add(System.Math.Round(Speed));
        d.Add(_status);
        if (_status == 1) {
            d.Add(System.Math.Round(_rotation.x, 2));
            d.Add(System.Math.Round(_rotation.y, 2));
            d.Add(System.Math.Round(_rotation.z, 2));
            d.Add(System.Math.Round(_rotation.w, 2));
        } else if ( _status == 0 && PowerUp > 0 ) {
            d.Add(PowerUp);
        }
        return d;
    }
}
