/*
 * Drives one race car along a chain of track blocks. Each frame, Update raycasts down to find the
 * block under the car, asks that block for direction, drift and position, integrates speed from
 * the accelerate input and places the transform kinematically. When the car leaves the road,
 * collides, is hit by a missile or stays too fast in a block, ReleasePhysics hands it to the
 * rigidbody for a short tumble. ResetCarInBlock later puts it back on the stored block, followed
 * by a brief ghost period. RaceManager status changes pause and resume movement, and the block and
 * lap fields feed RaceProgression, scoring and a save/restore dictionary. Init sets up inputs,
 * audio and the status subscription; DeInitialize removes that subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// With this attribute Update also runs in the editor; the IsInstanced check at the start of Update
/// returns early when no RaceManager exists.
/// </summary>
[ExecuteInEditMode]
public class Car : MonoBehaviour
{
    /// <summary>
    /// Raised from the Position setter on every assignment, even when the rank is unchanged.
    /// </summary>
    public event System.Action<Car> OnUpdatePositionEvent;
    /// <summary>
    /// Raised only when PlayClacson passes its running-race, cooldown and block-range checks.
    /// </summary>
    public event System.Action<Car> OnClacsonEvent;
    /// <summary>
    /// Raised at the start of movement each frame, only while the car is in game, may move and has
    /// a block.
    /// </summary>
    public event System.Action OnCarUpdate;

    /// <summary>
    /// Number of consecutive raycast misses tolerated: with 3, the first two misses keep the
    /// current block and the third drops it.
    /// </summary>
    const int checkRayCastMaxErrors = 3;
    const float minDistanceForSwitch = 4f;

    public int playerId = 2;
    public soundFX clacson;

    public enum actions
    {
        acc = 0,
        switchLine = 1,
        usePowerUp = 2,
    }

    /// <summary>
    /// Indexed by the actions enum values; the AccInput setter recreates it with three slots when
    /// it is missing or shorter than three.
    /// </summary>
    public bool[] inputs;
    bool input;

    public bool switchLineInput;

    public float currentSpeed = 0.0f;
    public int overvoltAcc = 0;
    public int overvoltSpeed = 0;
    public int overvoltHold = 0;
    /// <summary>
    /// Speed gained per second at full FloatInput, also the base rate for coasting and braking in
    /// Update.
    /// </summary>
    public float acceleration = 225f;
    /// <summary>
    /// Not a hard cap: above it Update subtracts 2 × acceleration per second, pulling speed back
    /// down over several frames.
    /// </summary>
    public float maxSpeed = 447f;
    public float roadHolding = 1f;

    public int lineNumber = 0;

    public bool isChangingLine = false;

    /// <summary>
    /// Most recent non-null block before the current one, used for respawns and raycast fallbacks
    /// when currentBlock is null.
    /// </summary>
    private IRaceBlock _lastBlock;
    private IRaceBlock _currentBlock;

    public bool AccInput
    {
        get { return input; }
        set
        {
            if (inputs == null || inputs.Length < 3)
                inputs = new bool[3];

            inputs[(int)actions.acc] = value;
            input = value;
        }
    }

    public float FloatInput { get; set; }

    /// <summary>
    /// Assign through this property rather than the field so _lastBlock is maintained: A → null
    /// leaves _lastBlock = A, and a later null → B keeps it at A, because only a non-null previous
    /// value is recorded.
    /// </summary>
    public IRaceBlock currentBlock
    {
        get
        {
            return _currentBlock;
        }
        set
        {
            if (currentBlock != null)
                _lastBlock = currentBlock;

            _currentBlock = value;
        }
    }

    private Transform myTransform;
    private Vector3 direction = Vector3.zero;
    /// <summary>
    /// Cleared on pause and on a front hit against another car; set again on resume and when that
    /// contact ends. While false, Update neither moves nor accelerates the car.
    /// </summary>
    private bool canMove = true;

    /// <summary>
    /// While set, the downward ray is 7 units long, a missing block neither triggers the fallback
    /// nor a delayed respawn, and touching scenery or other objects resets the car.
    /// </summary>
    private bool isFlying = false;

    public bool IsFlying
    {
        get { return isFlying; }
        set { isFlying = value; }
    }

    public bool hasShield = false;
    public bool isGhost = false;
    public Transform graphicPivot = null;
    public GameObject driftAnimation = null;
    /// <summary>
    /// Local offset under graphicPivot where Awake places a drift effect loaded from Resources when
    /// none is assigned.
    /// </summary>
    public Vector3 driftAnimationPosition = new Vector3(0f, 0f, -3.7f);

    public Renderer[] renderers = null;
    /// <summary>
    /// Ghost blink state driven from Update; blinkUpdateRatio alternates between the visible and
    /// hidden phase lengths.
    /// </summary>
    private float blinkTimer = 0f;
    private float blinkUpdateRatio = .1f;
    private bool blinkOnOff = false;

    /// <summary>
    /// The effect prefabs are static, so Awake loads each from Resources only while it is still
    /// null, and later cars reuse it.
    /// </summary>
    public static GameObject scoreEffectPrefab = null;
    private Vector3 scoreEffectPosition = new Vector3(0f, 2f, -2f);

    /// <summary>
    /// Throttles the ground-hit effect in OnCollisionEnter to at most one every 0.3 s; zero means
    /// none has played yet.
    /// </summary>
    private float lastOffroadEffectTime = 0f;
    private float offroadEffectTimeRatio = .3f;
    public static GameObject groundHitEffectPrefab = null;
    public static GameObject reenterEffectPrefab = null;
    public static GameObject jumpGroundHitEffectPrefab = null;

    /// <summary>
    /// Slerp factor per second for straightening graphicPivot when no drift is requested; e.g. 30 ×
    /// 0.02 s gives 0.6 per frame.
    /// </summary>
    private float _returnAngleSpeed = 30f;
    public GameObject boostAnimation = null;

    /// <summary>
    /// Grows while the block reports the car at or over its speed limit and drains otherwise;
    /// passing _exitTimeOutSeconds throws the car off the road.
    /// </summary>
    private float _exitTimer;
    private float _exitTimeOutSeconds = .4f;

    public float ExitTimeOutSeconds
    {
        set { _exitTimeOutSeconds = value; }
    }

    /// <summary>
    /// Fraction of the exit timeout used so far, e.g. 0.2 s of 0.4 s gives 0.5; checkExitTimeOut
    /// resets the timer to zero as soon as it passes the timeout.
    /// </summary>
    public float ExitTimeOutPerc
    {
        get { return exitTimer / _exitTimeOutSeconds; }
    }

    public bool IsCameraCar { get { return isCameraCar; } }

    private Rigidbody myRigidBody = null;

    public GameObject physicsCollider;

    /// <summary>
    /// Pose captured in ReleasePhysics; ResetCarInBlock snaps the car back to it.
    /// </summary>
    private Vector3 exitPosition = Vector3.zero;
    private Quaternion exitRotation = Quaternion.identity;

    private float exitTimer
    {
        get { return _exitTimer; }
        set { _exitTimer = value; }
    }

    public status currentStatus;

    public float CurrentAngle
    {
        get { return currentAngle; }
    }

    public float LastDriftAngle
    {
        get { return lastDriftAngle; }
    }

    /// <summary>
    /// Starts at -1; hasFinished compares it with RaceManager.TotalLaps, and RaceProgression uses
    /// it as the number of completed laps.
    /// </summary>
    private int numLaps = -1;

    public int NumLaps
    {
        get { return numLaps; } set { numLaps = value; }
    }

    /// <summary>
    /// Once true, RaceProgression stops updating and the perfect-curve and enemy-blocked scores are
    /// no longer counted.
    /// </summary>
    public bool hasFinished
    {
        get {
            return numLaps >= SceneSingleton<RaceManager>.Instance.TotalLaps;
        }
    }

    /// <summary>
    /// Added to the world position without rotation, so the ray starts 3 units above the pivot and
    /// 0.2 along world Z.
    /// </summary>
    Vector3 carCenter = new Vector3(0, 3, 0.2f);
    int checkRayCastErrors = 0;

    private float _lastProgression;

    /// <summary>
    /// Ranking key: each block is worth 100 plus the distance from the block origin, and each lap
    /// adds a whole track of blocks. With 20 blocks, numLaps 1, block 5 and 12 units in: (1 × 20 +
    /// 5) × 100 + 12 = 2512. Block 0 counts as index 20 once numLaps &gt; -1, placing it after the
    /// last block. Without a block, or after finishing, the last computed value is reused; LapBonus
    /// is always added.
    /// </summary>
    public float RaceProgression
    {
        get {
            if(currentBlock!=null && !hasFinished)
            {
                int curBlockIndex = currentBlock.IndexBlock == 0 && numLaps > -1 ?
                                  SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count :
                                  currentBlock.IndexBlock;
                  _lastProgression = (numLaps * SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count + curBlockIndex) * 100 + (myTransform.position - currentBlock.transform.position).magnitude;
            }
            return _lastProgression + LapBonus;
        }
    }

    /// <summary>
    /// Reset to zero in Init and carried through the restore dictionary under "lb".
    /// </summary>
    public float LapBonus = 0;

    private int position;
    /// <summary>
    /// Set from outside; every set fires OnUpdatePositionEvent.
    /// </summary>
    public int Position
    {
        get { return position; }
        set { position = value; if (OnUpdatePositionEvent != null) OnUpdatePositionEvent(this); }
    }

    protected bool isCameraCar = false;

    public int CurvesOkCount = 0;
    public int CurvesTotCount = 0;
    private int offRoadCount = 0;
    public int OffRoadCount
    {
        get { return offRoadCount; }
        set { offRoadCount = value; }
    }
    public int EnemiesBlckedCount = 0;

    public int PrefabId = 100;
    private AudioSource engineAudio;
    public AudioPlayer3DFx fxAudio;

	// Use this for initialization
	public virtual void Awake () {

        // Caches transform, rigidbody and all child renderers; the renderers are what ghost
        // blinking switches on and off.
        currentStatus = status.inGame;

        myTransform = base.transform;
        myRigidBody = base.rigidbody;

        renderers = GetComponentsInChildren<Renderer>();

        if (driftAnimation == null)
        {
            GameObject originalDriftPref = Resources.Load<GameObject>("Prefabs/OtherRacePrefabs/driftEffect");
            driftAnimation = Instantiate(originalDriftPref) as GameObject;
            driftAnimation.transform.parent = graphicPivot;
            driftAnimation.transform.localPosition = driftAnimationPosition;
        }

        if (scoreEffectPrefab == null)
            scoreEffectPrefab = Resources.Load<GameObject>("Prefabs/OtherRacePrefabs/scoreEffect");

        if (groundHitEffectPrefab == null)
            groundHitEffectPrefab = Resources.Load<GameObject>("Prefabs/OtherRacePrefabs/groundHit");

        if (jumpGroundHitEffectPrefab == null)
            jumpGroundHitEffectPrefab = Resources.Load<GameObject>("Prefabs/OtherRacePrefabs/SmokePuffsJump");

        if (reenterEffectPrefab == null)
            reenterEffectPrefab = Resources.Load<GameObject>("Prefabs/OtherRacePrefabs/SmokePuffs");
	}

    public virtual void Init()
    {
        // Replaces any existing inputs with three false values.
        inputs = new bool[3];
        // DeInitialize removes this handler again.
        SceneSingleton<RaceManager>.Instance.onChangeStatus += OnRaceChangeStatus;

        // Each call adds another AudioSource and AudioPlayer3DFx component to the car.
        engineAudio = gameObject.AddComponent<AudioSource>();
        // Looping engine sound starting at pitch 0.1; Update then sets pitch from speed every
        // moving frame.
        InitAudio(engineAudio, true, soundFX.race_fx_engine_loop, 0.1f);

        fxAudio = gameObject.AddComponent<AudioPlayer3DFx>();

        LapBonus = 0.0f;
    }

    /// <summary>
    /// Sets linear 3D falloff from 1 to 200 units at the current SFX volume; soundFX.NONE leaves
    /// the clip as it is.
    /// </summary>
    void InitAudio(AudioSource s, bool loop, soundFX fx, float pitch)
    {
        s.loop = loop;
        if (fx != soundFX.NONE)
        {
            s.clip = PrefabSingleton<SoundManager>.Instance.GetAudioClip(fx);
        }
        s.minDistance = 1f;
        s.maxDistance = 200f;
        s.rolloffMode = AudioRolloffMode.Linear;
        s.pitch = pitch;
        s.volume = PrefabSingleton<SoundManager>.Instance.getSFXVol();
        s.enabled = false;
        s.enabled = true;
    }

    /// <summary>
    /// On ended, the accelerate and switch inputs are cleared, so Update coasts the car down. On
    /// paused, movement and engine sound stop and an off-road car's rigidbody is frozen. On
    /// started, the pause is undone. Other statuses are ignored.
    /// </summary>
    private void OnRaceChangeStatus(RaceManager.gameStatus s, RaceManager.gameStatus lastStatus)
    {
        if(s == RaceManager.gameStatus.ended)
        {
            AccInput = false;
            switchLineInput = false;            
        }
        else
            if (s == RaceManager.gameStatus.paused)
            {
                //disabilito il movimento nel caso di pausa
                canMove = false;

                if (engineAudio != null)
                    engineAudio.enabled = false;

                if (this.currentStatus == status.exited)
                    OnPauseGameWhenExit();
            }
            else
                if(s == RaceManager.gameStatus.started)
                {
                    //riabilito il movimento nel caso di resume dalla pausa
                    if (engineAudio != null)
                    {
                        engineAudio.enabled = true;
                        // Volume is read again on resume, so a volume changed during the pause
                        // takes effect.
                        engineAudio.volume = PrefabSingleton<SoundManager>.Instance.getSFXVol();
                    }
                    canMove = true;

                    if (this.currentStatus == status.exited)
                        OnResumeGameWhenExit();
                }
    }

    public void DeInitialize()
    {
        // Skips the unsubscribe when no RaceManager instance exists.
        if (SceneSingleton<RaceManager>.IsInstanced())
            SceneSingleton<RaceManager>.Instance.onChangeStatus -= OnRaceChangeStatus;
    }

    /// <summary>
    /// Counts every scored curve and marks it perfect when score/max exceeds 0.9: 95/100 counts,
    /// 90/100 does not. Nothing is counted after finishing.
    /// </summary>
    public void AddScorePerfectBlock(float score, float max)
    {
        if (hasFinished)
            return;

        CurvesTotCount++;

        if (score / max > .9f)
        {
            CurvesOkCount++;
            AddScoreEffect(RaceManager.CurveOkPoints);
        }
    }

    public void AddScoreEnemyBlocked()
    {
        if (hasFinished)
            return;

        EnemiesBlckedCount++;
        AddScoreEffect(RaceManager.EnemyOutPoints);
    }

    /// <summary>
    /// Unlike the other two scoring methods, this one has no hasFinished check.
    /// </summary>
    public void AddScoreUsedPowerup()
    {
        AddScoreEffect(RaceManager.PowerUpUsed);
    }

    /// <summary>
    /// Spawns the floating score effect on every car, but the HUD text and sound only for the local
    /// user's car.
    /// </summary>
    private void AddScoreEffect(int scoreToDisplay)
    {
        GameObject goEffect = Instantiate(scoreEffectPrefab) as GameObject;
        goEffect.transform.parent = myTransform;
        goEffect.transform.localPosition = scoreEffectPosition;
        if (playerId == SceneSingleton<RaceManager>.Instance.UserId)
        {
            SceneSingleton<HUDRaceManager>.Instance.AddScore("+" + scoreToDisplay, Color.white, 0f);
            SoundManager.playFX(soundFX.fx_stars_1, 1f);
        }
    }

    public bool IsCurrentUserCar()
    {
        return playerId == SceneSingleton<RaceManager>.Instance.UserId;
    }

    public bool IsExited()
    {
        return currentStatus == status.exited;
    }

    /// <summary>
    /// Acts only while the car is off the road: physics contacts play a ground-hit effect and
    /// sound, at most once every 0.3 s. Exceptions are logged, not rethrown.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        try
        {
            if(currentStatus != status.inGame)
            {
                if (lastOffroadEffectTime == 0f || lastOffroadEffectTime + offroadEffectTimeRatio < Time.time)
                {
                    lastOffroadEffectTime = Time.time;

                    GameObject go = GameObject.Instantiate(groundHitEffectPrefab, collision.contacts[0].point, Quaternion.identity) as GameObject;
                    fxAudio.playEffect(soundFX.race_fx_track_out_toc);
                }
            }
        }
        catch (Exception ex) {
            Debug.Log(ex.ToString());
        }        
    }

    /// <summary>
    /// Decides whether a contact reported by the car's external colliders throws this car off the
    /// road, depending on the layer touched, which side was hit, relative speed and lane changes.
    /// </summary>
    public void ExternalCollisionDetected(bool isFront, GameObject otherObj)
    {
        //we're a ghost, no collisions
        if (isGhost)
            return;

        // Front contact with another car's collider: a shield ignores it entirely; otherwise the
        // car stops moving until ExternalCollisionExit.
        if(isFront && otherObj.layer == RaceManager.carExternalObjColliderLayer)
        {
            if(hasShield)
            {
                return;
            }

            Car otherCar = otherObj.GetComponent<CarExternalObjectCollider>().car;

            if(otherCar != null)
            {
                CarExternalObjectCollider curEOC = otherObj.GetComponent<CarExternalObjectCollider>();
               
                // Checked in order: this car leaves if it holds its lane while the other switches,
                // if the other is faster, or at equal speed when the other switches. The push is
                // the other car's forward plus this car's up, scaled by 1.5 × the other's speed,
                // e.g. a factor of 150 at speed 100.
                if(!isChangingLine && otherCar.isChangingLine)
                {
                    D.L("Macchina " + this.playerId + " esce perchè l'altra sta cambiando e lei no");
                    ReleasePhysics(currentBlock, myTransform.position, (otherCar.transform.forward + myTransform.up) * otherCar.currentSpeed * 1.5f, Vector3.zero, 1.2f);
                }else if(otherCar.currentSpeed > currentSpeed)
                {
                    D.L("Macchina " + this.playerId + " esce perchè l'altra ha velocità maggiore");
                    ReleasePhysics(currentBlock, myTransform.position, (otherCar.transform.forward + myTransform.up) * otherCar.currentSpeed * 1.5f, Vector3.zero, 1f);
                }else if(otherCar.currentSpeed == currentSpeed)
                {
                    if(otherCar.isChangingLine)
                    {
                        D.L("Macchina " + this.playerId + " esce perchè l'altra ha velocità uguale e sta cambiando");
                        ReleasePhysics(currentBlock, myTransform.position, (otherCar.transform.forward + myTransform.up) * otherCar.currentSpeed * 1.5f, Vector3.zero, 1f);
                    }
                }else if(curEOC.frontCollider)
                {
                    D.L("Macchina " + this.playerId + " esce perchè il front collider ha sbattuto il front collide dell'altra");
                    ReleasePhysics(currentBlock, myTransform.position, (base.transform.right + myTransform.up) * 20, Vector3.zero, 1f);
                }

                // Any contact with the other car's front collider ends with this car off the road;
                // if an earlier branch already released it, the IsExited check skips this call.
                if (curEOC.frontCollider && !IsExited())
                {
                    D.L("Macchina " + this.playerId + " esce perchè il front collider ha sbattuto il front collide dell'altra");
                    //se collido con il front collide, esco 
                    ReleasePhysics(currentBlock, myTransform.position, (base.transform.right + myTransform.up) * 20, Vector3.zero, 1f);
                }
            }

            canMove = false;
        }else 
            if(otherObj.layer == RaceManager.sceneExtColliderLayer || otherObj.layer == RaceManager.otherObjLayer)
            {
                //qualunque auto esca se sta facendo un salto
                if(isFlying)
                {
                    // While flying the block may already be cleared, so the last block is used;
                    // the car respawns at that block's exit block, pushed backwards against its
                    // travel direction.
                    IRaceBlock rb = (currentBlock != null) ? currentBlock : _lastBlock;
                    IsFlying = false;
                    ReleasePhysics(rb.GetExitBlock(), rb.GetExitBlock().GetRespawnPoint(this), -direction.normalized * currentSpeed, Vector3.zero, 1f);
                }
            }else 
                if(!isFront)
                {
                    // Rear contact releases the car when the other is more than about 1% faster:
                    // 100 against own 98 releases (99 > 98), 100 against 99.5 does not.
                    if(otherObj.layer == RaceManager.carExternalObjColliderLayer && !hasShield)
                    {
                        Car otherCar = otherObj.GetComponent<CarExternalObjectCollider>().car;

                            if(otherCar != null && otherCar.currentSpeed*0.99f > currentSpeed)
                            {
                                D.L("Macchina " + this.playerId + " esce perchè è stata tamponata");
                                ReleasePhysics(currentBlock, myTransform.position, (otherCar.transform.forward + myTransform.up) * otherCar.currentSpeed * 1.5f, Vector3.zero, 1f);
                            }
                    }
                }
    }

    /// <summary>
    /// Ending a front contact with another car zeroes this car's speed and lets it move again;
    /// ghost and shielded cars skip this, matching ExternalCollisionDetected.
    /// </summary>
    public void ExternalCollisionExit(bool isFront, GameObject otherObj)
    {
        //we're a ghost, no collisions
        if (isGhost)
            return;

        if(isFront && otherObj.layer == RaceManager.carExternalObjColliderLayer)
        {
            if(hasShield)
            {
                return;
            }

            currentSpeed = 0f;
            canMove = true;
        }
    }

    /// <summary>
    /// Does nothing when the status is unchanged; entering exited also hides the drift effect.
    /// </summary>
    public void ChangeStatus(status st)
    {
        if (currentStatus == st)
            return;

        if(st == status.exited)
        {
            if(driftAnimation != null && driftAnimation.activeSelf)
            {
                driftAnimation.SetActive(false);
            }
        }

        currentStatus = st;
    }

    /// <summary>
    /// Entry point for every off-road event. It acts only on cars in game, so repeated hits while
    /// tumbling are ignored. It counts the off-road, shows the penalty to the local user and
    /// records the restore position and current rotation. It clears currentBlock (moving it into
    /// _lastBlock), makes the rigidbody dynamic with gravity and the physics collider on, applies
    /// the impulse, and schedules ResetCarInBlock after timeToRestore.
    /// </summary>
    public virtual void ReleasePhysics(IRaceBlock RestoreBlock, Vector3 RestorePosition, Vector3 ForceToApply, Vector3 PositionToApply, float timeToRestore = 0.5f)
    {
        if (currentStatus == status.inGame)
        {
            ChangeStatus(status.exited);

            OffRoadCount += 1;

            if(playerId == SceneSingleton<RaceManager>.Instance.UserId)
            {
                SoundManager.playFX(soundFX.race_fx_track_out_boing);
                SceneSingleton<HUDRaceManager>.Instance.AddScore("-" + RaceManager.OffRoadPenalty, Color.red, 0.3f);
            }
            exitPosition = RestorePosition;
            exitRotation = myTransform.rotation;  
            currentBlock = null;
            
            myRigidBody.useGravity = true;
            myRigidBody.isKinematic = false;

            physicsCollider.SetActive(true);

            // A zero force applies no impulse; a non-zero offset applies it off the centre, which
            // also spins the car.
            if(ForceToApply.magnitude > 0f)
            {
                if(PositionToApply.magnitude > 0f)
                {
                    myRigidBody.AddForceAtPosition(ForceToApply, myTransform.position + PositionToApply, ForceMode.Impulse);
                }else 
                {
                    myRigidBody.AddForce(ForceToApply, ForceMode.Impulse);
                }
            }

            ResetCarInBlock(RestoreBlock, timeToRestore);
        }
    }

	// Update is called once per frame
	protected virtual void Update () {
        // The raycast runs first so currentBlock reflects the block under the car before it is
        // queried below.
        if (!SceneSingleton<RaceManager>.IsInstanced()) return;
        RayCastCheckBlock();

        if (currentBlock != null)
        {
            if(currentStatus == status.inGame && canMove)
            {                
                if (OnCarUpdate != null)
                    OnCarUpdate();

                direction = currentBlock.GetDirection(this);

                // The returned multiplier drives the exit timer: at 1 or more it grows faster for
                // larger values; below 1 it drains by deltaTime and is clamped at zero.
                float maxSpeedMult = currentBlock.IsInMaxSpeedFloat(this);

                if (maxSpeedMult >= 1)
                {
                    // When the timeout fires the car has just been released, so the rest of the
                    // frame is skipped.
                    if (checkExitTimeOut(maxSpeedMult))
                        return;
                }
                else
                {
                    exitTimer -= Time.deltaTime;

                    if (exitTimer < 0)
                        exitTimer = 0;
                }

                SimulateDrift(currentBlock.GetDriftAmount(this));

                if (direction != Vector3.zero)
                    myTransform.forward = direction;

                // Only gates acceleration here: zero or a negative value leaves speed unchanged
                // this frame, apart from the clamps below.
                float crashModifier = currentBlock.GetAccModifier(this);
                if (crashModifier > 0)
                {
                    // With acceleration 225 and a 0.02 s frame, full input adds 4.5; releasing
                    // input subtracts 4.5, or 9 while the block reports the car at or over its
                    // limit.
                    if (AccInput)
                        currentSpeed += FloatInput * acceleration * Time.deltaTime;
                    else if (maxSpeedMult >= 1)
                        currentSpeed += -2f * acceleration * Time.deltaTime;
                    else
                        currentSpeed += -acceleration * Time.deltaTime;
                }

                if (currentSpeed < 0)
                    currentSpeed = 0;

                // Above maxSpeed the car brakes by 2 × acceleration per second instead of being
                // clamped, so speed can overshoot for a few frames.
                if (currentSpeed > maxSpeed)
                    currentSpeed += -2f * acceleration * Time.deltaTime;

                if (engineAudio != null)
                {
                    // Pitch maps speed linearly from 0.5 to 1, e.g. 223.5 of 447 gives 0.75; Lerp
                    // clamps anything above maxSpeed to 1, and near-zero speed sets pitch to 0.
                    if (currentSpeed < 0.1f)
                        engineAudio.pitch = 0f;
                    else
                        engineAudio.pitch = Mathf.Lerp(0.5f, 1f, currentSpeed / maxSpeed);
                }

                // The block places the transform every frame; the car itself never integrates
                // position from speed.
                myTransform.position = currentBlock.GetPosition(this);

                // Ghost blinking toggles all renderers together: visible phases last about 0.2 s
                // and hidden phases about 0.1 s.
                if (isGhost)
                {
                    blinkTimer += Time.deltaTime;

                    if (blinkTimer > blinkUpdateRatio)
                    {
                        blinkTimer = 0f;

                        blinkOnOff = !blinkOnOff;

                        if (blinkOnOff)
                        {
                            blinkUpdateRatio = .2f;
                        }else
                        {
                            blinkUpdateRatio = .1f;
                        }

                        foreach (Renderer rr in renderers)
                            rr.enabled = blinkOnOff;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Finds the block under the car by raycasting down and switches currentBlock, tolerating short
    /// gaps on curves and ramps and scheduling a respawn when the car stays off every block.
    /// </summary>
    void RayCastCheckBlock()
    {
        if (currentStatus != status.inGame)
            return;

        RaycastHit rch;

        // The ternary covers the whole expression: 7 while flying, otherwise 6 growing with
        // misses, so 0, 1 and 2 misses give 6, 8 and 10 units.
        float raycastVal = isFlying ? 7f : 6f * (1 + (checkRayCastErrors / (float)checkRayCastMaxErrors));

        IRaceBlock checkBlock = null;

        // Only layers in RaceBlocksMask are hit. A block is taken directly from the blocks layer
        // or from the parent of a road piece; the scenery layer while flying ends the current
        // block.
        if (Physics.Raycast(myTransform.position + carCenter, -Vector3.up, out rch, raycastVal, SceneSingleton<RaceManager>.Instance.RaceBlocksMask))
        {
            //fisicamente sono dentro un blocco
            if (rch.transform.gameObject.layer == RaceManager.blocksObjLayer)
            {
                checkBlock = rch.transform.GetComponent<IRaceBlock>();
            }else if(rch.transform.gameObject.layer == RaceManager.roadObjLayer)
            {
                if (rch.transform.parent != null)
                    checkBlock = rch.transform.parent.gameObject.GetComponent<IRaceBlock>();
            } else if (rch.transform.gameObject.layer == RaceManager.sceneExtColliderLayer)
            {
                if(isFlying)
                    _currentBlock.OnExitBlock(this);
            }

                // On a new block: reset misses, enter the new block before exiting the old one,
                // store it through the property and re-sort race positions.
                if (checkBlock != null && checkBlock != currentBlock)
                {
                    checkRayCastErrors = 0;

                    //gestisco le auto che potrebbero aver perso quanto passato il giro
                    if (currentBlock != null && checkBlock.IndexBlock < currentBlock.IndexBlock - 5 && checkBlock != SceneSingleton<TrackEditor>.Instance.track.StartBlock)
                    {
                        SceneSingleton<TrackEditor>.Instance.track.StartBlock.OnExitBlock(this);
                    }

                    if(isFlying)
                        GameObject.Instantiate(jumpGroundHitEffectPrefab, this.transform.position + Vector3.up * 1.3f, Quaternion.identity);

                    checkBlock.OnEnteredInBlock(this);
                    if (currentBlock != null)
                        currentBlock.OnExitBlock(this);

                    currentBlock = checkBlock;

                    SceneSingleton<RaceManager>.Instance.SortCars();
                }else if(checkBlock == null && !isFlying)
                {
                    // Curves and ramps down can leave gaps under the ray, so the next block is
                    // accepted as a fallback. It is one ahead of the current block, or two ahead
                    // of the last block, wrapping with modulo: last block 19 of 20 gives (19 + 2)
                    // % 20 = 1. The fallback only avoids counting a miss and does not change
                    // currentBlock.
                    IRaceBlock rb = (currentBlock != null) ? currentBlock : _lastBlock;

                    if (rb != null && rb.IndexBlock < SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count)
                    {
                        if (rb.GetBlockType() == IRaceBlock.blockType.curve || rb.GetBlockType() == IRaceBlock.blockType.rampdown)
                        {
                            checkBlock = SceneSingleton<TrackEditor>.Instance.track.RaceBlocks[(rb.IndexBlock + (currentBlock != null ? 1 : 2)) % SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count];
                        }
                    }

                    if (checkBlock == null)
                    {
                        checkRayCastErrors++;

                        // The first two misses return early. On the third, the block is exited and
                        // cleared, and delayedCheckBlock gets whatever _lastBlock holds before the
                        // clear.
                        if(checkRayCastErrors < checkRayCastMaxErrors)
                        {
                            //in questo modo si continua a dar per buono il blocco corrente.
                            return;
                        }

                        if (currentBlock != null)
                        {                            
                            //se non sono più su nessun blocco ed ero in un blocco, prima lo comunico, poi mi metto in paused cosi non prendo subito un altro rayclick
                                currentBlock.OnExitBlock(this);

                                StartCoroutine(delayedCheckBlock(_lastBlock));
                            
                            currentBlock = null;
                        }
                    }
                }
        }else {
            //Se non ci sono collisioni nell'area del blocco
            
            IRaceBlock rb = (currentBlock != null) ? currentBlock : _lastBlock;
            if (rb != null && rb.IndexBlock < SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count)
            {
                if (rb.GetBlockType() == IRaceBlock.blockType.curve || rb.GetBlockType() == IRaceBlock.blockType.rampdown)
                {
                    checkBlock = SceneSingleton<TrackEditor>.Instance.track.RaceBlocks[(rb.IndexBlock + (currentBlock != null ? 1 : 2)) % SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count];
                }
            }

            // The ray hit nothing at all: misses are counted the same way, but the block is
            // dropped only when not flying, so a jump keeps its block; no OnExitBlock is sent on
            // this path.
            if (currentBlock != null)
            {                
                checkRayCastErrors++;

                if (checkRayCastErrors < checkRayCastMaxErrors)
                {
                    //in questo modo si continua a dar per buono il blocco corrente.
                    return;
                }

                if (!isFlying)
                {
                    StartCoroutine(delayedCheckBlock(_lastBlock));

                    currentBlock = null;
                }
            }
        }
    }

    /// <summary>
    /// Advances the exit timer scaled by timeMult: multiplier 2 with 0.02 s frames adds 0.04 and
    /// passes 0.4 s after about ten frames. The block's OffTheRoad is then called and the car is
    /// released with a sideways push.
    /// </summary>
    bool checkExitTimeOut(float timeMult = 1)
    {
        exitTimer += Time.deltaTime * timeMult;

        if (exitTimer > _exitTimeOutSeconds)
        {
            exitTimer = 0f;

            IRaceBlock rb = currentBlock;
            // The normalized cross of travel and up gives the sideways direction, its sign taken
            // from the last drift angle; 0.3 × up is added and the sum is scaled by speed. Applied
            // 10 units above the centre, the push also tips the car.
            Vector3 forceToApply = (myTransform.up * .3f + Vector3.Cross(direction.normalized, (lastDriftAngle > 0 ? 1 : -1) * myTransform.up).normalized) * currentSpeed;

            currentBlock.OffTheRoad(this);
            ReleasePhysics(rb, myTransform.position, forceToApply, new Vector3(0, 10, 0), 1f);
            return true;
        }

        return false;
    }

    public void CollidedByMissile(GameObject missile)
    {
        //we're a ghost, no missiles
        if (isGhost)
            return;

        // Pushed forward and up at twice its speed, with the force applied 1 up and 3.5 behind the
        // centre, and restored after 1.2 s.
        ReleasePhysics(currentBlock, myTransform.position, (myTransform.forward + myTransform.up) * currentSpeed * 2f, new Vector3(0f, 1f, -3.5f), 1.2f);
    }

    /// <summary>
    /// Static, so one cooldown is shared by all cars: any horn blocks every car's horn for one
    /// second.
    /// </summary>
    public static float lastTimeClacson = 0;

    public void PlayClacson()
    {
        if (SceneSingleton<RaceManager>.IsInstanced() && SceneSingleton<RaceManager>.Instance.IsRaceRunning())
        {
            if (lastTimeClacson == 0 || lastTimeClacson < Time.time)
            {
                if (currentBlock != null)
                {
                    int curBlockIndex = currentBlock.IndexBlock == 0 && numLaps > -1 ?
                                      SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count :
                                      currentBlock.IndexBlock;

                    // The horn is allowed only away from the start line: index above 2 and below
                    // count − 2, excluding the start block. With 20 blocks that means 3 to 17;
                    // block 0 after a lap counts as 20 and is excluded.
                    if (curBlockIndex > 2 && currentBlock != SceneSingleton<TrackEditor>.Instance.track.StartBlock && curBlockIndex < SceneSingleton<TrackEditor>.Instance.track.RaceBlocks.Count - 2)
                    {
                        lastTimeClacson = Time.time + 1f;

                        if (OnClacsonEvent != null)
                            OnClacsonEvent(this);
                        SoundManager.playFX(clacson);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Runs through RaceManager.PausedDelayFunction after the delay and returns early if the
    /// rigidbody is gone. It restores the block, makes the body kinematic with the collider off,
    /// sets the stored pose, zeroes speed and drift, and then starts one second of ghost mode.
    /// </summary>
    private void ResetCarInBlock(IRaceBlock block, float time = .5f)
    {
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(time, delegate {
            if (myRigidBody == null)
            {
                return;
            }

            GameObject.Instantiate(reenterEffectPrefab, exitPosition, Quaternion.identity);

            currentBlock = block;
            // Velocity is zeroed only while the body is still dynamic, before it is made
            // kinematic.
            if (!myRigidBody.isKinematic)
                myRigidBody.velocity = Vector3.zero;
            myRigidBody.useGravity = false;
            myRigidBody.isKinematic = true;

            physicsCollider.SetActive(false);

            myTransform.position = exitPosition;
            myTransform.rotation = exitRotation;
            
            ChangeStatus(status.inGame);
            currentSpeed = 0f;

            graphicPivot.forward = myTransform.forward;
            lastDriftAngle = 0f;

            StartGhostMode();
        }));
    }

    private void ForceChangeLine()
    {
        this.lineNumber = lineNumber == 0 ? 1 : 0;
    }

    /// <summary>
    /// Ghost mode lasts one second: collisions and missiles are ignored and Update blinks the
    /// renderers. removeGhostMode then turns every non-null renderer back on, so the car is not
    /// left hidden mid-blink.
    /// </summary>
    private void StartGhostMode()
    {
        isGhost = true;
        removeGhostMode(1f);
    }

    /// <summary>
    /// After a 0.5 s grace period, the car respawns at oldBlock's respawn point with no force and
    /// no restore delay, but only if it still has no block, is not flying and oldBlock exists;
    /// ReleasePhysics still requires in-game status.
    /// </summary>
    IEnumerator delayedCheckBlock(IRaceBlock oldBlock)
    {
        yield return new WaitForSeconds(.5f);

        //se non ho blocco lo respawno al last, cosi capita a volte ce caso in cucui se sono su rampa 
        if (currentBlock == null && !isFlying && oldBlock != null)
        {
            ReleasePhysics(oldBlock, oldBlock.GetRespawnPoint(this), Vector3.zero, Vector3.zero, 0f);
        }
    }

    private void removeGhostMode(float delay)
    {
        StartCoroutine(SceneSingleton<RaceManager>.Instance.PausedDelayFunction(delay, delegate
        {
            isGhost = false;

            foreach (Renderer rr in renderers)
                if (rr != null)
                    rr.enabled = true;
        }));
    }
    
    private float currentAngle = 0f;
    
    private float lastDriftAngle = 0f;
    private float endDriftTime = 0f;

    private Quaternion driftStartRotation;

    /// <summary>
    /// Turns graphicPivot relative to the travel direction to show drift, and toggles the drift
    /// effect by the resulting angle.
    /// </summary>
    protected virtual void SimulateDrift(float angle)
    {
        Vector3 oldForward = graphicPivot.forward;
        // This is the quaternion's y component; its sign tells which side the body is currently
        // turned to.
        float oldRotationY = graphicPivot.localRotation.y;

        // Angle between body and travel direction; above 5° the drift effect is shown, otherwise
        // it is hidden.
        currentAngle = Vector3.Angle(oldForward, myTransform.forward);

        lastDriftAngle = angle;

        if (currentAngle > 5f)
        {
            if (driftAnimation != null && !driftAnimation.activeSelf)
            {
                driftAnimation.SetActive(true);
            }
        }else 
            if (driftAnimation != null && driftAnimation.activeSelf)
            {
                driftAnimation.SetActive(false);
            }  

        if(angle != 0f)
        {
            // Steering against the current lean rotates five times faster so the body swings back
            // quickly; steering with it only turns while the angle is under 50°.
            if (oldRotationY > 0f && angle < 0f ||
                oldRotationY < 0f && angle > 0f)
            {
                graphicPivot.Rotate(Vector3.up, 5f * angle);
            }else
                if(currentAngle < 50f)
                    graphicPivot.Rotate(Vector3.up, angle); 
        }
        else
        {
            // With no drift requested, the body eases back toward the travel direction.
            if(currentAngle > 0)
                graphicPivot.forward = Vector3.Slerp(graphicPivot.forward, direction, _returnAngleSpeed*Time.deltaTime);
        }
    }

    /// <summary>
    /// Freezes an off-road car during pause by saving velocity and angular velocity and making the
    /// body kinematic; errors are only logged.
    /// </summary>
    private void OnPauseGameWhenExit()
    {
        try
        {
            if (rigidbody == null)
                return;

            savedVelocity = rigidbody.velocity;
            savedAngularVelocity = rigidbody.angularVelocity;

            rigidbody.isKinematic = true;
        }catch(System.Exception ex)
        {
            Debug.Log("OnPauseGameWhenExit " + ex.ToString());
        }
    }

    /// <summary>
    /// On resume the body becomes dynamic again and the saved values are applied as instantaneous
    /// velocity changes.
    /// </summary>
    private void OnResumeGameWhenExit()
    {
        try
        {
            if (rigidbody == null)
                return;

            rigidbody.isKinematic = false;
            rigidbody.AddForce(savedVelocity, ForceMode.VelocityChange);
            rigidbody.AddTorque(savedAngularVelocity, ForceMode.VelocityChange);
        }catch(System.Exception ex)
        {
            Debug.Log("OnResumeGameWhenExit " + ex.ToString());
        }
    }


    private Vector3 savedVelocity;
    private Vector3 savedAngularVelocity;

    /// <summary>
    /// Reads back what GetRestoreDictionary writes, under the same keys. "p" and "r" must cast to
    /// List&lt;object&gt;, and every number goes through Convert, so integer or double values are
    /// accepted; a missing key throws. Only the transform and counters are set; block, status and
    /// physics stay as they are.
    /// </summary>
    public void RestoreFromDictionary(Dictionary<string, object> dict)
    {
        List<object> pos = (List<object>)dict["p"];
        List<object> rot = (List<object>)dict["r"];
        base.transform.position = new Vector3(Convert.ToSingle(pos[0]), Convert.ToSingle(pos[1]), Convert.ToSingle(pos[2]));
        base.transform.rotation = new Quaternion(Convert.ToSingle(rot[0]), Convert.ToSingle(rot[1]), Convert.ToSingle(rot[2]), Convert.ToSingle(rot[3]));
        currentSpeed = Convert.ToSingle(dict["s"]);
        lineNumber = Convert.ToInt32(dict["line"]);
        numLaps = Convert.ToInt32(dict["lap"]);
        _lastProgression = Convert.ToSingle(dict["lp"]);
        CurvesOkCount = Convert.ToInt32(dict["cOk"]);
        CurvesTotCount = Convert.ToInt32(dict["cTot"]);
        OffRoadCount = Convert.ToInt32(dict["off"]);
        EnemiesBlckedCount = Convert.ToInt32(dict["eb"]);
        LapBonus = Convert.ToSingle(dict["lb"]);
    }

    public Dictionary<string, object> GetRestoreDictionary()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        // While flying or off the road, the car is saved at the respawn point and rotation of the
        // current block, or of the last block when there is none, rather than at its mid-air or
        // tumbling pose.
        Vector3 carPos = ((isFlying || IsExited()) ? ((_currentBlock != null) ? _currentBlock.GetRespawnPoint(this) : _lastBlock.GetRespawnPoint(this)) : base.transform.position);
        Quaternion carRot = ((isFlying || IsExited()) ? ((_currentBlock != null) ? _currentBlock.transform.rotation : _lastBlock.transform.rotation) : base.transform.rotation);
        dic.Add("p", new List<float>{
            carPos.x,
            carPos.y,
            carPos.z
         });
        dic.Add("r", new List<float>{
             carRot.x,
             carRot.y,
             carRot.z,
             carRot.w
        });
        dic.Add("s", currentSpeed);
        dic.Add("line", lineNumber);
        dic.Add("lp", _lastProgression);
        dic.Add("cOk", CurvesOkCount);
        dic.Add("cTot", CurvesTotCount);
        dic.Add("lap", numLaps);
        dic.Add("off", OffRoadCount);
        dic.Add("eb", EnemiesBlckedCount);
        dic.Add("lb", LapBonus);
        return dic;
    }



    /// <summary>
    /// exited covers the time from ReleasePhysics until ResetCarInBlock returns the car to inGame.
    /// </summary>
    public enum status
    {
        inGame = 0,
        exited = 1
    }

    public enum powerUp { none = 0, boost = 1 }
}
